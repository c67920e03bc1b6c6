/*
 * When a collider enters, cross-fades the target to triggerAnim unless it is already playing, then
 * queues defaultAnim.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{
	public Animation target;
    public string triggerAnim;
	public string defaultAnim;

    public float fadeLength = 1;

    void OnTriggerEnter(Collider other)
    {
        if(!target.IsPlaying(triggerAnim))
        {
            target.CrossFade(triggerAnim, fadeLength);
            // Starts after the trigger clip finishes.
            target.PlayQueued(defaultAnim);
        }
    }
}
