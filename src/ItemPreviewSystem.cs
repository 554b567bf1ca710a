/*
 * Renders item models into sprites and keeps them in a file cache and a bounded memory cache.
 * Awake builds one object pool per item type from the child preview prefabs, and GetPreviewObject
 * takes an instance and skins it. CreateItemSprite by type and index checks memory, then disk, and
 * otherwise renders a pooled object through the child camera into a reused temporary render
 * texture, reads the pixels back and stores the PNG. While rendering, the scene's main light is
 * off and the local lighting rig is on, and the rendered object goes back to its pool.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using System.IO;


public class ItemPreviewSystem : MonoBehaviour
{
	public static ItemPreviewSystem instance;
	public static int spritesBeingCreated;

	Dictionary<ItemType, ItemPool> itemPreviewPool;
	Transform spawnPoint;
	new Camera camera;

	public float renderEdgeWidth = 0.2f;
	public float cameraZ = 8;
	public const int ITEM_TEX_SIZE = 128;
	public const int ITEM_TEX_SIZE_LOW_MEM = 64;

	GameObject lightingRig; GameObject[] lightingRigLights;

	bool setup;
	Quaternion defaultRotation;
	RenderTexture rTexture;
	int lastRTwidth, lastRTheight;

	FileCache imagecache;
	/// <summary>
	/// images maps file names to sprites, and imagesOrder keeps their insertion order so the oldest
	/// can be evicted first.
	/// </summary>
	Dictionary<string, Sprite> images;
	List<string> imagesOrder;

	public enum ItemType
	{
		MaleCostume = 0,
		FemaleCostume = 1,
		Vehicle = 2
	}


	public void Awake()
	{
		// GetPreviewObject may call Awake before Unity does, so this flag stops setup from running
		// twice.
		if (setup) return;

		imagecache = new FileCache("itemPreviews", Application.version);
		images = new Dictionary<string, Sprite>();
		imagesOrder = new List<string>();

		camera = GetComponentInChildren<Camera>(true);
		defaultRotation = camera.transform.rotation;
		spawnPoint = transform.Find("RenderPosition");

		Transform rootPool = transform.Find("Pool");
		itemPreviewPool = new Dictionary<ItemType, ItemPool>();

		// Pools match ItemType by position: the i-th ItemPreviewObject found under this object
		// becomes the prefab for type i, for as many types as Pool has children.
		ItemPreviewObject[] itemPrefabs = GetComponentsInChildren<ItemPreviewObject>(true);
		for (int i = 0; i < rootPool.childCount; i++) {
			itemPreviewPool[(ItemType)i] = new ItemPool(itemPrefabs[i]);
		}

		lightingRig = transform.Find("LightingRig").gameObject;
		lightingRigLights = lightingRig.GetChildren(true);

		Application.lowMemory += OnLowMemory;

		instance = this;
		setup = true;
	}


	void OnLowMemory()
	{
		// Both collections are cleared together, so the eviction order stays in step with the
		// dictionary.
		images.Clear();
		imagesOrder.Clear();
		Resources.UnloadUnusedAssets();
	}


	void OnDestroy()
	{
		Application.lowMemory -= OnLowMemory;
	}


	/* ====================================================			
	 * Internal Functions 
	 * ==================================================== */
	void GetTemporaryRenderTexture(int size)
	{
		// Only the default size is adjusted: with 512 MB of system memory or less it drops to 64
		// pixels, and any other requested size is used as given.
		if (size == ITEM_TEX_SIZE)
			size = SystemInfo.systemMemorySize > 512 ? ITEM_TEX_SIZE : ITEM_TEX_SIZE_LOW_MEM;

		GetTemporaryRenderTexture(size, size);
	}

	void GetTemporaryRenderTexture(int Width, int Height)
	{
		if (rTexture != null) {
			// The texture is reused while the size stays the same. It goes back to the pool only
			// when the size changes.
			if (lastRTheight == Height && lastRTwidth == Width)
				return;
			RenderTexture.ReleaseTemporary(rTexture);
		}

		lastRTheight = Height;
		lastRTwidth = Width;
		rTexture = RenderTexture.GetTemporary(Width, Height, 16, RenderTextureFormat.ARGB32);
	}


	//This method prepares the game object to render by setting position, camera frustum and light stuff
	void ConfigureCaptureRig(GameObject obj, float xOffset = 0, float yOffset = 0) {
		ConfigureCaptureRig(obj, null, xOffset, yOffset);
	}

	void ConfigureCaptureRig(GameObject obj, ItemCamera cam, float xOffset = 0, float yOffset = 0)
	{
		GameManager.instance.mainLight.gameObject.SetActive(false);

		obj.transform.SetParent(spawnPoint);
		obj.transform.localPosition = Vector3.zero;
		camera.transform.localPosition = Vector3.zero;

		if (cam != null) {
			camera.fieldOfView = cam.frustum;
			camera.transform.localPosition = Vector3.zero;

			camera.transform.position = camera.transform.position + cam.offset;
			camera.transform.LookAt(obj.transform.position + cam.targetOffset);
		}
		else {
			// Without an ItemCamera, the model is shifted so that its bounds center sits on the
			// spawn point in x and y. The field of view then fits the larger of width and height,
			// plus renderEdgeWidth on each side, as seen from cameraZ. For example, size 2 with
			// margin 0.2 at distance 8 gives 2·atan(1.2/8), about 17 degrees.
			Bounds modelBounds = obj.GetRendererBounds();
			obj.transform.localPosition = -(Vector2)modelBounds.center;

			float width = modelBounds.size.x > modelBounds.size.y ? modelBounds.size.x : modelBounds.size.y;
			camera.fieldOfView = 2 * Mathf.Atan((width / 2 + renderEdgeWidth) / cameraZ) * Mathf.Rad2Deg;
			camera.transform.localPosition = new Vector3(xOffset, yOffset, cameraZ);
			camera.transform.rotation = defaultRotation;
		}

		for (int i = 0; i < lightingRigLights.Length; i++)
		{
			// Lights are switched on from the end of the rig's child list: an ItemCamera enables
			// the last lightsNum of them, and otherwise only the last one is lit.
			if (cam != null) lightingRigLights[(lightingRigLights.Length - 1) - i].SetActive(i < cam.lightsNum);
			else lightingRigLights[(lightingRigLights.Length - 1) - i].SetActive(i == 0);
		}

		camera.enabled = true;
	}


	//This method will get a temp render texture, render and convert to a texture
	public Sprite CreateItemSprite(GameObject obj, float xOffset = 0, float yOffset = 0, int renderSize = ITEM_TEX_SIZE)
	{
		// Order matters: the rig is placed, the texture is ensured, and the render leaves that
		// texture active for the read below.
		ConfigureCaptureRig(obj, xOffset, yOffset);
		GetTemporaryRenderTexture(renderSize);
		RenderToRenderTexture(obj, rTexture, xOffset, yOffset);

		// read image pixels
		Texture2D render = new Texture2D(rTexture.width, rTexture.height, TextureFormat.RGBA32, false);
		Rect rect = new Rect(0, 0, rTexture.width, rTexture.height);

		// ReadPixels copies from RenderTexture.active, which RenderToRenderTexture left pointing
		// at rTexture; Apply uploads the copy.
		render.ReadPixels(rect, 0, 0);
		render.Apply();

		RenderTexture.active = camera.targetTexture = null;

		// create sprite
		return Sprite.Create(render, rect, new Vector2(0.5f, 0.5f));
	}


	//This method will take a pre made render texture and use the camera to render an object to it.
	void RenderToRenderTexture(GameObject obj, RenderTexture rt, float xOffset = 0, float yOffset = 0)
	{
		spritesBeingCreated++;

		RenderTexture.active = camera.targetTexture = rt;

		lightingRig.SetActive(true);
		camera.Render();

		camera.enabled = false;
		lightingRig.SetActive(false);

		//Kill the render object
		ItemPreviewObject itemPreview = null;
		// An object carrying an ItemPreviewObject is released to its pool right after the render,
		// which deactivates it.
		if (obj.TryGet<ItemPreviewObject>(out itemPreview))
			itemPreview.Release();

		spritesBeingCreated--;
		GameManager.instance.mainLight.gameObject.SetActive(true);
	}
	public void RenderToRenderTexture(GameObject obj, ItemCamera cam, RenderTexture rt, float xOffset = 0, float yOffset = 0)
	{
		ConfigureCaptureRig(obj, cam, xOffset, yOffset);
		RenderToRenderTexture(obj, rt, xOffset, yOffset);
	}


	string GenerateFilename(ItemType type, int index, int renderSize = ITEM_TEX_SIZE) {
		// For example, Vehicle, 3 and 128 give Vehicle_3_128.png; this name keys both the memory
		// and the disk caches.
		return type.ToString() + "_" + index.ToString() + "_" + renderSize.ToString() + ".png";
	}

	public Sprite TryGetSprite(ItemType type, int index, int renderSize = ITEM_TEX_SIZE) {
		string name = GenerateFilename(type, index, renderSize);

		Sprite sprite = null;
		if (images.TryGetValue(name, out sprite))
			return sprite;

		return null;
	}

	public Sprite CreateItemSprite(ItemType type, int index, int renderSize = ITEM_TEX_SIZE)
	{
		string name = GenerateFilename(type, index, renderSize);

		Sprite sprite = null;
		if (images.TryGetValue(name, out sprite))
			return sprite;


		// If the image isn't in the cache, load it from disk
		byte[] data = null;
		// The loader copies the whole stream into data in 16 KB chunks; a successful load skips
		// rendering.
		if (imagecache.Load(name, input => {
			byte[] buffer = new byte[16 * 1024];
			using (MemoryStream ms = new MemoryStream()) {
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
					ms.Write(buffer, 0, read);
				}
				data = ms.ToArray();
				return true;
			}
		})) {	
			Texture2D tex = new Texture2D(2, 2);
			tex.LoadImage(data);

			Rect rect = new Rect(0, 0, tex.width, tex.height);
			Vector2 anchor = new Vector2(0.5f, 0.5f);
			sprite = Sprite.Create(tex, rect, anchor);
		}
		//If no image is available, we must create one.
		else {
			// Make the dang thing
			ItemPreviewObject item = GetPreviewObject(type, index);

			sprite = CreateItemSprite(item.gameObject, item.offset.x, item.offset.y, renderSize);

			imagecache.Store(name, output => {
				data = sprite.texture.EncodeToPNG();
				if (data.Length > 0) {
					output.Write(data, 0, data.Length);
				}
			});
		}
		

		// Evicts the oldest entries until there is room; e.g. with a limit of 30 and 30 cached,
		// the first name added is dropped before this one goes in.
		while (images.Count >= MAX_CACHED_SPRITES) {
			images.Remove(imagesOrder[0]);
			imagesOrder.RemoveAt(0);
		}

		// name is absent here, because the lookup at the top would otherwise have returned early.
		images.Add(name, sprite);
		imagesOrder.Add(name);

		return sprite;
	}

	public static int MAX_CACHED_SPRITES {
		get {
			// Worked out once from system memory in MB, then reused; e.g. 1536 MB falls in the
			// 2048 band and allows 40 sprites.
			if (_MAX_CACHED_SPRITES < 0) {
				int mem = SystemInfo.systemMemorySize;

				if (mem <= 512) _MAX_CACHED_SPRITES = 20;
				else if (mem <= 1024) _MAX_CACHED_SPRITES = 30;
				else if (mem <= 2048) _MAX_CACHED_SPRITES = 40;
				else _MAX_CACHED_SPRITES = 80;
			}
			return _MAX_CACHED_SPRITES;
		}
	} static int _MAX_CACHED_SPRITES = -1;

	public Sprite CreateItemSprite(ItemPreviewObject item, int renderSize = ITEM_TEX_SIZE) {
		return CreateItemSprite(item.gameObject, item.offset.x, item.offset.y, renderSize);
	}


	public ItemPreviewObject GetPreviewObject(ItemType type, int skinIndex = -1, Material overrideMaterial = null)
	{
		if (!setup)
			this.Awake();

		ItemPreviewObject obj = itemPreviewPool[type].Get();
		obj.gameObject.SetActive(true);

		if (skinIndex > -1)
			obj.Skin(skinIndex);

		if (overrideMaterial != null) {
			MeshRenderer[] renderers  = obj.transform.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].sharedMaterial = overrideMaterial;
			}
		}

		return obj;
	}


	/* ================================================================================
	 * Internal Classes
	 * ================================================================================ */
	public class ItemCamera
	{
		public Vector3 offset;
		public Vector3 targetOffset;
		public int heightMod = 1;
		public int widthMod = 1;
		public float frustum = 45;
		public int lightsNum = 1;
	}

	public class ItemPool
	{
		List<ItemPreviewObject> pool;
		ItemPreviewObject prefab;

		static System.Predicate<ItemPreviewObject> isInactive = (ItemPreviewObject poolItem) => {
			return !poolItem.gameObject.activeSelf;
		} ;


		public ItemPool(ItemPreviewObject prefab)
		{
			pool = new List<ItemPreviewObject>();

			this.prefab = prefab;
			// The prefab stays inactive as a template and is never in the list, so Get only hands
			// out copies.
			prefab.gameObject.SetActive(false);
		}

		public ItemPreviewObject Get()
		{
			ItemPreviewObject obj = Array.Find(pool.ToArray(), ItemPool.isInactive);

			//If nothing available, make a new one
			if (obj == null) {
				obj = Instantiate(prefab, prefab.transform.parent);
				obj.pool = this;
				obj.Initialize();
				pool.Add(obj);
			}

			obj.gameObject.SetActive(true);
			return obj;
		}

		public void Release(ItemPreviewObject obj)
		{
			// Deactivating the object is what lets Get treat it as free again.
			obj.transform.parent = prefab.transform.parent;
			obj.gameObject.SetActive(false);
		}
	}
}
