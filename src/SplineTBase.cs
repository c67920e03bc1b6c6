using UnityEngine;

//! A Curvy spline that belongs to an owner
public class SplineTBase<T> : CurvySpline where T : Object
{
	public T owner;

	//! Keeps the baked spline while disabled (pooled tracks are disabled and enabled again unchanged)
	public bool skipDeinitialiseOnDisable { get; set; }

	public SplineTBase()
	{
	}

	protected override void OnDisable()
	{
		if (!skipDeinitialiseOnDisable)
		{
			base.OnDisable();
		}
	}
}
