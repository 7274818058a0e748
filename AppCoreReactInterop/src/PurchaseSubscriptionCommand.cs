/*
 * Adds PackageId to the one-time purchase fields and calls onPurchaseSubscription instead, sending
 * -1 when it is null.
 */
namespace App.Core.ReactInterop;

public class PurchaseSubscriptionCommand : PurchaseOneTimeCommand
{
    public int? PackageId { get; set; }

    public override string Evaluate() => $"window.onPurchaseSubscription('{Id}', '{ProductId}', '{Token}', {InAppBIllingPurchaseState}, {PackageId ?? -1});";
}
