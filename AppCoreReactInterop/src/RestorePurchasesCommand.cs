/*
 * Reports a restore result to window.onRestorePurchases as a lowercase boolean and the purchases
 * serialized to JSON in quotes.
 */
using App.Core.Purchase;
using App.Core.ReactInterop.Contracts;

using System.Text.Json;

namespace App.Core.ReactInterop;

public class RestorePurchasesCommand : ICommand
{
    public required bool IsSuccess;
    public required IEnumerable<PurchaseToRestore> Purchases;

    public string Evaluate()
        => $"window.onRestorePurchases({IsSuccess.ToString().ToLowerInvariant()}, '{JsonSerializer.Serialize(Purchases)}');";
}
