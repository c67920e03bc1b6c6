using UnityEngine;

// A layer of the UI that a sequencer event may name (USNGUIFadeScreenEvent.uiLayer); the event shows its panel through UI.
public class UILayer : MonoBehaviour
{
}
