/*
 * Destroys or deactivates its GameObject when the detector's current performance level ranks below
 * the configured minimum, during Awake or Start depending on the mode.
 */
using UnityEngine;

public class PerformanceThreshold : MonoBehaviour 
{
	public enum Mode
	{
		DestroyOnAwake,
		DestroyOnStart,
		DisableOnStart
	}
	
	public PerformanceDetector.PerformanceLevel _minimumLevel;
	public Mode _mode;
	
	void Awake()
	{
		if(_mode == Mode.DestroyOnAwake)
		{
			// Enum values compare by their underlying order, so an equal level keeps the object.
			if(_minimumLevel > PerformanceDetector.Instance.performanceLevel)
			{
				Destroy(gameObject);
			}
		}
	}
	
	void Start()
	{
		if(_minimumLevel > PerformanceDetector.Instance.performanceLevel)
		{
			if(_mode == Mode.DestroyOnStart)
			{
				Destroy(gameObject);
			}
			else if(_mode == Mode.DisableOnStart)
			{
				// Deactivating leaves the object in the scene, so other code can re-enable it.
				gameObject.SetActive(false);
			}
		}
	}
}
