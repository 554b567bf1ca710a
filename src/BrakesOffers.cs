using System;
using UnityEngine;

/// <summary>
/// Offers shown at the end of a run: every third time, the next upgrade the player has not bought
/// (the coin doubler, the distance doubler, no ads), bought through the store.
/// </summary>
public static class BrakesOffers
{
	const string CountKey = "offers.count";
	const int RunsBetweenOffers = 3;
	static readonly string[] products = { "fb.coindoubler", "fb.distancedoubler", "fb.removeads" };

	/// <summary>
	/// Set when the player doubled the run's distance by watching an ad; the game over screen shows
	/// the doubled distance once.
	/// </summary>
	public static bool haveDoubledDistance;

	/// <summary>
	/// True while an offer waits for its price before showing, and while an accepted offer's
	/// purchase runs.
	/// </summary>
	public static bool popupRewardOfferQueued;

	public static void ShowAnOffer(DynamicDialog dialog, Action<string, bool> showFeedback, Action<bool> enableInteraction)
	{
		int count = PlayerPrefs.GetInt(CountKey, 0) + 1;
		string product = Array.Find(products, p => !GameData.HasPurchased(p));
		PlayerPrefs.SetInt(CountKey, count < RunsBetweenOffers ? count : 0);
		PlayerPrefs.Save();
		if (count < RunsBetweenOffers || product == null)
			return;

		popupRewardOfferQueued = true;
		StoreManager.GetStoreProducts(new[] { product }, products =>
		{
			popupRewardOfferQueued = false;
			StoreProduct offer;
			if (!products.TryGetValue(product, out offer))
				return;
			dialog.Show(Translation.Get("offer.title"), Translation.Get("offer." + product), result =>
			{
				Analytics.NotificationOffer(product, result == 0);
				if (result == 0)
					Buy(product, showFeedback, enableInteraction);
			}, offer.price, Translation.Get("startscreen.xPromotion.no"));
		});
	}

	static void Buy(string product, Action<string, bool> showFeedback, Action<bool> enableInteraction)
	{
		popupRewardOfferQueued = true;
		enableInteraction(false);
		Action<string, StoreManager.SKPaymentTransactionState> onUpdate = null;
		onUpdate = (id, state) =>
		{
			if (id != product)
				return;
			if (state == StoreManager.SKPaymentTransactionState.Purchasing)
			{
				showFeedback(Translation.Get("iap.purchasing"), false);
				return;
			}
			StoreManager.TransactionUpdateEvent -= onUpdate;
			if (state == StoreManager.SKPaymentTransactionState.Purchased)
			{
				GameData.AddPurchase(product);
				GameData.Save();
			}
			showFeedback(Translation.Get(state == StoreManager.SKPaymentTransactionState.Purchased ? "iap.purchasesuccessful"
				: state == StoreManager.SKPaymentTransactionState.Deferred ? "iap.transactiondeferred" : "iap.transactionfailed"), true);
			enableInteraction(true);
			popupRewardOfferQueued = false;
		};
		StoreManager.TransactionUpdateEvent += onUpdate;
		if (!StoreManager.RequestProductPayment(product))
			onUpdate(product, StoreManager.SKPaymentTransactionState.Failed);
	}
}
