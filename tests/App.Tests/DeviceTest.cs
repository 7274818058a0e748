using AndroidHost;
using Plugin.InAppBilling;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests;

/// <summary>Each test starts the app as the start does, on a device with a fresh data folder.</summary>
public abstract class DeviceTest : IDisposable
{
    protected readonly string DataFolder = Directory.CreateTempSubdirectory("device-").FullName;

    protected DeviceTest() => Host.Start(DataFolder);

    public void Dispose() => Directory.Delete(DataFolder, true);

    protected static List<string> Shown => AndroidDevice.Shown;

    /// <summary>Sends one event and returns what the device showed for it.</summary>
    protected static List<string> Send(string line)
    {
        var before = Shown.Count;
        Host.Send(line);
        return Shown.Skip(before).ToList();
    }

    protected static string Page(List<string> shown, string script) => Assert.Single(shown, l => l.StartsWith($"page runs: {script}"));

    /// <summary>Test code alone plays the buyer's bank: it marks the purchases of a product paid.</summary>
    protected static List<InAppBillingPurchase> MarkPaid(string productId)
    {
        var purchases = PlayStore.Purchases;
        purchases.Where(p => p.ProductId == productId).ToList().ForEach(p => p.State = PurchaseState.Purchased);
        PlayStore.Save(purchases);
        return purchases.Where(p => p.ProductId == productId).ToList();
    }
}
