using UnityEngine;

//! A layer of the UI (its root and camera) that sequencer events such as the NGUI fade name
public class UILayer : MonoBehaviour
{
}
