/*
 * Holds the settings for a track object that slides along a set direction as the Miderel
 * approaches, stops at its base spline position and then runs on past it. The float overload of
 * GetSidePopperSplineOffset turns the signed distance to the Miderel into a travel ratio, using
 * the easing curves or else the linear GetAnimParam. It builds a Vector3 offset along direction
 * from that ratio and passes it to the Vector3 overload, which places it on a flat or pipe-bent
 * spline layout. Shake curves then add random jitter to the result.
 */
using UnityEngine;

public class SidePopperData : TrackObjectData
{
    [ModelCollisionPathsAttrib(true, "Prefabs/Obstacles/SidePoppers/", ".model.prefab", ".collision.prefab", null, null)]
    public ModelCollisionPaths[] carriages;
    /// <summary>
    /// Used as the travel axis and, through LookRotation, as the facing. A vector shorter than 0.01
    /// fails RunValidation.
    /// </summary>
    public Vector3 direction = new Vector3(-1, 0, 0);

    public float startDistance = 20;

    public float overrunDistance = 10;

    [Range(0f,2f)]
    public float speedFactor = 1;

    public AnimationCurve animEasingIn;
    public AnimationCurve animEasingOut;
    public AnimationCurve shakeIn;
    public AnimationCurve shakeOut;
    public float shakePositionAmplituteMax = 0.2f;
    public Vector3 shakeRotationAmplituteMax = new Vector3(5,0,5);

    public float speedDirection { get { return speedFactor > 0 ? 1 : -1; } }
	public Vector3 startOffset{get{return startDistance*-direction;}}
	public Vector3 endOffset{get{return direction*overrunDistance;}}
	
	public override bool visibleDuringBoost {get{return false;}}
	public override bool destroyOnBoostEnd {get{return true;}}

    /// <summary>
    /// A negative distance is the approach phase and zero or more is the overrun phase. Each phase
    /// evaluates its own easing and shake curves on a 0..1 parameter over that phase's length.
    /// </summary>
    public virtual void GetSidePopperSplineOffset(float distanceFromMiderel, out Vector3 posOffset, out Quaternion rotOffset)
    {
        float progress = this.GetAnimParam(distanceFromMiderel);
        
        float ratio;
        float ratioDelta;
        if (distanceFromMiderel < 0)
        {
            // With startDistance 20, a distance of -20 gives 0, -10 gives 0.5 and 0 gives 1.
            // Unlike GetAnimParam, this parameter ignores speedFactor.
            float param = 1f - -distanceFromMiderel / this.startDistance;

            if (this.animEasingIn != null && this.animEasingIn.length > 0)
            {
                // The in-curve covers only the GetAnimInRatio share of the travel. With the
                // defaults, a curve ending at 1 reaches ratio 2/3, which is the base spline
                // position.
                ratio = this.GetAnimInRatio() * this.animEasingIn.Evaluate(param);
            }
            else
                ratio = progress;

            if (this.shakeIn != null && this.shakeIn.length > 0)
                ratioDelta = shakeIn.Evaluate(param);
            else
                ratioDelta = 0;
        }
        else
        {
            float param = distanceFromMiderel / this.overrunDistance;
            if (this.animEasingOut != null && this.animEasingOut.length > 0)
            {
                // The overrun continues from the in-share and reaches ratio 1 when the out-curve
                // reaches 1.
                ratio = this.GetAnimInRatio() + this.GetAnimOutRatio() * this.animEasingOut.Evaluate(param);
            }
            else
                ratio = progress;

            if (this.shakeOut != null && this.shakeOut.length > 0)
                ratioDelta = shakeOut.Evaluate(param);
            else
                ratioDelta = 0;
        }

        Vector3 offset = this.direction * -this.startDistance;
        // Ratio 0 gives -startDistance*direction and ratio 1 gives overrunDistance*direction. With
        // the defaults that is (20,0,0), then (0,0,0) at 2/3, then (-10,0,0). Passing a Vector3
        // selects the other overload.
        GetSidePopperSplineOffset(offset + ratio * this.direction * (this.startDistance + this.overrunDistance), out posOffset, out rotOffset);

        if(ratioDelta > 0)
        {
            // insideUnitSphere gives a new random value on each call, scaled by ratioDelta and the
            // maxima. The shake rotation is applied in front of the placement rotation.
            posOffset += UnityEngine.Random.insideUnitSphere * ratioDelta * shakePositionAmplituteMax;
            rotOffset  = Quaternion.Euler(Vector3.Scale(UnityEngine.Random.insideUnitSphere, shakeRotationAmplituteMax * ratioDelta)) * rotOffset;
        }            
    }

    public virtual void GetSidePopperSplineOffset(Vector3 offset, out Vector3 posOffset, out Quaternion rotOffset)
    {
        Quaternion rot = (this.direction.sqrMagnitude == 0) ? Quaternion.identity : Quaternion.LookRotation(this.direction);
        if (this.usePipeBend)
        {
            // Only the x part of the offset is bent around the pipe and only y lifts it; the z
            // part has no effect in this branch.
            SidePopperData.GetPipeOffset(this.splineOffsetPos.x + offset.x, out posOffset, out rotOffset);
            rotOffset = rotOffset * rot;
            posOffset += rotOffset * new Vector3(0, this.splineOffsetPos.y + offset.y, 0);
            rotOffset = rotOffset * Quaternion.Euler(this.splineOffsetRot);
        }
        else
        {
            posOffset = (Vector3)this.splineOffsetPos + offset;
            rotOffset = rot * Quaternion.Euler(this.splineOffsetRot);
        }
    }

    /// <summary>
    /// With the defaults and speedFactor 1, a distance of -20 gives 0, 0 gives 2/3 and 10 gives 1.
    /// A zero total length returns 0 rather than dividing by zero.
    /// </summary>
    public float GetAnimParam(float pDistViewToMiderel)
    {
        if (this.startDistance + this.overrunDistance == 0)
            return 0;

        return 1f - (-pDistViewToMiderel * this.speedFactor + this.overrunDistance) / (this.startDistance + this.overrunDistance);
    }

    public float GetAnimInRatio()
    {
        return this.startDistance / (this.startDistance + this.overrunDistance);
    }

    public float GetAnimOutRatio()
    {
        return this.overrunDistance / (this.startDistance + this.overrunDistance);
    }

    public float GetActivatorDistance()
    {
        // For example, 20 / 2 = 10. A speedFactor of 0 gives infinity by float division.
        return this.startDistance / speedFactor;
    }

    public float GetOverrunMiderelDistance()
    {
        return this.overrunDistance / speedFactor;
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();

        // Only the x of direction flips, so (-1,0,0) becomes (1,0,0).
        direction.x *= -1;
    }

    public override void AddAssetPoolRequirements(ref System.Collections.Generic.Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        // Counts each carriage's non-empty paths once. It does not call the base, so the inherited
        // modelPrefabPath and collisionPrefabPath are not counted here.
        for (int ii = 0; ii < this.carriages.Length; ii++)
        {
            if (!string.IsNullOrEmpty(this.carriages[ii].model))
                TrackObjectData.AddAssetRequirement(ref pAssetCounts, this.carriages[ii].model);
            if (!string.IsNullOrEmpty(this.carriages[ii].collision))
                TrackObjectData.AddAssetRequirement(ref pAssetCounts, this.carriages[ii].collision);
        }
    }

    public override void RunValidation()
    {
        base.RunValidation();

        if(direction.magnitude < 0.01f)
        {
            throw new ValidationException("SidePopperData.Direction is not set! It must be non zero", this.gameObject, null);
        }
    }
}
