using UnityEngine;

public class RendererFixup : MonoBehaviour
{
	public CanvasRenderer canvas;

	public Material material;

	public Texture2D tex;

	private Material _copy;

	public void Fixup()
	{
		SetTexture(tex);
	}

	public void SetTexture(Texture2D animAtlas)
	{
		tex = animAtlas;
		// Copy keeps the shared material unchanged; the copy an earlier call made is destroyed.
		if (_copy != null) Destroy(_copy);
		Material copy = _copy = new Material(material);
		copy.mainTexture =tex;
		canvas.materialCount = 1;
		canvas.SetMaterial(copy, 0);
		canvas.SetTexture(tex);
	}

	private void Start()
	{
		Fixup();
	}

	public void Disable()
	{
		// Zero materials stops rendering; SetTexture restores it.
		canvas.materialCount = 0;
	}
}
