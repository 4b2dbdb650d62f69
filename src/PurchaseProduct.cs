/// <summary>
/// One purchasable item with its display name, description, price and granted value.
/// </summary>
public class PurchaseProduct
{
	public string Name;

	public string Description;

	public int Price;

	public int Value;
}
