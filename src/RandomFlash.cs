/*
 * Shows the target for duration seconds after a random wait between minTime and maxTime. This
 * repeats while the component is enabled.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class RandomFlash : MonoBehaviour 
{
    public GameObject target;
    public float minTime = 1.0f;
    public float maxTime = 3.0f;
    public float duration = 0.1f;
	
    private float countdown;

    public void OnEnable()
    {
        countdown = Random.Range(minTime, maxTime);
    }

    public void Update()
    {
        countdown -= Time.deltaTime;

       	// The target is active while the countdown runs from zero down to minus duration.
       	target.SetActive(countdown < 0);

        if (countdown < -duration)
        {
            countdown = Random.Range(minTime, maxTime);
        }
    }
}
