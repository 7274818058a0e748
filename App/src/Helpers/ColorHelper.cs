/*
 * Reads the "Header" color from application resources as hex, falling back to the given value or
 * an empty string.
 */
using Microsoft.Maui.Graphics;

namespace App.Helpers
{
    public static class ColorHelper
    {
        public static string GetHeaderColor(string fallbackColor = null)
        {
            return Application.Current.Resources.TryGetValue("Header", out var color) ? (color as Color).ToHex() : fallbackColor ?? string.Empty;
        }
    }
}
