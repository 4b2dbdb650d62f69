/*
 * Builds a fixed local list of ten products priced 99 to 999 in steps of 100, marks the manager
 * loaded and then notifies OnProductsReceived with true. RequestProducts does nothing.
 */
using UnityEngine;

public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>
{
	public PurchaseProductsDelegate OnProductsReceived
	{
		get;
		set;
	}

	public bool IsLoaded
	{
		get;
		protected set;
	}

	public PurchaseProduct[] Products
	{
		get;
		protected set;
	}

	public void LoadProducts()
	{
		this.Products = new PurchaseProduct[]
		{
			this.GenerateProduct(99),
			this.GenerateProduct(199),
			this.GenerateProduct(299),
			this.GenerateProduct(399),
			this.GenerateProduct(499),
			this.GenerateProduct(599),
			this.GenerateProduct(699),
			this.GenerateProduct(799),
			this.GenerateProduct(899),
			this.GenerateProduct(999)
		};
		this.IsLoaded = true;
		// The callback runs after Products and IsLoaded are set, so handlers already see the new
		// list.
		if (this.OnProductsReceived != null)
		{
			this.OnProductsReceived(true);
		}
	}

	/// <summary>
	/// Value is ceil(price/100)*10000 plus floor(price/100) squared times 1000. For example, 299
	/// gives 3*10000 + 2*2*1000 = 34000, and 99 gives 10000 + 0 = 10000. Name and Description are
	/// then formatted from Value and Price.
	/// </summary>
	private PurchaseProduct GenerateProduct(int price)
	{
		PurchaseProduct purchaseProduct = new PurchaseProduct();
		purchaseProduct.Price = price;
		purchaseProduct.Value = Mathf.CeilToInt((float)price / 100f) * 10000 + Mathf.FloorToInt(Mathf.Pow((float)Mathf.FloorToInt((float)price / 100f), 2f) * 1000f);
		purchaseProduct.Name = NumberFormatter.FormatSoftCurrency(purchaseProduct.Value);
		purchaseProduct.Description = "Get " + NumberFormatter.FormatSoftCurrency(purchaseProduct.Value) + " for " + NumberFormatter.FormatHardCurrency(purchaseProduct.Price);
		return purchaseProduct;
	}

	public void RequestProducts()
	{
	}
}
