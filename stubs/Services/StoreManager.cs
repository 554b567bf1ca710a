// Stand-in for the app store's billing: it answers unpaid. A purchase goes Purchasing, then Failed a second
// later; nothing is granted. Products and prices come from this stand-in's own small catalogue, the store's side.
// Only a test's own call (SimulateTransactionForTest) raises another state, Purchased included.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoreProduct
{
    public string productIdentifier;
    public string price;
    public long priceAmountMicros;
    public string currencyCode = "USD";
}

public static class StoreManager
{
    public enum SKPaymentTransactionState { Purchasing, Purchased, Failed, Restored, Deferred, Canceled }

    public static event Action<string, SKPaymentTransactionState> TransactionUpdateEvent;

    static readonly Dictionary<string, long> catalogue = new Dictionary<string, long>
    {
        { "fb.coinpack.1", 990000 }, { "fb.coinpack.2", 2990000 }, { "fb.coinpack.3", 4990000 }, { "fb.coinpack.4", 9990000 },
        { "fb.removeads", 2990000 }, { "fb.coindoubler", 3990000 }, { "fb.distancedoubler", 3990000 },
        { "fb.mguns.2", 990000 }, { "fb.rockets.1", 990000 }, { "fb.shield.1", 990000 }, { "fb.armor.1", 990000 },
        { "fb.pack.starter", 4990000 }, { "fb.pack.canyon", 2990000 },
        { "fb.vehicle.pickup", 1990000 }, { "fb.vehicle.buggy", 1990000 }, { "fb.vehicle.snowmobile", 1990000 }, { "fb.vehicle.tank", 2990000 },
        { "fb.vehicle.rocketcar", 2990000 }, { "fb.vehicle.limo", 3990000 }, { "fb.vehicle.hearse", 1990000 }, { "fb.vehicle.sleigh", 1990000 },
        { "fb.costume.cowboy", 990000 }, { "fb.costume.astronaut", 990000 }, { "fb.costume.knight", 990000 }, { "fb.costume.zombie", 990000 },
        { "fb.costume.witch", 990000 }, { "fb.costume.elf", 990000 }, { "fb.costume.superstar", 1990000 },
    };

    public static void EnableAppReceiptRefresh() { Debug.Log("Store: receipt refresh enabled"); }

    public static void GetStoreProducts(string[] productIds, Action<Dictionary<string, StoreProduct>> onResult)
    {
        var products = productIds.Where(catalogue.ContainsKey).Distinct().ToDictionary(id => id, id => new StoreProduct
        {
            productIdentifier = id,
            priceAmountMicros = catalogue[id],
            price = "$" + (catalogue[id] / 1000000m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
        });
        EngineHost.Later(0f, () => onResult(products));
    }

    public static bool RequestProductPayment(string productId)
    {
        Debug.Log("Store: payment requested for " + productId);
        if (!catalogue.ContainsKey(productId)) return false;
        Raise(productId, SKPaymentTransactionState.Purchasing);
        EngineHost.Later(1f, () => Raise(productId, SKPaymentTransactionState.Failed));
        return true;
    }

    public static bool IsTransactionDeferred(string productId) { return false; }

    /// <summary>For a test only: the store reports a state of a transaction.</summary>
    public static void SimulateTransactionForTest(string productId, SKPaymentTransactionState state) { Raise(productId, state); }

    static void Raise(string productId, SKPaymentTransactionState state)
    {
        Debug.Log("Store: " + productId + " " + state);
        TransactionUpdateEvent?.Invoke(productId, state);
    }
}
