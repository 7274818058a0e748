/*
 * Bridges the web page and native code in both directions. ExecuteJavascript turns a command into
 * script text and broadcasts it over the default weak-reference messenger, where a registered
 * recipient runs it. HandleMessage takes a JSON string from the page, reads its "type" property
 * and dispatches to payment, status-bar, settings or notification actions, awaiting the payment
 * calls before it returns.
 */
using App.Core.ReactInterop.Contracts;
using App.Messaging;
using App.Partials;
using App.Payments;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.InAppBilling;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace App.Helpers
{
    public class JavaScriptCommunication
    {
        public static void ExecuteJavascript(ICommand command)
        {
            WeakReferenceMessenger.Default.Send(new ExecJavaScriptCommand(command.Evaluate()));
        }

        public static async Task HandleMessage(string json)
        {
            // Blank input and JSON without a non-null "type" are dropped silently, but text that
            // is not a JSON object makes the deserializer throw out of this method.
            if (string.IsNullOrWhiteSpace(json))
                return;

            var obj = JsonSerializer.Deserialize<JsonObject>(json);
            if (obj == null || !obj.TryGetPropertyValue("type", out var actionType) || actionType == null)
                return;

            // Unknown types fall to default and do nothing, and each case also does nothing when a
            // property it requires is missing or null.
            switch (actionType.ToString())
            {
                case "setColor":
                    if (obj.TryGetPropertyValue("color", out var color) && color != null)
                    {
                        // An empty or whitespace color means restore the theme header color, so
                        // {"type":"setColor","color":""} uses the "Header" resource; if that
                        // resource is absent, the empty fallback makes SetStatusBarColor return
                        // without changing anything.
                        PlatformActions.SetStatusBarColor(
                            string.IsNullOrWhiteSpace(color.GetValue<string>()) ? ColorHelper.GetHeaderColor() : color.GetValue<string>());
                    }
                    break;
                case "buyMarketAccess":
                    if (obj.TryGetPropertyValue("productId", out var productId) && productId != null)
                    {
                        await PaymentManager.BuyMarketAccess(productId.GetValue<string>());
                    }
                    break;
                case "buySubscription":
                    if (obj.TryGetPropertyValue("name", out var subscriptionName) && subscriptionName != null &&
                        obj.TryGetPropertyValue("packageId", out var subscriptionPackageId) && subscriptionPackageId != null
                       )
                    {
                            // disallowRestore counts as true whenever the key is present, whatever
                            // it holds, so {"disallowRestore": false} still passes true.
                            await PaymentManager.BuySubscription(subscriptionName.GetValue<string>(), subscriptionPackageId.GetValue<int?>(), obj.ContainsKey("disallowRestore"));
                    }
                    break;
                case "getIapPrice":
                    if (obj.TryGetPropertyValue("name", out var name) && name != null &&
                    obj.TryGetPropertyValue("isSubscription", out var isSubscription) && isSubscription != null)
                    {
                        // isSubscription picks the store item kind: true queries a subscription,
                        // false a one-time in-app purchase.
                        await PaymentManager.GetProductInfo(
                            name.GetValue<string>(),
                            isSubscription.GetValue<bool>() ? ItemType.Subscription : ItemType.InAppPurchase
                        );
                    }
                    break;
                case "finishTransaction":
                    if (obj.TryGetPropertyValue("transactionId", out var transactionId) && transactionId != null)
                    {
                        await PaymentManager.FinishTransaction(transactionId.GetValue<string>());
                    }
                    break;
                case "restoreTransactions":
                    await PaymentManager.RestoreTransactions();
                    break;
                case "restoreAllTransactions":
                    await PaymentManager.RestoreAllTransactions();
                    break;
                case "showSettings":
                    PlatformActions.ShowSettings();
                    break;
                case "showNotification":
                    if (obj.TryGetPropertyValue("message", out var message) && message != null)
                    {
                        PlatformActions.ShowNotification(message.GetValue<string>());
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
