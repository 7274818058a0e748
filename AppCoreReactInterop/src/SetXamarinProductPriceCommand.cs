/*
 * Builds a window.setXamarinProductPrice call; the micros amount is sent as a quoted string, not a
 * number.
 */
using App.Core.ReactInterop.Contracts;

namespace App.Core.ReactInterop;

public class SetXamarinProductPriceCommand : ICommand
{
    public required string Currency;
    public required long MicrosPrice;

    public string Evaluate() => $"window.setXamarinProductPrice('{Currency}', '{MicrosPrice}');";
}
