using System;

//! The model and collision prefabs of one part of a track object
[Serializable]
public class ModelCollisionPaths
{
	public string model;
	public string collision;
}
