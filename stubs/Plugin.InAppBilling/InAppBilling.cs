// Stand-in for Plugin.InAppBilling (not served here) and the Play store behind it: a catalogue of products
// (products.json) and the purchases made, kept in the device's data apart from CrossInAppBilling.Current.
// The store answers unpaid: a purchase stays PaymentPending; nothing here ever marks one paid.
using System.Text.Json;
using System.Text.Json.Serialization;
using AndroidHost;

namespace Plugin.InAppBilling;

public enum ItemType { InAppPurchase, Subscription }

public enum PurchaseState { Purchased, PaymentPending }

public enum PurchaseError { AlreadyOwned, AppleTermsConditionsChanged, FinalizeFailed, ItemUnavailable, RestoreFailed, UserCancelled }

public class InAppBillingPurchaseException(PurchaseError error, string message) : Exception(message)
{
    public PurchaseError PurchaseError { get; } = error;
}

public class InAppBillingProduct
{
    public string ProductId { get; set; } = "";
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ItemType Type { get; set; }
    public string? CurrencyCode { get; set; }
    public long MicrosPrice { get; set; }
}

public class InAppBillingPurchase
{
    public string Id { get; set; } = "";
    public string ProductId { get; set; } = "";
    public ItemType Type { get; set; }
    public string PurchaseToken { get; set; } = "";
    public string TransactionIdentifier { get; set; } = "";
    public DateTime TransactionDateUtc { get; set; }
    public PurchaseState State { get; set; }
    public bool? IsAcknowledged { get; set; }
}

public class BillingResult { }

/// <summary>The Play store: its catalogue and the purchases of this device's account.</summary>
public static class PlayStore
{
    public static readonly List<InAppBillingProduct> Products = JsonSerializer.Deserialize<List<InAppBillingProduct>>(
        typeof(PlayStore).Assembly.GetManifestResourceStream("PlayStore.products.json")!)!;

    public static List<InAppBillingPurchase> Purchases => AndroidDevice.Load("purchases.json", new List<InAppBillingPurchase>());

    public static void Save(List<InAppBillingPurchase> purchases) => AndroidDevice.Save("purchases.json", purchases);
}

public static class CrossInAppBilling
{
    private static InAppBillingImplementation? current;

    public static InAppBillingImplementation Current => current ??= new();

    public static void Dispose() => current = null;
}

public class InAppBillingImplementation
{
    /// <summary>
    /// This stub never invokes the callback. The real plugin calls it when Play reports purchase
    /// updates.
    /// </summary>
    public static Action<BillingResult, IList<InAppBillingPurchase>>? OnAndroidPurchasesUpdated { get; set; }

    /// <summary>
    /// The enablePendingPurchases argument is ignored in this stub, while the real plugin uses it
    /// to set up the billing client.
    /// </summary>
    public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => AndroidDevice.Later(() => AndroidDevice.Online);

    public Task DisconnectAsync() => Task.CompletedTask;

    public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        => Store(() => PlayStore.Purchases.Where(p => p.Type == itemType));

    public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        => Store(() => PlayStore.Products.Where(p => p.Type == itemType && productIds.Contains(p.ProductId)));

    public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string? obfuscatedAccountId = null) => Store(() =>
    {
        if (!PlayStore.Products.Any(p => p.ProductId == productId && p.Type == itemType))
            throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, $"{productId} is not for sale");
        var purchases = PlayStore.Purchases;
        if (purchases.Any(p => p.ProductId == productId))
            throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned, $"{productId} is already owned");
        var purchase = new InAppBillingPurchase
        {
            Id = $"GPA.{Random.Shared.Next(1000, 9999)}-{Random.Shared.Next(1000, 9999)}-{Random.Shared.Next(1000, 9999)}-{Random.Shared.Next(10000, 99999)}",
            ProductId = productId,
            Type = itemType,
            PurchaseToken = Guid.NewGuid().ToString("N"),
            TransactionDateUtc = DateTime.UtcNow,
            State = PurchaseState.PaymentPending,
            IsAcknowledged = false,
        };
        purchase.TransactionIdentifier = purchase.PurchaseToken;
        purchases.Add(purchase);
        PlayStore.Save(purchases);
        AndroidDevice.Show($"Play store: {productId} bought, payment pending");
        return purchase;
    });

    public Task FinalizePurchaseAsync(string transactionIdentifier) => Store(() =>
    {
        var purchases = PlayStore.Purchases;
        var purchase = purchases.FirstOrDefault(p => p.TransactionIdentifier == transactionIdentifier && p.State == PurchaseState.Purchased)
            ?? throw new InAppBillingPurchaseException(PurchaseError.FinalizeFailed, $"No paid purchase {transactionIdentifier}");
        purchase.IsAcknowledged = true;
        PlayStore.Save(purchases);
        AndroidDevice.Show($"Play store: {purchase.ProductId} acknowledged");
        return true;
    });

    private Task<T> Store<T>(Func<T> work)
        => AndroidDevice.Later(() => AndroidDevice.Online ? work() : throw new IOException("The Play store cannot be reached"));
}
