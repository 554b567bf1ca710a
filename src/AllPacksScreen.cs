using System;
using UnityEngine;

/// <summary>
/// The store's packs: opening one hands it to the pack screen beside this one.
/// </summary>
public class AllPacksScreen : MonoBehaviour
{
	public static AllPacksScreen instance;

	public static event Action<string> handleOpenPack;

	/// <summary>
	/// The most products any pack holds.
	/// </summary>
	public int largestPack;

	void Awake()
	{
		instance = this;
		foreach (string id in PurchasePacks.GetPackIDs())
			largestPack = Mathf.Max(largestPack, PurchasePacks.GetPackFromPackProductID(id).productIDs.Length);
	}

	public void GoToPack(string packProductId)
	{
		transform.parent.GetComponentInChildren<PackScreen>(true).Setup();
		if (handleOpenPack != null)
			handleOpenPack(packProductId);
	}
}
