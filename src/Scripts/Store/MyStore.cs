/*
 * Wraps Unity IAP in a singleton that persists across scenes, sells six consumable products and
 * confirms each purchase only after a server accepts its Google Play receipt. Awake sets up the
 * singleton and the controller property. Initialize then registers the products, starts
 * UnityPurchasing and creates one MyProduct per id. OnInitialized later publishes the store
 * controller, which each MyProduct combines with its buying flag and fetched Product into a buy
 * state. ProcessPurchase leaves the purchase pending while the receipt is verified. On success it
 * confirms the purchase, syncs diamonds and clears the buying flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using UniRx;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class MyStore : MonoBehaviour, IStoreListener
{
    readonly static Logger logger = new Logger("MyStore");

    /// <summary>
    /// Set as the Google Play public key only outside the editor.
    /// </summary>
    const string ANDROID_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    public StoreSimulator simulator;

    #region Singleton

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys itself.
    /// </summary>
    static MyStore current = null;

    public static MyStore Current => current;

    #endregion

    /// <summary>
    /// Null until OnInitialized. The buy state of each MyProduct reads it, so it must exist (it is
    /// created in Awake) before Initialize builds the products.
    /// </summary>
    private ReactiveProperty<IStoreController> controller;
    public IReadOnlyReactiveProperty<IStoreController> StoreController => controller;

    Dictionary<string, MyProduct> products = new Dictionary<string, MyProduct>();

    /// <summary>
    /// Verification subscriptions keyed by product id; a new purchase of the same id disposes the
    /// previous one first.
    /// </summary>
    Dictionary<string, IDisposable> purchaseProcessingDisposables =
        new Dictionary<string, IDisposable>();

    bool isInitialized = false;

    /// <summary>
    /// Throws KeyNotFoundException for ids that Initialize has not registered, which means all ids
    /// before Initialize runs.
    /// </summary>
    public MyProduct GetProduct(string productId)
    {
        return products[productId];
    }

    public void Initialize()
    {
        // The flag is set before any work, so a second call returns at once and products are never
        // added twice; Dictionary.Add would throw on a duplicate id.
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        logger.Log("init");
        var productIds = new []
        {
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_1", ProductType.Consumable),
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_2", ProductType.Consumable),
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_3", ProductType.Consumable),
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_4", ProductType.Consumable),
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_5", ProductType.Consumable),
            new Tuple<string, ProductType>("com.tortelio.tapmonster.products.diamond_6", ProductType.Consumable),
        }.ToList();

        var configBuilder = ConfigurationBuilder.Instance(new MyPurchasingModule(this));

        foreach (var tuple in productIds)
        {
            var productId = tuple.Item1;
            var productType = tuple.Item2;
            configBuilder.AddProduct(productId, productType);
        }

        // The editor uses the simulator store from MyPurchasingModule, so no key is configured
        // there.
        if (!Application.isEditor)
        {
            configBuilder.Configure<IGooglePlayConfiguration>().SetPublicKey(ANDROID_KEY);
        }

        // Initialization finishes asynchronously through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, configBuilder);

        foreach (var tuple in productIds)
        {
            var productId = tuple.Item1;
            products.Add(productId, new MyProduct(this, productId));
        }
    }

    #region MonoBehaviour

    void Awake()
    {
        // A second instance destroys its own object and leaves the existing store in place.
        if (current)
        {
            logger.Log("self-destruct because store already exists");
            Destroy(this.gameObject);
            return;
        }

        current = this;
        DontDestroyOnLoad(current.gameObject);

        this.controller = new ReactiveProperty<IStoreController>().AddTo(gameObject);
    }

    void OnDestroy()
    {
        // Cancels verifications still in flight and tears down the reactive state of each product.
        foreach (var disposable in purchaseProcessingDisposables.Values)
        {
            disposable.Dispose();
        }

        purchaseProcessingDisposables.Clear();

        foreach (var product in products.Values)
        {
            product.Dispose();
        }
    }

    #endregion

    #region IStoreListener

    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Publishing the controller moves every product's buy state off StoreNotInitialized.
        this.controller.Value = controller;

        logger.Log("on initialized");
    }

    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
        logger.Error($"initialization failed: {error}");
    }

    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
    {
        var productId = e.purchasedProduct.definition.id;
        logger.LogFormatLazy("process purchase: {0}", productId);

        if (purchaseProcessingDisposables.TryGetValue(productId, out var oldDisposable))
        {
            oldDisposable.Dispose();
        }

        purchaseProcessingDisposables[productId] = TryPurchase(e.purchasedProduct);

        // Pending makes Unity IAP keep the transaction open until ConfirmPendingPurchase is called
        // after verification.
        return PurchaseProcessingResult.Pending;
    }

    void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        logger.ErrorFormatLazy("purchase failed, id={0}, reason={1}", product.definition.id, failureReason);

        // Clears the buying flag so the product can be bought again.
        if (products.TryGetValue(product.definition.id, out var tmfProduct))
        {
            tmfProduct.OnBuyComplete();
        }
    }

    #endregion

    #region Purchase

    IDisposable TryPurchase(Product purchasedProduct)
    {
        // Without a game model container or a loaded model nothing is verified, Disposable.Empty
        // is stored and the purchase is not confirmed.
        var container = GameModelContainer.FindWithTag();
        if (container == null)
        {
            return Disposable.Empty;
        }

        var model = container.Model.Value;
        if (model == null)
        {
            return Disposable.Empty;
        }

        IObservable<ApiExtensions.PurchaseResultAndroid> verify;

        // The user token is fetched first because verification needs its UserId and Token.
        verify = model.User.FetchUserToken()
            .ContinueWith(userToken => VerifyAndroid(model.DiamondPurchaseApiAndroid, userToken, purchasedProduct.receipt));

        // Errors are logged and swallowed, so on that path the purchase stays pending and is not
        // confirmed. On success, confirmation comes before the diamond sync and before the buying
        // flag is cleared.
        var verifyDisposable = verify
            .CatchIgnore((Exception e) =>
            {
                logger.ErrorFormatLazy("verify failure, exception={0}", e);
            })
            .Subscribe(result =>
            {
                logger.LogFormat("verify complete, product id={0}", purchasedProduct.definition.id);
                this.controller.Value.ConfirmPendingPurchase(purchasedProduct);

                model.DiamondSynchronizer.Sync(result);

                if (products.TryGetValue(purchasedProduct.definition.id, out var tmfProduct))
                {
                    tmfProduct.OnBuyComplete();
                }
            });

        return verifyDisposable;
    }

    /// <summary>
    /// The receipt is JSON whose Payload field is itself a JSON string holding json and signature;
    /// both are sent with the user id and token. A missing or unparsable value at any level returns
    /// an error observable carrying InvalidOperationException, and no API call is made.
    /// </summary>
    IObservable<ApiExtensions.PurchaseResultAndroid> VerifyAndroid(IDiamondPurchaseApiAndroid api, UserToken userToken, string receiptString)
    {
        var receiptDictionary = MiniJsonHelper.ParseToDictionary(receiptString);
        if (receiptDictionary != null)
        {
            var receiptPayloadString = MiniJsonHelper.GetString(receiptDictionary, "Payload");
            if (receiptPayloadString != null)
            {
                var receiptPayload = MiniJsonHelper.ParseToDictionary(receiptPayloadString);
                if (receiptPayload != null)
                {
                    var receipt = MiniJsonHelper.GetString(receiptPayload, "json");
                    if (receipt != null)
                    {
                        var signature = MiniJsonHelper.GetString(receiptPayload, "signature");
                        if (signature != null)
                        {
                            return api.PurchaseAsyncParsed(userToken.UserId, receipt, signature, userToken.Token);
                        }
                    }
                }
            }
        }

        return Observable.Throw<ApiExtensions.PurchaseResultAndroid>(new InvalidOperationException("Invalid receipt."));
    }

    #endregion

    #region PurchasingModule

    class MyPurchasingModule : IPurchasingModule
    {
        MyStore parent;

        public MyPurchasingModule(MyStore parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// In the editor, the scene's StoreSimulator is registered as a store named Simulator; on
        /// devices the standard platform module is used.
        /// </summary>
        public void Configure(IPurchasingBinder binder)
        {
            if (Application.isEditor)
            {
                binder.RegisterStore("Simulator", parent.simulator);
            }
            else
            {
                StandardPurchasingModule.Instance().Configure(binder);
            }
        }
    }

    #endregion

    #region MyProduct

    /// <summary>
    /// Per-product state whose reactive properties all belong to Disposables and end when the
    /// product is disposed.
    /// </summary>
    public class MyProduct : DisposableBase
    {
        private MyStore parent;
        private string productId;

        ReactiveProperty<Product> innerProduct;
        public IReadOnlyReactiveProperty<Product> InnerProduct => innerProduct;

        ReactiveProperty<bool> isBuying;
        public IReadOnlyReactiveProperty<bool> IsBuying => isBuying;

        IReadOnlyReactiveProperty<MyProductBuyState> buyState;
        public IReadOnlyReactiveProperty<MyProductBuyState> BuyState => buyState;

        public MyProduct(MyStore parent, string productId)
        {
            this.parent = parent;
            this.productId = productId;

            this.innerProduct = new ReactiveProperty<Product>().AddTo(Disposables);
            this.isBuying = new ReactiveProperty<bool>(false).AddTo(Disposables);

            // Precedence: no controller gives StoreNotInitialized, even while buying; next comes
            // Buying; otherwise the state is Available only if the fetched Product exists and is
            // available to purchase. Until FetchInnerProduct succeeds, the state is NotAvailable.
            this.buyState = parent.controller.CombineLatest(isBuying, innerProduct, (controller, buying, product) =>
            {
                if (controller == null)
                {
                    return MyProductBuyState.StoreNotInitialized;
                }

                if (buying)
                {
                    return MyProductBuyState.Buying;
                }

                return (product != null && product.availableToPurchase) ? MyProductBuyState.Available : MyProductBuyState.NotAvailable;
            }).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }

        public bool Buy()
        {
            // Only an Available state starts a purchase, which also means the controller and
            // Product are non-null; isBuying is set before InitiatePurchase so the state turns to
            // Buying at once.
            if (buyState.Value != MyProductBuyState.Available)
            {
                return false;
            }

            logger.LogFormatLazy("purchasing product {0}...", productId);
            isBuying.Value = true;
            parent.controller.Value.InitiatePurchase(innerProduct.Value);
            return true;
        }

        public void FetchInnerProduct()
        {
            logger.LogFormatLazy("fetch, productId={0}", productId);
            // Must run after OnInitialized; called earlier, it only logs and leaves the product
            // unset.
            if (parent.controller.Value != null)
            {
                innerProduct.Value = parent.controller.Value.products.WithID(productId);
                if (innerProduct.Value != null)
                {
                    logger.LogFormatLazy("fetch success, productId={0}, availableToPurchase={1}", productId, innerProduct.Value.availableToPurchase);
                }
                else
                {
                    logger.LogFormatLazy("fetch failure, productId={0}", productId);
                }
            }
            else
            {
                logger.Log("fetch failure. store not yet initialized");
            }
        }

        /// <summary>
        /// Called both from the purchase-failure callback and after successful verification.
        /// </summary>
        public void OnBuyComplete()
        {
            isBuying.Value = false;
        }
    }

    #endregion
}

/// <summary>
/// Carries a PurchaseFailureReason; ToString returns only the name of the reason.
/// </summary>
public class PurchaseFailureException : Exception
{
    private PurchaseFailureReason reason;

    public PurchaseFailureException(PurchaseFailureReason reason)
    {
        this.reason = reason;
    }

    public PurchaseFailureReason Reason => reason;

    public override string ToString()
    {
        return $"{reason}";
    }
}
