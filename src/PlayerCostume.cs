/*
 * Swaps a doll model's meshes for a costume's. The doll's mesh filters, minus its head parts, are
 * gathered once. The costume's filters are then copied onto them by position, so both hierarchies
 * must list their filters in matching order.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCostume : MonoBehaviour
{
	private MeshFilter[] dollMeshes;

	private void Awake()
	{
		if (this.dollMeshes == null)
		{
			this.SetDollMeshFilters();
		}
	}

	private void SetDollMeshFilters()
	{
		List<MeshFilter> list = new List<MeshFilter>();
		this.dollMeshes = base.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < this.dollMeshes.Length; i++)
		{
			// Skips filters whose parent is named "Head" and the one named "HeadShadow", so these
			// keep their own meshes.
			if (!(this.dollMeshes[i].transform.parent.name == "Head") && !(this.dollMeshes[i].name == "HeadShadow"))
			{
				list.Add(this.dollMeshes[i]);
			}
		}
		this.dollMeshes = list.ToArray();
	}

	public void SetCostume(int costumeIndex)
	{
		this.SetCostume(CostumeInfoSet.instance.GetCostume(costumeIndex));
	}

	public void SetCostume(CostumeItemInfo costumeData)
	{
		this.SetCostume(costumeData.LoadPrefab());
	}

	public void SetCostume(GameObject costumePrefab)
	{
		if (this.dollMeshes == null)
		{
			this.SetDollMeshFilters();
		}
		MeshFilter[] costumeMeshes = costumePrefab.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < costumeMeshes.Length; i++)
		{
			// The costume's i-th filter sets the doll's i-th kept filter.
			this.dollMeshes[i].sharedMesh = costumeMeshes[i].mesh;
		}
		// The passed object is destroyed after copying, so callers must not use it again.
		UnityEngine.Object.Destroy(costumePrefab);
	}
}
