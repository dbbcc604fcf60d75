/*
 * Stands in for a real Unity IAP store. Product retrieval and purchases run as coroutines that
 * wait a configurable delay and then report through the IStoreCallback given to Initialize.
 * Initialize must therefore run before either coroutine finishes. Every product gets the same
 * fixed price and text, and purchases either succeed with a generated receipt or fail with the
 * configured reason when simulateFailure is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
public class StoreSimulator : MonoBehaviour, IStore {
    public bool simulateFailure;
    private IStoreCallback callback;
    public float delayToRetrieveProducts = 1f;
    public float delayToPurchase = 1f;
    /// <summary>
    /// Reason reported on every simulated failure.
    /// </summary>
    public PurchaseFailureReason failureReason = PurchaseFailureReason.Unknown;

    public void Initialize(IStoreCallback callback) {
        this.callback = callback;
    }

    public void RetrieveProducts(ReadOnlyCollection<ProductDefinition> products) {
        StartCoroutine(RetrieveProductsCore(products));
    }

    /// <summary>
    /// The developer payload is not used.
    /// </summary>
    public void Purchase(ProductDefinition product, string developerPayload) {
        StartCoroutine(PurchaseCore(product));
    }

    /// <summary>
    /// Nothing to finish, since no real transactions are pending.
    /// </summary>
    public void FinishTransaction(ProductDefinition product, string transactionId) {
    }

    private IEnumerator RetrieveProductsCore(ReadOnlyCollection<ProductDefinition> products) {
        yield return new WaitForSeconds(delayToRetrieveProducts);
        List<ProductDescription> descriptions = new List<ProductDescription>();
        foreach (ProductDefinition product in products) {
            // Every product gets the same metadata with the price $123.45, keyed by its
            // store-specific id.
            ProductMetadata metadata = new ProductMetadata("$123.45", "Fake title for " + product.id, "Fake description.", "USD", 123.45m);
            descriptions.Add(new ProductDescription(product.storeSpecificId, metadata));
        }
        callback.OnProductsRetrieved(descriptions);
    }

    private IEnumerator PurchaseCore(ProductDefinition product) {
        yield return new WaitForSeconds(delayToPurchase);
        // When simulateFailure is set, no receipt is produced and the failure is reported with
        // failureReason.
        if (simulateFailure) {
            callback.OnPurchaseFailed(new PurchaseFailureDescription(product.storeSpecificId, failureReason, "This is failure simulation."));
        } else {
            // Doubled braces are string.Format escapes, producing a JSON object that carries the
            // product id.
            string receipt = string.Format("{{\"this\":\"is a fake receipt\",\"product_id\":\"{0}\"}}", product.storeSpecificId);
            // A new GUID is created for each purchase, so every purchase has a distinct
            // transaction id.
            string transactionId = Guid.NewGuid().ToString();
            callback.OnPurchaseSucceeded(product.storeSpecificId, receipt, transactionId);
        }
    }
}
