/*
 * A definition for a purchasable product that carries a store SKU string for each of two
 * platforms.
 */
using System;

[Serializable]
public class PurchaseProductDef : Definition
{
	public string PSNSku;

	public string IOSSku;
}
