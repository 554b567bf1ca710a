/// <summary>
/// Base for pooled preview models skinned by index; Release returns the object to its pool, then
/// runs subclass cleanup.
/// </summary>
public abstract class ItemPreviewObject : UnityEngine.MonoBehaviour
{
	public UnityEngine.Vector2 offset;
	public ItemPreviewSystem.ItemPool pool;


	public virtual void Initialize() { }

	public void Release()
	{
		pool.Release(this);
		this.OnReleased();
	}

	public abstract void Skin(int index);

	protected virtual void OnReleased() { }
}
