/*
 * Holds inspector-assigned references to the widgets of one settings row: a name label, icons and
 * background, a toggle with on and off roots, and a button with its sprites and text.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    public UILabel name;
    public UISprite icon;
    public UISprite iconSnug;
    public UISprite mainBG;

    [Header("-Toggle-")]
    public UIButton toggle;
    public GameObject toggleRootOn;
    public GameObject toggleRootOff;

    [Header("-Button-")]
    public UIButton button;
    public UISprite buttonAlpha;
    public UISprite tick;
    public UISprite buttonBG;
    public UILabel buttonText;
}
