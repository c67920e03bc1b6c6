/*
 * Attaches one public string, editable in the Inspector, to an object.
 */
using UnityEngine;

public class PurchaseTutorialIdentifier : MonoBehaviour {
    public string IdentifierName;
}
