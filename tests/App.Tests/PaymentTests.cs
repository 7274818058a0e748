/*
 * Drives in-app purchases end to end: JSON messages go through the bridge, the app talks to the
 * PlayStore store, and the tests read both the store's saved purchases and the scripts the page is
 * made to run. A new purchase starts unpaid, and only MarkPaid turns it paid. After that, a later
 * buy restores the purchase instead of charging again, finishTransaction acknowledges it, and the
 * restore messages report seeded purchases in a fixed selection and order. State is kept in the
 * data folder, so a restart of the host keeps the store's purchases.
 */
using AndroidHost;
using Plugin.InAppBilling;

namespace App.Tests;

public class PaymentTests : DeviceTest
{
    /// <summary>
    /// Product id of the one-time purchase shared by most tests here.
    /// </summary>
    private const string Basic = "fensarex.marketaccess.basic";

    [Fact]
    public void BuyMarketAccess_ReportsThePendingPurchase_ThenAlreadyOwned()
    {
        var first = Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        var purchase = Assert.Single(PlayStore.Purchases);
        // A fresh purchase is not paid yet, so the page gets state 1 together with the store's id
        // and token.
        Page(first, $"window.onPurchaseOneTime('{purchase.Id}', '{Basic}', '{purchase.PurchaseToken}', 1);");

        var second = Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        // Buying the same product again does not make a second purchase: the page gets -5 and then
        // the owned purchase, looked up by its id.
        Page(second, "window.setXamarinPurchaseState(-5);");
        Page(second, $"window.onRestorePurchases(true, '[{{\"Id\":\"{purchase.Id}\"");
    }

    [Fact]
    public void BuySubscription_CarriesThePackageId_AndUnknownProductsReportTheirError()
    {
        var bought = Send("""{"type":"buySubscription","name":"fensarex.unlimited.monthly","packageId":7}""");
        var purchase = Assert.Single(PlayStore.Purchases);
        // The packageId from the message is passed through as the last argument.
        Page(bought, $"window.onPurchaseSubscription('{purchase.Id}', 'fensarex.unlimited.monthly', '{purchase.PurchaseToken}', 1, 7);");

        var unknown = Send("""{"type":"buySubscription","name":"fensarex.unlimited.never","packageId":7}""");
        // A product the store does not know reports the ItemUnavailable error as its integer
        // value.
        Page(unknown, $"window.setXamarinPurchaseState({(int)PurchaseError.ItemUnavailable});");
    }

    [Fact]
    public void Buy_RestoresAPaidUnacknowledgedPurchaseFirst_UnlessRestoreIsDisallowed()
    {
        Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        var paid = Assert.Single(MarkPaid(Basic));

        var again = Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        // Once paid but not acknowledged, the purchase is restored with state 0.
        Page(again, $"window.onPurchaseOneTime('{paid.Id}', '{Basic}', '{paid.PurchaseToken}', 0);");
        // No "Play store" line here means the store was not asked to buy again.
        Assert.DoesNotContain(again, l => l.StartsWith("Play store"));

        Send("""{"type":"buySubscription","name":"fensarex.unlimited.monthly","packageId":3}""");
        MarkPaid("fensarex.unlimited.monthly");
        var disallowed = Send("""{"type":"buySubscription","name":"fensarex.unlimited.monthly","packageId":3,"disallowRestore":true}""");
        // With disallowRestore set, the paid purchase is not restored and the page gets -5
        // instead.
        Page(disallowed, "window.setXamarinPurchaseState(-5);");
    }

    [Fact]
    public void GetIapPrice_SendsSymbolAndMicros_OrWhyNot()
    {
        // Prices go out as micros, so 4990000 is 4.99 in the given currency.
        Page(Send("""{"type":"getIapPrice","name":"fensarex.marketaccess.basic","isSubscription":false}"""), "window.setXamarinProductPrice('€', '4990000');");
        Page(Send("""{"type":"getIapPrice","name":"fensarex.unlimited.yearly","isSubscription":true}"""), "window.setXamarinProductPrice('£', '89990000');");
        // The currency part is passed on as the store gives it, which here is a code rather than a
        // symbol.
        Page(Send("""{"type":"getIapPrice","name":"fensarex.marketaccess.premium","isSubscription":false}"""), "window.setXamarinProductPrice('ZMW', '129000000');");
        // Asking with the wrong subscription flag finds no product: the page gets NOT FOUND and
        // int.MaxValue as the price.
        Page(Send("""{"type":"getIapPrice","name":"fensarex.marketaccess.basic","isSubscription":true}"""), "window.setXamarinProductPrice('NOT FOUND', '2147483647');");
        Send("offline");
        // After the device goes offline, the same request that succeeded above reports a
        // connection error instead.
        Page(Send("""{"type":"getIapPrice","name":"fensarex.marketaccess.basic","isSubscription":false}"""), "window.setXamarinProductPrice('CONNECTION ERROR', '2147483647');");
    }

