/*
 * Turns the game's back button off while this object is enabled and turns it back on when
 * disabled.
 */
using UnityEngine;

public class PurchaseTutorialBackBlocker : MonoBehaviour {

    void OnEnable() {
        GameController.Instance.BackButtonEnabled = false;
    }

    void OnDisable() {
        GameController.Instance.BackButtonEnabled = true;
    }
}
