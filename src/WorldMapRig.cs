using UnityEngine;

public class WorldMapRig : MonoBehaviour
{
	public static WorldMapRig instance {
		get { return _instance; }
	}
	
	public static RenderTextureFormat TEXTURE_FORMAT 
	{
		get
		{
			// Chosen once from system memory on first read and then cached; for example, 768 MB is
			// above 512 and at most 1024, so the format is ARGB1555.
			if (texFormat < 0) {
				
				int memory = SystemInfo.systemMemorySize;
				
				if (memory <= 512)
				{
					texFormat = (int)RenderTextureFormat.RGB565;
				}
				else if (memory <= 1024)
				{
					texFormat = (int)RenderTextureFormat.ARGB1555;
				}
				else
				{
					texFormat = (int)RenderTextureFormat.ARGB32;
				}
			}
			
			return (RenderTextureFormat) texFormat;
		}
	}
	
	private static WorldMapRig _instance;
	/// <summary>
	/// -1 means no format has been chosen yet.
	/// </summary>
	private static int texFormat = -1;

	private Camera camera;
	private RenderTexture rTexture;
	private int lastRTwidth, lastRTheight;
	
	private GameObject platesParent;
	private MapPlate[] plates;

	public class MapPlate 
	{
		public GameObject gameObject;
		public Material material;
		
		public MapPlate(Transform root)
		{
			gameObject = root.gameObject;
			
			var meshRender = gameObject.Get<MeshRenderer>();
			// Each plate gets its own material copy so SetColor on one tile leaves the others'
			// colour unchanged; the rig destroys it with itself.
			material = new Material(meshRender.sharedMaterial);
			meshRender.material = material;
		}
		
		public void SetColor(Color color)
		{
			material.SetColor("_Color", color);
		}
		
		public void SetScale(float scale)
		{
			if (gameObject == null)
			{
				return;
			}
			
			Vector3 scaleVector = new Vector3(scale, scale, scale);
			gameObject.transform.localScale = scaleVector;
		}
		
	}

	void Awake()
	{
		_instance = this;
		
		var root = transform;
		camera = root.Get<Camera>("Camera");
		// Camera and plates stay inactive so they draw only inside GetRenderTexture.
		camera.enabled = false;
		
		platesParent = root.Find("Plates").gameObject;
		platesParent.SetActive(false);
		
		// Each child of MapTileMesh becomes one plate, and its child order gives the index that
		// GetPlateObj uses.
		var platesList = platesParent.transform.Find("MapTileMesh").GetChildren();
		plates = new MapPlate[platesList.Length];
		for (int a = 0;a < platesList.Length;a++)
		{
			plates[a] = new MapPlate(platesList[a]);
		}
	}
	
	void OnDestroy()
	{
		if (rTexture)
		{
			RenderTexture.ReleaseTemporary(rTexture);
		}

		for (int a = 0;a < plates.Length;a++)
		{
			Destroy(plates[a].material);
		}
		
		// Another rig may have replaced the instance since, so the static is cleared only if it
		// still points here.
		if (_instance == this)
			_instance = null;
	}
	
	private void GetTemporaryRenderTexture(int Width, int Height)
	{
		if (rTexture != null)
		{
			// A same-size request reuses the existing texture; any other size releases it before a
			// new one is taken.
			if (lastRTheight == Height && lastRTwidth == Width) {
				return;
			} else {
				RenderTexture.ReleaseTemporary(rTexture);
			}
		}
		
		lastRTheight = Height;
		lastRTwidth = Width;
		// Depth buffer is 16 bits.
		rTexture = RenderTexture.GetTemporary(Width, Height, 16, TEXTURE_FORMAT);
	}
	
	/// <summary>
	/// The rig owns the returned texture: a later call with a different size, or destroying the
	/// rig, releases it.
	/// </summary>
	public RenderTexture GetRenderTexture(int width, int height)
	{
		GetTemporaryRenderTexture(width, height);
		
		camera.targetTexture = rTexture;

		// Render once into the texture, then restore the disabled state and clear the active and
		// target textures.
		RenderTexture.active = rTexture;
		camera.enabled = true;
		platesParent.SetActive(true);
		
		camera.Render();
		
		camera.enabled = false;
		platesParent.SetActive(false);
		camera.targetTexture = null;
		RenderTexture.active = null;
		
		return rTexture;
	}
	
	public void SetBackgroundColor(Color color)
	{
		camera.backgroundColor = color;
	}
	
	public MapPlate GetPlateObj(int idx)
	{
		// An idx outside 0 to plates.Length-1 throws IndexOutOfRangeException.
		return plates[idx];
	}
}
