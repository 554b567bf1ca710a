using System;
using UnityEngine;

/// <summary>
/// The shop's consumable products.
/// </summary>
public class ShopItemDataSet : ScriptableObject
{
	[Serializable]
	public class ShopItemData
	{
		public enum ConsumableType
		{
			COINS,
			MILES,
			SHIELD,
			ARMOR,
			LMG,
			ROCKETS,
			PACK
		}

		public ConsumableType type;

		/// <summary>
		/// The coins, the metres or the number of power-ups the product gives.
		/// </summary>
		public int value;
	}
}
