/*
 * Sets up in-app purchases for three non-consumable product ids through Unity Purchasing, with a
 * nested listener that receives the store controller. Each purchase or recovered receipt is
 * written to PlayerPrefs under a key derived from the product id by EncryptString, validated, and
 * recorded in the user data. Ownership lookups read the stored receipt back and re-validate it.
 * Initialise must run first: until then, the id list is empty and purchases and product lookups do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class Iap
{
    /// <summary>
    /// Holds the product ids registered by Initialise. It is empty until Initialise runs, and each
    /// extra call appends the three ids again.
    /// </summary>
    public static List<string> s_iapList = new List<string>();

    private static IapListener s_listener = null;

    /// <summary>
    /// Seed for EncryptString when deriving the PlayerPrefs key from a product id.
    /// </summary>
    private const int k_nPlayerPrefsKey = 113;

    public class IapListener : IStoreListener
    {
        private IStoreController m_controller;
        private IExtensionProvider m_extensions;        

        /// <summary>
        /// Until this runs, PurchaseItem does nothing and GetProduct returns null.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_controller = controller;
            m_extensions = extensions;
        }

        /// <summary>
        /// A failed initialisation leaves the controller null, so purchases stay no-ops.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }

        /// <summary>
        /// Only IAPSecurityException marks a receipt invalid; any other exception from Validate
        /// reaches the caller.
        /// </summary>
        private static bool ValidateReceipt(string receipt)
        {
            bool bValid = true;

            var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(), UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.identifier);

            try
            {
                validator.Validate(receipt);
            }
            catch (UnityEngine.Purchasing.Security.IAPSecurityException)
            {
                bValid = false;
            }
            return bValid;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // save product value so it can be re-confirmed if a store error occurs
            PlayerPrefs.SetString(EncryptString(k_nPlayerPrefsKey, args.purchasedProduct.definition.id), args.purchasedProduct.receipt);

            // The receipt is stored before validation, so it is kept even when validation fails.
            // AddIAP records the id with the result either way.
            bool bValidated = ValidateReceipt(args.purchasedProduct.receipt);

            Game.GetUserData().AddIAP(args.purchasedProduct.definition.id, bValidated);
            Game.GetUserData().Save();

            GameOverHud hud = GameOverHud.GetInstance();
            if (hud != null)
            {
                hud.OnItemPurchased();
            }
            // Complete tells Unity IAP that the purchase needs no further delivery.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason error)
        {
            // Failures without a receipt are ignored. With a receipt, the same recording path as
            // ProcessPurchase runs and the user is told that recovery was attempted.
            if (product.hasReceipt)
            {
                // save product value so it can be re-confirmed if a store error occurs
                PlayerPrefs.SetString(EncryptString(k_nPlayerPrefsKey, product.definition.id), product.receipt);

                bool bValidated = ValidateReceipt(product.receipt);
                
                Game.GetUserData().AddIAP(product.definition.id, bValidated);
                Game.GetUserData().Save();

                GameOverHud gHud = GameOverHud.GetInstance();
                if (gHud != null)
                {
                    gHud.OnItemPurchased();
                }

                GameHud hud = GameHud.GetInstance();
                if (hud != null)
                {
                    GameMessageBox box = hud.GetMessageBox();
                    // Any open box is closed first so the error can be shown.
                    box.ForceClose();
                    hud.MessageBox( "IAP Error", "An error occured purchasing a product.  We have tried to recover the product but if you continue to have issues please contact support.\n\n" + error.ToString() );
                }
            }
        }

        public void PurchaseItem( string id )
        {
            if (m_controller != null)
            {
                m_controller.InitiatePurchase( id );
            }
        }

        public static void RestoreTransactions()
        {
            // Works from locally stored receipts, not from the store. An id with no stored receipt
            // reads as an empty string and is validated like any other value. User data is saved
            // once per id.
            for (int i = 0; i < s_iapList.Count; i++)
            {
                // get receipt from player prefs
                string sReceipt = PlayerPrefs.GetString(EncryptString(k_nPlayerPrefsKey, s_iapList[i]));
                bool bValidated = ValidateReceipt(sReceipt);

                Game.GetUserData().AddIAP(s_iapList[i], bValidated);
                Game.GetUserData().Save();
            }

            // The completion message appears regardless of individual results.
            GameHud hud = GameHud.GetInstance();
            if (hud != null)
            {
                hud.MessageBox( "Purchase Restore", "Restoring of purchase information complete." );
            }
        }

        /// <summary>
        /// Returns false for null or empty receipts and true for any other string, without checking
        /// the contents.
        /// </summary>
        public static bool ReceiptQuickCheck(string receipt)
        {
            if (receipt == null)
            {
                return false;
            }

            if (receipt.Length <= 0)
            {
                return false;
            }

            return true;
        }

        public Product GetProduct( string id )
        {
            if (m_controller == null)
            {
                return null;
            }
            return m_controller.products.WithID(id);
        }
    }

    /// <summary>
    /// Mirrors EncryptString: the key advances by the encrypted character, so both sides produce
    /// the same key sequence. With key 1, 'A' (65) encrypts to 64 and the key becomes 65;
    /// decrypting 64 with key 1 gives 65 and also moves the key to 65.
    /// </summary>
    public static string DecryptString( int nKey, string s )
    {
        string sDecrypted = string.Empty;

        for (int i = 0; i < s.Length; i++)
        {
            char e = s[i];
            char c = (char)(e ^ nKey);
            nKey += e;
            nKey &= 0xff;

            sDecrypted += c;
        }

        return sDecrypted;
    }

    public static string EncryptString( int nKey, string s )
    {
        string sEncrypted = string.Empty;

        for (int i = 0; i < s.Length; i++)
        {
            // Each character is XORed with the running key, then the key adds the output character
            // and is masked to 0..255. The same id therefore always maps to the same PlayerPrefs
            // key.
            char c = (char)(s[i] ^ nKey);
            nKey += c;
            nKey &= 0xff;

            sEncrypted += c;
        }

        return sEncrypted;
    }

    // find out if any IAP have been purchased at some point in the past.
    public static bool HasAnyPurchases()
    {
        for (int i = 0; i < s_iapList.Count; i++)
        {
            if (IsPurchased(s_iapList[i]))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsPurchased(string id)
    {
        // A null or empty id counts as purchased.
        if (id == null || id == string.Empty)
        {
            return true;
        }
        // Counts as purchased only when a receipt was stored for this id and it passes the
        // validator.
        string sRecipt = PlayerPrefs.GetString(EncryptString(k_nPlayerPrefsKey, id));
        if (sRecipt != string.Empty && IsReceiptValid(sRecipt))
        {
            return true;
        }

        return false;
    }

    private static bool IsReceiptValid(string receipt)
    {
        var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(), UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.identifier);
        try
        {
            validator.Validate(receipt);
        }
        catch (UnityEngine.Purchasing.Security.IAPSecurityException)
        {
            return false;
        }
        return true;
    }

    public static void Initialise()
    {
        s_iapList.Add("world_grass");
        s_iapList.Add("world_water");
        s_iapList.Add("world_sand");

        // Every id is registered as non-consumable before initialisation starts; the listener's
        // callbacks arrive later.
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        for (int i = 0; i < s_iapList.Count; i++)
        {
            builder.AddProduct(s_iapList[i], ProductType.NonConsumable);
        }

        s_listener = new IapListener();

        UnityPurchasing.Initialize(s_listener, builder);
    }

    public static void PurchaseItem( string id )
    {
        // Does nothing before Initialise, and the listener also ignores it until the store has
        // initialised.
        if (s_listener != null)
        {
            s_listener.PurchaseItem( id );
        }
    }

    public static void RestoreTransactions()
    {
        IapListener.RestoreTransactions();
    }

    public static Product GetProduct( string id )
    {
        if (s_listener == null)
        {
            return null;
        }
        return s_listener.GetProduct( id );
    }
}
