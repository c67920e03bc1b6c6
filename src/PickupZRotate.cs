using UnityEngine;

//Animates an objects Z-Rotation (useful for spinning billboard objects)

public class PickupZRotate : MonoBehaviour
{
	public AnimationCurve m_ZRotate;		//Animation curve mapping z-angle to time
	public float m_ZRotateScale = 5.0f;		//Scale factor for curve

	private float _animTime = 0.0f;

	void Start() {
		
	}

	/// <summary>
	/// Time is never reset, so rotation after the curve's last key depends on the curve's wrap
	/// mode.
	/// </summary>
	void Update() {
		//Step forward the animating time
		_animTime += Time.deltaTime;
		
		//Evaluate the curve result
		float z_result = m_ZRotate.Evaluate(_animTime) * m_ZRotateScale;
		
		//Apply the rotation
		transform.localRotation = Quaternion.Euler(0.0f, 0.0f, z_result);
	}
}
