// Stand-in for the app store's billing service (no store here): nothing is paid unless a test says so.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Billing
{
    public static class Store
    {
        // Test API: the next purchase is paid (cleared when used); otherwise purchases fail.
        public static bool NextPurchaseSucceeds;

        // Host-facing: the products paid for are kept in this file, beside the program as PlayerPrefs are.
        public static string FilePath = Path.Combine(AppContext.BaseDirectory, "Store.json");

        // Engine.Reset makes purchases unpaid again (and drops answers still on their way).
        static Store()
        {
            Engine.resetListeners += delegate
            {
                NextPurchaseSucceeds = false;
            };
        }

        // Answers on the next frame: paid gets a receipt, failed gets the reason.
        public static void Purchase(string productId, Action<string> paid, Action<string> failed)
        {
            bool ok = NextPurchaseSucceeds;
            NextPurchaseSucceeds = false;
            Engine.After(0f, delegate
            {
                Debug.Log("Store: purchase of " + productId + (ok ? " paid" : " failed"));
                if (ok)
                {
                    List<string> products = Restore();
                    products.Add(productId);
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(products));
                }
                if (ok && paid != null) paid("{\"productId\":\"" + productId + "\",\"orderId\":\"" + Guid.NewGuid() + "\"}");
                if (!ok && failed != null) failed("PaymentDeclined");
            });
        }

        // The products paid for on this device.
        public static List<string> Restore()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(FilePath)) : new List<string>();
        }
    }
}
