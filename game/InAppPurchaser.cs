using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
/// <summary>
/// Purchasing singleton and store listener. It maps package numbers 1 to 7 to store product IDs and
/// picks the sale variants while Enable_SaleOffIAP is on.
/// </summary>
public class InAppPurchaser : MonoBehaviour, IStoreListener
{
    public static InAppPurchaser instance;
    static IStoreController m_StoreController;          // The Unity Purchasing system.
    static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.


    // product ID
    public const string kProductIDP1 = "removeads";
    public const string kProductIDP2 = "diamond1";
    public const string kProductIDP3 = "diamond2";
    public const string kProductIDP4 = "diamond3";
    public const string kProductIDP5 = "diamond4";
    public const string kProductIDP6 = "package_st";
    public const string kProductIDP7 = "song_st";
    /// <summary>
    /// Sale twins of the IDs above. Each maps back to the same package number and grants the same
    /// reward as its regular ID.
    /// </summary>
    public const string kProductIDP101 = "removeads_sale";
    public const string kProductIDP102 = "diamond1_sale";
    public const string kProductIDP103 = "diamond2_sale";
    public const string kProductIDP104 = "diamond3_sale";
    public const string kProductIDP105 = "diamond4_sale";
    public const string kProductIDP106 = "package_st_sale";
    public const string kProductIDP107 = "song_st_sale";

    private static Dictionary<string, int> mapProductIdToType;

    private static Action<bool> restoreAction;

    /// <summary>
    /// The first instance survives scene loads. Any later copy destroys its own GameObject, so the
    /// static store references are shared.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
    }
    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct(kProductIDP1, ProductType.NonConsumable);

        // Diamond, package and song products are consumable, so they can be bought repeatedly and
        // are granted on every ProcessPurchase.
        builder.AddProduct(kProductIDP2, ProductType.Consumable);
        builder.AddProduct(kProductIDP3, ProductType.Consumable);
        builder.AddProduct(kProductIDP4, ProductType.Consumable);
        builder.AddProduct(kProductIDP5, ProductType.Consumable);
        builder.AddProduct(kProductIDP6, ProductType.Consumable);
        builder.AddProduct(kProductIDP7, ProductType.Consumable);

        // The sale remove-ads product is also NonConsumable, matching the regular one, so either
        // can be restored.
        builder.AddProduct(kProductIDP101, ProductType.NonConsumable);

        builder.AddProduct(kProductIDP102, ProductType.Consumable);
        builder.AddProduct(kProductIDP103, ProductType.Consumable);
        builder.AddProduct(kProductIDP104, ProductType.Consumable);
        builder.AddProduct(kProductIDP105, ProductType.Consumable);
        builder.AddProduct(kProductIDP106, ProductType.Consumable);
        builder.AddProduct(kProductIDP107, ProductType.Consumable);
        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Does nothing when the store isn't initialized or the product isn't available. The caller
    /// gets no failure signal.
    /// </summary>
    public void BuyProduct(int package)
    {
        Product product = GetProduct(package);
        if(product != null)
        {
            m_StoreController.InitiatePurchase(product);
        }
    }

    /// <summary>
    /// Packages are 1 remove ads, 2 to 5 diamond tiers and 6 the package. Any other value,
    /// including 7, 0 or negatives, gives the song product.
    /// </summary>
    public string GetProductID(int package)
    {
        string productid = null;
        // The flag is read on every call, so a change applies to the next lookup. Both regular and
        // sale IDs must stay registered at initialization.
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_SaleOffIAP))
        {
            switch (package)
            {
                case 1:
                    productid = kProductIDP101;
                    break;
                case 2:
                    productid = kProductIDP102;
                    break;
                case 3:
                    productid = kProductIDP103;
                    break;
                case 4:
                    productid = kProductIDP104;
                    break;
                case 5:
                    productid = kProductIDP105;
                    break;
                case 6:
                    productid = kProductIDP106;
                    break;
                default:
                    productid = kProductIDP107;
                    break;
            }
        }
        else
        {
            switch (package)
            {
                case 1:
                    productid = kProductIDP1;
                    break;
                case 2:
                    productid = kProductIDP2;
                    break;
                case 3:
                    productid = kProductIDP3;
                    break;
                case 4:
                    productid = kProductIDP4;
                    break;
                case 5:
                    productid = kProductIDP5;
                    break;
                case 6:
                    productid = kProductIDP6;
                    break;
                default:
                    productid = kProductIDP7;
                    break;
            }
        }

        return productid;
    }

    /// <summary>
    /// Returns null before OnInitialized has run, or when the store marks the product unavailable.
    /// Callers must handle null.
    /// </summary>
    public Product GetProduct(int package)
    {
        string product_id = GetProductID(package);

        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(product_id);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                // ... hand it back to the caller.
                return product;

            }
        }

        return null;
    }

    /// <summary>
    /// Inverse of GetProductID. Regular and sale IDs give the same number, and unknown IDs fall
    /// back to 7.
    /// </summary>
    public int GetIntId(string package)
    {
        switch (package)
        {
            case kProductIDP1:
            case kProductIDP101:
                return 1;
            case kProductIDP2:
            case kProductIDP102:
                return 2;
            case kProductIDP3:
            case kProductIDP103:
                return 3;
            case kProductIDP4:
            case kProductIDP104:
                return 4;
            case kProductIDP5:
            case kProductIDP105:
                return 5;
            case kProductIDP6:
            case kProductIDP106:
                return 6;
            case kProductIDP7:
            case kProductIDP107:
                return 7;
            default:
                return 7;
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... stop restoring.
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Previously purchased products
            // arrive through ProcessPurchase.
            apple.RestoreTransactions((result) => {
            });
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }


    /// <summary>
    /// On failure the store references stay null, so IsInitialized stays false and BuyProduct and
    /// GetProduct do nothing.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }


    /// <summary>
    /// Returns Complete for every ID. Unrecognized IDs grant nothing but are still finished and
    /// won't be redelivered.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Ordinal comparison requires an exact, case-sensitive match with the registered IDs.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDP1, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP101, StringComparison.Ordinal))
        {
            Shop.CompletedPurchase(1);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP2, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP102, StringComparison.Ordinal))
        {
            Shop.CompletedPurchase(2);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP3, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP103, StringComparison.Ordinal))
        {
            Shop.CompletedPurchase(3);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP4, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP104, StringComparison.Ordinal))
        {
            Shop.CompletedPurchase(4);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP5, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP105, StringComparison.Ordinal))
        {
            Shop.CompletedPurchase(5);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP6, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP106, StringComparison.Ordinal))
        {
            // Packages 6 and 7 are delivered through SongList rather than Shop.
            SongList.ShopPayPackageCompleted();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDP7, StringComparison.Ordinal) ||
            String.Equals(args.purchasedProduct.definition.id, kProductIDP107, StringComparison.Ordinal))
        {
            SongList.ShopPaySingleCompleted();
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }


}
