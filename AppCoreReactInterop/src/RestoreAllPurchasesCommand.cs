/*
 * Reports a restore result to window.onRestoreAllPurchases, passing both purchase lists as JSON
 * text inside single quotes.
 */
using App.Core.Purchase;
using App.Core.ReactInterop.Contracts;

using System.Text.Json;

namespace App.Core.ReactInterop;

public class RestoreAllPurchasesCommand : ICommand
{
    public required bool IsSuccess;
    public required IEnumerable<PurchaseToRestore> SubscriptionPurchases;
    public required IEnumerable<PurchaseToRestore> MarketPurchases;

    /// <summary>
    /// bool.ToString gives True or False, so it is lowered to match the JavaScript literals true
    /// and false.
    /// </summary>
    public string Evaluate()
        => $"window.onRestoreAllPurchases({IsSuccess.ToString().ToLowerInvariant()}, '{JsonSerializer.Serialize(SubscriptionPurchases)}', '{JsonSerializer.Serialize(MarketPurchases)}');";
}
