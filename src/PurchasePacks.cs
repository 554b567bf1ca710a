using System;
using UnityEngine;

/// <summary>
/// The packs sold in the store: each is a product of its own holding other products.
/// </summary>
public static class PurchasePacks
{
	[Serializable]
	public class Pack
	{
		public string title;
		public string productID;
		public string[] productIDs;
	}

	[Serializable]
	class PackList
	{
		public Pack[] packs;
	}

	static Pack[] packs;

	static Pack[] Packs
	{
		get
		{
			if (packs == null)
				packs = JsonUtility.FromJson<PackList>(Resources.Load<TextAsset>(Global.ResourceRoot + "/PurchasePacks").text).packs;
			return packs;
		}
	}

	public static Pack GetPackFromPackProductID(string packProductId)
	{
		return Array.Find(Packs, p => p.productID == packProductId);
	}

	public static string[] GetPackIDs()
	{
		return Array.ConvertAll(Packs, p => p.productID);
	}
}
