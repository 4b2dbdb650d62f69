/// <summary>
/// A counting label for the player's money, shown as soft currency.
/// </summary>
public class BankMoneyLabel : TabulatingLabel
{
	protected override string Format(int value)
	{
		return NumberFormatter.FormatSoftCurrency(value);
	}
}
