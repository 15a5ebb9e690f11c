/// <summary>
/// A plain value holding id, description, quantity and price, printed as labelled fields.
/// </summary>
public struct RewardTransactionItem {
	public int id;
	public string description;
	public int quantity;
	public float price;

	public override string ToString () {
		return string.Format("id: {0}, description: {1}, quantity: {2}, price: {3}", id, description, quantity, price);
	}
}
