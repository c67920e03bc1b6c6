/*
 * Snaps every child Animation to its first frame and leaves it stopped, both on enable and
 * whenever DoReset is called.
 */
using UnityEngine;

public class ResetAnimations : MonoBehaviour {
    private void OnEnable() {
        DoReset();
    }

    public void DoReset() {
        Animation[] arrAnims = GetComponentsInChildren<Animation>();
        for(int i = 0; i < arrAnims.Length; ++i) {
            arrAnims[i].Rewind();
            arrAnims[i].Play();
            arrAnims[i].Sample();
            arrAnims[i].Stop();
        }
    }
}
