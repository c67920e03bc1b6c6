using System;
using UnityEngine;

/// <summary>
/// Enables the object to be grindable by miderel
/// </summary>
[Obsolete]
public class GrindObjectCollision : TrackObjectCollision
{
}