    [Fact]
    public void FinishTransaction_AcknowledgesAPaidPurchase()
    {
        Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        var paid = Assert.Single(MarkPaid(Basic));

        // The transaction id from the store, not the purchase id, selects the purchase to
        // acknowledge.
        Assert.Contains($"Play store: {Basic} acknowledged", Send($$"""{"type":"finishTransaction","transactionId":"{{paid.TransactionIdentifier}}"}"""));
        Assert.True(Assert.Single(PlayStore.Purchases).IsAcknowledged);
    }

    [Fact]
    public void RestoreTransactions_SendsTheNewestSubscriptionAndEveryMarketAccessById()
    {
        SeedPurchases();
        var restored = Page(Send("""{"type":"restoreTransactions"}"""), "window.onRestorePurchases(true, ");
        // Only the newest subscription, GPA.2 from month 6, goes out first, followed by both
        // market access purchases with GPA.9 before GPA.3; the blank token does not exclude GPA.9
        // here.
        Assert.Matches("\"Id\":\"GPA.2\".*\"Id\":\"GPA.9\".*\"Id\":\"GPA.3\"", restored);
        // GPA.1 is an older subscription, so it is left out.
        Assert.DoesNotContain("GPA.1", restored);
    }

    [Fact]
    public void RestoreAllTransactions_SendsEverySubscriptionAndMarketAccessWithAToken()
    {
        SeedPurchases();
        var restored = Page(Send("""{"type":"restoreAllTransactions"}"""), "window.onRestoreAllPurchases(true, ");
        // Two arrays go out: both subscriptions with the newer GPA.2 first, then only GPA.3 as
        // market access, whose Date is null.
        Assert.Matches(@"^[^,]+, '\[\{""Id"":""GPA.2"".*""Id"":""GPA.1"".*\]', '\[\{""Id"":""GPA.3"",[^\]]*""Date"":null[^\]]*\]'\);$", restored);
        // GPA.9 has a blank token, so this restore leaves it out.
        Assert.DoesNotContain("GPA.9", restored);
    }

    [Fact]
    public void PendingPurchase_CompletesLater_IsFinalizedAndReported()
    {
        Send($$"""{"type":"buyMarketAccess","productId":"{{Basic}}"}""");
        // The host restarts on the same data folder, so the pending purchase outlives the restart
        // and the payment arrives in a new session.
        Host.Start(DataFolder);
        var paid = MarkPaid(Basic);
        var before = Shown.Count;

        // The store's update callback is invoked on the device's thread, as the store would call
        // it once the payment completes.
        AndroidDevice.Run(() => InAppBillingImplementation.OnAndroidPurchasesUpdated!(new BillingResult(), paid));

        var shown = Shown.Skip(before).ToList();
        Assert.Contains($"Play store: {Basic} acknowledged", shown);
        // The late payment is acknowledged and reported as paid with state 0, without any new
        // message from the page.
        Page(shown, $"window.onPurchaseOneTime('{paid[0].Id}', '{Basic}', '{paid[0].PurchaseToken}', 0);");
    }

    private static void SeedPurchases()
    {
        // Each seeded purchase is paid and acknowledged, dated on day 1 of the given month, and
        // uses its token as its transaction id too.
        InAppBillingPurchase Bought(string id, string productId, ItemType type, int month, string token = "token")
            => new() { Id = id, ProductId = productId, Type = type, PurchaseToken = token, TransactionIdentifier = token,
                       TransactionDateUtc = new DateTime(2026, month, 1), State = PurchaseState.Purchased, IsAcknowledged = true };
        PlayStore.Save([
            Bought("GPA.1", "fensarex.unlimited.monthly", ItemType.Subscription, 1),
            Bought("GPA.2", "fensarex.unlimited.yearly", ItemType.Subscription, 6),
            Bought("GPA.3", "fensarex.marketaccess.basic", ItemType.InAppPurchase, 2),
            Bought("GPA.9", "fensarex.marketaccess.premium", ItemType.InAppPurchase, 1, token: " "),
        ]);
    }
}
