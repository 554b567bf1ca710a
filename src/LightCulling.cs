/*
 * Removes one layer from, or adds it to, the culling mask of every listed light, given either a
 * layer index or a layer name.
 */
using UnityEngine;


public class LightCulling : MonoBehaviour
{
	public Light[] lights;

	public void SetCulling(int layer, bool cull)
	{
		for (int i = 0; i < lights.Length; i++) {
			if (cull) {
				lights[i].cullingMask &= ~(1 << layer);
			}
			else {
				lights[i].cullingMask |= (1 << layer);
			}
		}
	}
	public void SetCulling(string layer, bool cull)
	{
		SetCulling(LayerMask.NameToLayer(layer), cull);
	}
}
