/*
 * Builds a window.setXamarinPurchaseState call with the state as a bare number.
 */
using App.Core.ReactInterop.Contracts;

namespace App.Core.ReactInterop;

public class SetXamarinPurchaseStateCommand : ICommand
{
    public int State { get; set; }
   
    public string Evaluate() => $"window.setXamarinPurchaseState({State});";
}
