/*
 * Scrolls the renderer's main texture, and the bump map when enabled, by a per-second speed each
 * frame.
 */
using UnityEngine;

public class AnimateUVs : MonoBehaviour
{
	Material targetMaterial;
	public Vector2 speed = new Vector2(0, 0);
	private Vector2 _offset = new Vector2(0, 0);
	public bool hasBumpMap = true;
	
	void Awake()
	{
		targetMaterial = GetComponent<Renderer>().material;
	}
	
	void Update() 
	{
		_offset += Time.deltaTime * speed;
		
		// Wrap each axis by one once it passes ±1, e.g. 1.2 becomes 0.2, keeping the offset small.
		if (_offset.x > 1f)
			_offset.x--;
		if (_offset.x < -1f)
			_offset.x++;
		if (_offset.y > 1f)
			_offset.y--;
		if (_offset.y < -1f)
			_offset.y++;
		
		targetMaterial.SetTextureOffset("_MainTex", _offset);
		if(hasBumpMap) targetMaterial.SetTextureOffset("_BumpMap", _offset);
	}
}
