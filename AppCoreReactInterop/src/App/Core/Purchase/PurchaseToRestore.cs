/*
 * Holds one purchase's id, product, token, optional date and state, with the strings starting
 * empty instead of null.
 */
namespace App.Core.Purchase;

public class PurchaseToRestore
{
    public string Id { get; set; } = string.Empty;
    public string ProductId { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public DateTime? Date { get; set; }
    public int PurchaseState { get; set; }
}
