/*
 * Drives Google Play purchases through Plugin.InAppBilling and reports each result to the embedded
 * web view as JavaScript commands. Every public entry point connects to the billing service, does
 * its work and disconnects in a finally block, so no call relies on an earlier connection. Buy
 * first looks for an unacknowledged purchase through Restore, then starts a new purchase,
 * finalizes it once it is paid and passes it to OnPurchase, which picks the command by item type.
 * The restore methods group purchases by product ID prefix. CheckPendingTransactions registers a
 * callback that finalizes payments once they complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Core.Purchase;
using App.Core.ReactInterop;
using App.Helpers;
using App.Partials;
using App.Payments.Enum;
using Plugin.InAppBilling;

namespace App.Payments;

/// <summary>
/// Holds no instance state. All members are static and share only the CrossInAppBilling.Current
/// instance and the currency table.
/// </summary>
public class PaymentManager
{
    private const bool PendingPurchasesEnabled = true;

    /// <summary>
    /// Sends a numeric purchase state to the web view. The int overload lets Buy forward a raw
    /// PurchaseError value through the same command as the InAppPurchaseState values.
    /// </summary>
    public static void SetXamarinPurchaseState(int state)
    {
        JavaScriptCommunication.ExecuteJavascript(new SetXamarinPurchaseStateCommand { State = state });
    }

    /// <summary>
    /// Casts the enum to its underlying int so both kinds of state travel through the same command.
    /// </summary>
    public static void SetXamarinPurchaseState(InAppPurchaseState state)
    {
        SetXamarinPurchaseState((int)state);
    }

    /// <summary>
    /// Finalizes one purchase by its transaction ID. Failures are only logged and the web view gets
    /// no command either way, so callers cannot tell whether finalizing succeeded.
    /// </summary>
    public static async Task FinishTransaction(string transactionId)
    {
        try
        {
            // If the connection fails, nothing is finalized and the method ends silently after
            // disconnecting.
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);

            if (connected)
            {
                await CrossInAppBilling.Current.FinalizePurchaseAsync(transactionId);
            }
        }
        catch (InAppBillingPurchaseException ex)
        {
            Logger.LogError($"InAppBillingPurchaseException trying to finish transaction for {transactionId} {ex.PurchaseError}",
                ex);
        }
        catch (Exception ex)
        {
            Logger.LogError("Failed to finish transaction for " + transactionId + " " + ex.Message, ex);
        }
        finally
        {
            // Disconnect runs on every path, including a failed connect, so each call leaves the
            // billing client closed.
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }

    /// <summary>
    ///     It gets all the subs and market access purchases and sends the purchases to the webview.
    /// </summary>
    public static async Task RestoreTransactions()
    {
        // On any failure the web view gets IsSuccess false with an empty list, so each call sends
        // exactly one RestorePurchasesCommand.
        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);
            var purchasesToRestore = new List<PurchaseToRestore>();

            if (connected == false)
            {
                Logger.LogError("Failed to restore transactions", new Exception("Not connected"));
                JavaScriptCommunication.ExecuteJavascript(new RestorePurchasesCommand
                    { IsSuccess = false, Purchases = purchasesToRestore });
                return;
            }

            var subscriptionPurchases =
                await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);

            var iaps =
                await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

            // Both result sets are merged, so the product ID prefix filters below decide the
            // grouping, not the item type the store reported.
            var allPurchases = subscriptionPurchases.Concat(iaps).ToList();

            // Sorted newest first by transaction date. Only the first item is sent later, so given
            // an older and a newer subscription purchase, only the newer one is restored.
            var subscriptionPurchasesToRestore =
                allPurchases.Where(p => p.ProductId.StartsWith("fensarex.unlimited"))
                    .OrderByDescending(p => p.TransactionDateUtc)
                    .Select(p => new PurchaseToRestore
                    {
                        Id = p.Id,
                        ProductId = p.ProductId,
                        Token = p.PurchaseToken,
                        Date = p.TransactionDateUtc,
                        PurchaseState = (int)p.State
                    });


            // All market access purchases are kept. They are ordered by the purchase Id string,
            // descending, not by date.
            var iapsToRestore =
                allPurchases.Where(p => p.ProductId.StartsWith("fensarex.marketaccess"))
                    .OrderByDescending(p => p.Id)
                    .Select(p => new PurchaseToRestore
                    {
                        Id = p.Id,
                        ProductId = p.ProductId,
                        Token = p.PurchaseToken,
                        Date = p.TransactionDateUtc,
                        PurchaseState = (int)p.State
                    });

            // The queries are deferred, so Count and First each re-run the filter over
            // allPurchases. When nothing matches, the list carries no subscription.
            if (subscriptionPurchasesToRestore is not null && subscriptionPurchasesToRestore.Count() > 0)
            {
                purchasesToRestore.Add(subscriptionPurchasesToRestore.First());
            }

            if (iapsToRestore != null && iapsToRestore.Count() > 0)
            {
                foreach (var restorePurchase in iapsToRestore)
                {
                    purchasesToRestore.Add(restorePurchase);
                }
            }

            JavaScriptCommunication.ExecuteJavascript(new RestorePurchasesCommand
                { IsSuccess = true, Purchases = purchasesToRestore });
        }
        catch (Exception ex)
        {
            JavaScriptCommunication.ExecuteJavascript(new RestorePurchasesCommand
                { IsSuccess = false, Purchases = new List<PurchaseToRestore>() });

            Logger.LogError("Failed to restore transaction", ex);
        }
        finally
        {
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }

    /// <summary>
    /// Unlike RestoreTransactions, this sends every matching subscription, not only the newest, and
    /// reports subscription and market access purchases in separate lists.
    /// </summary>
    public static async Task RestoreAllTransactions()
    {
        // The lists are created before the try so the failure paths can send them even when the
        // exception comes before any purchase is read.
        var subscriptionPurchasesToRestore = new List<PurchaseToRestore>();
        var marketPurchasesToRestore = new List<PurchaseToRestore>();   
        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);

            if (connected == false)
            {
                Logger.LogError("Failed to restore transactions", new Exception("Not connected"));
                JavaScriptCommunication.ExecuteJavascript(new RestoreAllPurchasesCommand
                {
                    IsSuccess = false,
                    MarketPurchases = subscriptionPurchasesToRestore,
                    SubscriptionPurchases = subscriptionPurchasesToRestore
                });
                return;
            }

            var subscriptionPurchases =
                await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);

            var iaps =
                await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

            var allPurchases = subscriptionPurchases.Concat(iaps).ToList();

            // Purchases with an empty or whitespace token are dropped here, unlike in
            // RestoreTransactions.
            var filteredSubscriptionPurchases =
                allPurchases.Where(p => p.ProductId.StartsWith("fensarex.unlimited")).Where(p => !string.IsNullOrWhiteSpace(p.PurchaseToken))
                    .OrderByDescending(p => p.TransactionDateUtc)
                    .Select(p => new PurchaseToRestore
                    {
                        Id = p.Id,
                        ProductId = p.ProductId,
                        Token = p.PurchaseToken,
                        Date = p.TransactionDateUtc,
                        PurchaseState = (int)p.State
                    });

            // Market access entries leave Date unset.
            var filteredIapPurchases =
                allPurchases.Where(p => p.ProductId.StartsWith("fensarex.marketaccess")).Where(p => !string.IsNullOrWhiteSpace(p.PurchaseToken))
                    .OrderByDescending(p => p.Id)
                    .Select(p => new PurchaseToRestore
                    {
                        Id = p.Id,
                        ProductId = p.ProductId,
                        Token = p.PurchaseToken,
                        PurchaseState = (int)p.State
                    });

            subscriptionPurchasesToRestore.AddRange(filteredSubscriptionPurchases);
            marketPurchasesToRestore.AddRange(filteredIapPurchases);
            
            
            JavaScriptCommunication.ExecuteJavascript(new RestoreAllPurchasesCommand
                {
                    IsSuccess = true,
                    MarketPurchases = marketPurchasesToRestore,
                    SubscriptionPurchases = subscriptionPurchasesToRestore
                }
            );
        }
        catch (Exception ex)
        {
            JavaScriptCommunication.ExecuteJavascript(new RestoreAllPurchasesCommand
            {
                IsSuccess = false,
                MarketPurchases = subscriptionPurchasesToRestore,
                SubscriptionPurchases = subscriptionPurchasesToRestore
            });

            Logger.LogError("Failed to restore transaction", ex);
        }
        finally
        {
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }

    /// <summary>
    /// A missing packageId becomes -1, the same value OnPurchase uses when none is given.
    /// </summary>
    public static async Task BuySubscription(string package, int? packageId = default, bool skipRestore = false)
    {
        await Buy(package, ItemType.Subscription, packageId ?? -1, skipRestore);
    }

    /// <summary>
    /// One-time purchases never carry a package ID and always run the restore check first.
    /// </summary>
    public static async Task BuyMarketAccess(string productId)
    {
        await Buy(productId, ItemType.InAppPurchase);
    }

    /// <summary>
    /// Replies with one SetXamarinProductPriceCommand in every case. On failure it puts a marker
    /// text in Currency and int.MaxValue in MicrosPrice, so the web view can tell a failure from a
    /// real price.
    /// </summary>
    public static async Task GetProductInfo(string productId, ItemType type)
    {
        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);

            if (connected == false)
            {
                JavaScriptCommunication.ExecuteJavascript(new SetXamarinProductPriceCommand
                    { Currency = "CONNECTION ERROR", MicrosPrice = int.MaxValue });
                return;
            }

            var products = await CrossInAppBilling.Current.GetProductInfoAsync(type, productId);
            if (products is not null && products.Any())
            {
                var product = products.First();
                // Only the first returned product is used. MicrosPrice is the price times one
                // million, so 4.99 arrives as 4990000. A currency code found in the table is
                // replaced by its symbol, so EUR becomes €. A code missing from the table, such as
                // ZMW, is sent unchanged. A null code makes ContainsKey throw, which ends in the
                // ERROR reply.
                JavaScriptCommunication.ExecuteJavascript(new SetXamarinProductPriceCommand
                {
                    Currency = _currencies.ContainsKey(product.CurrencyCode) ? _currencies[product.CurrencyCode] : product.CurrencyCode,
                    MicrosPrice = product.MicrosPrice
                });
                return;
            }

            JavaScriptCommunication.ExecuteJavascript(new SetXamarinProductPriceCommand
                { Currency = "NOT FOUND", MicrosPrice = int.MaxValue });
        }
        catch (Exception ex)
        {
            JavaScriptCommunication.ExecuteJavascript(new SetXamarinProductPriceCommand
                { Currency = "ERROR", MicrosPrice = int.MaxValue });

            Logger.LogError("Failed to get product info for " + productId, ex);
        }
        finally
        {
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }

    /// <summary>
    /// Looks for an existing purchase of productId that is neither pending nor acknowledged, newest
    /// first, and reports it through OnPurchase instead of starting a new one. Returns null when
    /// one was reported and an error otherwise. It does not connect by itself and relies on Buy's
    /// open connection.
    /// </summary>
    private static async Task<PurchaseError?> Restore(string productId, ItemType type, int? packageId = null)
    {
        try
        {
            if (type == ItemType.InAppPurchase)
            {
                // If GetPurchasesAsync yields null, the null-conditional leaves restorePurchase
                // null and the method falls through to RestoreFailed. IsAcknowledged != true also
                // matches a null flag.
                var restorePurchase = (await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase))
                    ?.OrderByDescending(iap => iap.TransactionDateUtc)
                    .FirstOrDefault(iap =>
                        iap.ProductId == productId && iap.State != PurchaseState.PaymentPending &&
                        iap.IsAcknowledged != true);
                if (restorePurchase != null)
                {
                    OnPurchase(restorePurchase, type);
                    return null;
                }
            }
            else
            {
                // Same search for subscriptions. Only this branch forwards packageId.
                var restorePurchase = (await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription))
                    ?.OrderByDescending(iap => iap.TransactionDateUtc)
                    .FirstOrDefault(iap =>
                        iap.ProductId == productId && iap.State != PurchaseState.PaymentPending &&
                        iap.IsAcknowledged != true);
                if (restorePurchase != null)
                {
                    OnPurchase(restorePurchase, type, packageId);
                    return null;
                }
            }
        }
        catch (InAppBillingPurchaseException ex)
        {
            Logger.LogError($"Failed to restore product {productId}", ex);
            return ex.PurchaseError;
        }

        // Reached when no matching purchase exists, and Buy treats any non-null result as a reason
        // to start a new purchase. Exceptions other than InAppBillingPurchaseException are not
        // caught here and reach Buy's general handler.
        return PurchaseError.RestoreFailed;
    }

    /// <summary>
    /// Every path sends the web view a purchase state or a purchase command. After a successful
    /// restore it returns early, because OnPurchase has already sent the command.
    /// </summary>
    public static async Task Buy(string productId, ItemType type, int? packageId = null, bool skipRestore = false)
    {
        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);

            if (connected == false)
            {
                Logger.LogError($"Failed to buy product {productId}", new Exception("Not connected"));
                SetXamarinPurchaseState(InAppPurchaseState.ConnectionError);
                return;
            }

            // When skipRestore is false, a found unacknowledged purchase ends the call here, so
            // the user is not charged again for the same product.
            if (!skipRestore)
            {
                var restoreError = await Restore(productId, type, packageId);
                if (restoreError is null)
                    return;
            }

            // A null result is reported as a purchase error, not as a cancel.
            var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, type, null);
            if (purchase is null)
            {
                SetXamarinPurchaseState(InAppPurchaseState.PurchaseError);
                return;
            }

            // Only a Purchased state is finalized here. A pending payment is still reported to the
            // web view but stays unfinalized until it completes, for example through the callback
            // set in CheckPendingTransactions.
            if (purchase.State == PurchaseState.Purchased)
            {
                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
            }

            OnPurchase(purchase, type, packageId);
        }
        catch (InAppBillingPurchaseException ex)
        {
            Logger.LogError("Caught Buy exception InAppBillingPurchaseException for " + productId, ex);

            //handle specific errors
            switch (ex.PurchaseError)
            {
                case PurchaseError.UserCancelled:
                    SetXamarinPurchaseState(InAppPurchaseState.CanceledXamarin);
                    break;
                // RestoreTransactions opens and closes its own connection, and then this method's
                // finally disconnects again.
                case PurchaseError.AlreadyOwned:
                    SetXamarinPurchaseState(InAppPurchaseState.AlreadyOwned);
                    await RestoreTransactions();
                    break;
                case PurchaseError.AppleTermsConditionsChanged:
                    SetXamarinPurchaseState(InAppPurchaseState.AppleTermsConditionsChanged);
                    JavaScriptCommunication.ExecuteJavascript(new ConsoleCommand
                        { Message = $"Apple in app purchase InAppBillingPurchaseException with SKError AppleMediaServicesTermsNotAccepted" });
                    break;
                default:
                    // The PurchaseError value of any other error is sent unchanged through the int
                    // overload.
                    SetXamarinPurchaseState((int)ex.PurchaseError);
                    break;
            }
        }
        catch (Exception ex)
        {
            // The console message prefers the inner exception's message and falls back to the
            // outer one.
            Logger.LogError("Caught Buy Exception for " + productId, ex);
            JavaScriptCommunication.ExecuteJavascript(new ConsoleCommand
                { Message = "In app purchase Exception with error: " + (ex?.InnerException?.Message ?? ex.Message ?? "unknown") });
            SetXamarinPurchaseState(InAppPurchaseState.ErrorXamarin);
        }
        finally
        {
            await CrossInAppBilling.Current.DisconnectAsync();
        }

        // Runs after the finally only when the try block reaches its end or an exception is
        // caught. The early returns inside the try leave before this line.
        CrossInAppBilling.Dispose();
    }

    /// <summary>
    /// Turns a purchase into the web view command for its type, with the purchase state sent as its
    /// int value. Subscription commands carry PackageId, which is -1 when none was given. One-time
    /// commands carry no package ID.
    /// </summary>
    private static void OnPurchase(InAppBillingPurchase purchase, ItemType type, int? packageId = null)
    {
        var id = purchase.Id;
        var token = purchase.PurchaseToken;
        var state = purchase.State;
        var productId = purchase.ProductId;


        if (type == ItemType.InAppPurchase)
        {
            JavaScriptCommunication.ExecuteJavascript(new PurchaseOneTimeCommand
                { Id = id, ProductId = productId, Token = token, InAppBIllingPurchaseState = (int)state });
        }
        else if (type == ItemType.Subscription)
        {
            JavaScriptCommunication.ExecuteJavascript(new PurchaseSubscriptionCommand
            {
                Id = id,
                ProductId = productId,
                Token = token,
                InAppBIllingPurchaseState = (int)state,
                PackageId = packageId ?? -1
            });
        }
        else
        {
            // Any other item type only produces a console message, so no purchase command is sent.
            JavaScriptCommunication.ExecuteJavascript(new ConsoleCommand
                { Message = $"Unsupported purchase for type {type}" });
        }
    }

    /// <summary>
    /// Registers a purchases-updated callback only when at least one stored purchase is pending.
    /// With none pending, the method just connects and disconnects. There is no catch, so errors
    /// reach the caller after the finally disconnects.
    /// </summary>
    public static async Task CheckPendingTransactions()
    {
        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);

            if (connected)
            {
                var subscriptionPurchases =
                    await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);

                var iaps =
                    await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                var allPurchases = subscriptionPurchases.Concat(iaps).ToList();

                if (allPurchases?.Any(p => p.State == PurchaseState.PaymentPending) == true)
                {
                    // The assignment replaces any earlier handler. The callback runs later, when
                    // the store reports updates, and it finalizes and reports each purchase that
                    // has become Purchased. All other updates are ignored.
                    InAppBillingImplementation.OnAndroidPurchasesUpdated = async (billingResult, purchases) =>
                    {
                        foreach (var purchase in purchases)
                        {
                            if (purchase.State == PurchaseState.Purchased)
                            {
                                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                                // The type comes from the product ID prefix, so any ID that does
                                // not start with fensarex.unlimited is reported as a one-time
                                // purchase. No packageId is passed, so subscription commands from
                                // here carry PackageId -1.
                                var type = purchase.ProductId.StartsWith("fensarex.unlimited")
                                    ? ItemType.Subscription
                                    : ItemType.InAppPurchase;
                                OnPurchase(purchase, type);
                            }
                        }
                    };
                }
            }
        }
        finally
        {
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }

    /// <summary>
    /// Maps ISO currency codes to display symbols for GetProductInfo. Values are sent exactly as
    /// written, including the trailing spaces some entries have. Several codes share a symbol such
    /// as "$", so the symbol alone does not identify the currency.
    /// </summary>
    private static readonly Dictionary<string, string> _currencies = new Dictionary<string, string>
    {
        { "AED", "د.إ.\u200F" },
        { "AFN", "؋ " },
        { "ALL", "Lek" },
        { "AMD", "դր." },
        { "ARS", "$" },
        { "AUD", "$" },
        { "AZN", "man." },
        { "BAM", "KM" },
        { "BDT", "৳" },
        { "BGN", "лв." },
        { "BHD", "د.ب.\u200F " },
        { "BND", "$" },
        { "BOB", "$b" },
        { "BRL", "R$" },
        { "BYR", "р." },
        { "BZD", "BZ$" },
        { "CAD", "$" },
        { "CHF", "fr." },
        { "CLP", "$" },
        { "CNY", "¥" },
        { "COP", "$" },
        { "CRC", "₡" },
        { "CSD", "Din." },
        { "CZK", "Kč" },
        { "DKK", "kr." },
        { "DOP", "RD$" },
        { "DZD", "DZD" },
        { "EEK", "kr" },
        { "EGP", "ج.م.\u200F " },
        { "ETB", "ETB" },
        { "EUR", "€" },
        { "GBP", "£" },
        { "GEL", "Lari" },
        { "GTQ", "Q" },
        { "HKD", "HK$" },
        { "HNL", "L." },
        { "HRK", "kn" },
        { "HUF", "Ft" },
        { "IDR", "Rp" },
        { "ILS", "₪" },
        { "INR", "रु" },
        { "IQD", "د.ع.\u200F " },
        { "IRR", "ريال " },
        { "ISK", "kr." },
        { "JMD", "J$" },
        { "JOD", "د.ا.\u200F " },
        { "JPY", "¥" },
        { "KES", "S" },
        { "KGS", "сом" },
        { "KHR", "៛" },
        { "KRW", "₩" },
        { "KWD", "د.ك.\u200F " },
        { "KZT", "Т" },
        { "LAK", "₭" },
        { "LBP", "ل.ل.\u200F " },
        { "LKR", "රු." },
        { "LTL", "Lt" },
        { "LVL", "Ls" },
        { "LYD", "د.ل.\u200F " },
        { "MAD", "د.م.\u200F " },
        { "MKD", "ден." },
        { "MNT", "₮" },
        { "MOP", "MOP" },
        { "MVR", "ރ." },
        { "MXN", "$" },
        { "MYR", "RM" },
        { "NIO", "N" },
        { "NOK", "kr" },
        { "NPR", "रु" },
        { "NZD", "$" },
        { "OMR", "ر.ع.\u200F " },
        { "PAB", "B/." },
        { "PEN", "S/." },
        { "PHP", "PhP" },
        { "PKR", "Rs" },
        { "PLN", "zł" },
        { "PYG", "Gs" },
        { "QAR", "ر.ق.\u200F " },
        { "RON", "lei" },
        { "RSD", "Din." },
        { "RUB", "р." },
        { "RWF", "RWF" },
        { "SAR", "ر.س.\u200F " },
        { "SEK", "kr" },
        { "SGD", "$" },
        { "SYP", "ل.س.\u200F " },
        { "THB", "฿" },
        { "TJS", "т.р." },
        { "TMT", "m." },
        { "TND", "د.ت.\u200F " },
        { "TRY", "TL" },
        { "TTD", "TT$" },
        { "TWD", "NT$" },
        { "UAH", "₴" },
        { "USD", "$" },
        { "UYU", "$U" },
        { "UZS", "so'm" },
        { "VEF", "Bs. F." },
        { "VND", "₫" },
        { "XOF", "XOF" },
        { "YER", "ر.ي.\u200F " },
        { "ZAR", "R" },
        { "ZWL", "Z$" }
    };
}
