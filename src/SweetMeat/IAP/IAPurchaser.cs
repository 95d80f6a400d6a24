using System;
using Billing;
using UnityEngine;

namespace SweetMeat.IAP
{
    /// <summary>
    /// The store side of Backend, on the same object. A paid purchase is reported as validated with its
    /// product id. Purchases bought earlier are restored once, when purchasing is initialized, unless
    /// DisablePurchaseRestoration ran before: each is checked with the game server and reported as
    /// validated or invalid like a purchase.
    /// </summary>
    public class IAPurchaser : MonoBehaviour
    {
        public Action<string> OnValidatedPurchase;
        public Action<string, string> OnInvalidPurchase;
        public Action<string> OnPurchaseFailure;
        public Action OnPurchaseCancelation;

        private bool initialized;
        private bool restorationDisabled;

        public void InitializePurchasing()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            if (!restorationDisabled)
            {
                foreach (string productId in Store.Restore())
                {
                    Backend.GrantItemOnRestorePurchase(productId, Validated, Invalid);
                }
            }
        }

        public void BuyNonConsumable(string productId)
        {
            Store.Purchase(productId, delegate(string receipt)
            {
                Validated(productId);
            }, delegate(string reason)
            {
                if (OnPurchaseFailure != null)
                {
                    OnPurchaseFailure(reason);
                }
            });
        }

        public void DisablePurchaseRestoration()
        {
            restorationDisabled = true;
        }

        private void Validated(string productId)
        {
            if (OnValidatedPurchase != null)
            {
                OnValidatedPurchase(productId);
            }
        }

        private void Invalid(string productId, string reason)
        {
            if (OnInvalidPurchase != null)
            {
                OnInvalidPurchase(productId, reason);
            }
        }
    }
}
