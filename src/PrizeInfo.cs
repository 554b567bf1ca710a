/// <summary>
/// Holds a prize's costume and vehicle info, with meshes assigned after construction.
/// </summary>
public class PrizeInfo {
	public CostumeItemInfo costume;
	public VehicleInfo vehicle;
	public UnityEngine.MeshRenderer[] meshes;

	public PrizeInfo(CostumeItemInfo costume, VehicleInfo vehicle) {
		this.costume = costume;
		this.vehicle = vehicle;
	}
}
