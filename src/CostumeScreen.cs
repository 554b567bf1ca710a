using UnityEngine;

/// <summary>
/// The costume page: a link names a costume by its product id.
/// </summary>
public class CostumeScreen : MonoBehaviour
{
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterHandler("costume", id => Debug.Log("Deep link to costume " + id));
	}
}
