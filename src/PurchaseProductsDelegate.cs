/// <summary>
/// Called when PurchaseManager has its product list, or failed to get it.
/// </summary>
public delegate void PurchaseProductsDelegate(bool success);
