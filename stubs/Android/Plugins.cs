// Stand-in for the plugins only the Android app calls: Plugin.InAppBilling (the store answers unpaid: connected, no
// purchases, a purchase refused; only a test may add a purchase), Plugin.Permissions and Plugin.CurrentActivity.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Plugin.InAppBilling.Abstractions;
using Phone;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase, Subscription }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        /// <summary>The store account's purchases: none (unpaid). Only a test adds one; each boot empties it.</summary>
        public static List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

        public Task<bool> ConnectAsync(ItemType itemType) => Task.FromResult(true);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            => Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToArray());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            Handset.Print("store: purchase of " + productId + " refused");
            return Task.FromException<InAppBillingPurchase>(new InvalidOperationException("Purchase of " + productId + " refused"));
        }

        public Task DisconnectAsync() => Task.CompletedTask;

        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Completes the plugin's own permission requests; the app makes none through it.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; set; }
    }
}
