/*
 * An empty UIScreen subclass that adds no members of its own.
 */
using UnityEngine;

public class BoostStartOverlay : UIScreen
{
}
