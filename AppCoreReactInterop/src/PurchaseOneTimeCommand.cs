/*
 * Builds a window.onPurchaseOneTime call with the three strings single-quoted and the purchase
 * state as a bare number.
 */
using App.Core.ReactInterop.Contracts;

namespace App.Core.ReactInterop;

public class PurchaseOneTimeCommand : ICommand
{
    public required string Id { get; set; }
    public required string ProductId { get; set; }
    public required string Token { get; set; }
    public required int InAppBIllingPurchaseState { get; set; }

    /// <summary>
    /// Virtual so a subclass can target another handler with the same fields.
    /// </summary>
    public virtual string Evaluate() => $"window.onPurchaseOneTime('{Id}', '{ProductId}', '{Token}', {InAppBIllingPurchaseState});";
}
