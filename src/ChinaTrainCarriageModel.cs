/*
 * Rocks a carriage's dragon transform on each view update. When a mouth transform is set, it also
 * opens and closes the mouth along a curve. OnPlacedInTrack has to run first: it stores the
 * carriage index, resets the accumulated time and picks the mouth speed.
 */
using System;
using UnityEngine;

/// <summary>
/// Rock the objects in the tunnel with a frequency nominated in the model
/// </summary>
public class ChinaTrainCarriageModel : TrainCarriageModel
{
    [SerializeField]
    Transform dragonRoot;

    [SerializeField]
    Vector3 rotation;

    [Header("Dragon Movement")]
    [SerializeField]
    float frequency = 1f;

    [Header("Dragon Mouth (Optional)")]
    [SerializeField]
    Transform dragonMouthRoot;
    [SerializeField]
    AnimationCurve mouthAnim;
    [SerializeField]
    float minMouthRot = -50f;
    [SerializeField]
    float maxMouthRot = 35f;
    float randMouthFrequency;

    float time;

    [Header("~ Debug ~")]
    [SerializeField]
    int carriageIndex;
    [NonSerialized]
    public static bool testMode;
    
    public override void OnPlacedInTrack(int pCarriageIndex)
    {
        base.OnPlacedInTrack(pCarriageIndex);

        carriageIndex = pCarriageIndex;
        time = 0;

        // Mouth speed is drawn between half and one and a half times frequency. With frequency 1
        // it lies in 0.5 to 1.5, so the mouths of different carriages drift out of step.
        randMouthFrequency = (frequency * 0.5f) + UnityEngine.Random.Range(0, frequency);
    }

    public override void OnViewUpdate()
    {
        base.OnViewUpdate();

        RockTheDragon();
    }

    void RockTheDragon()
    {
        float randomOffset = 0;
        // Odd carriage indices get a half-cycle phase shift, so neighbouring carriages swing in
        // opposite directions.
        if ((carriageIndex & 1) == 1)
        {
            randomOffset = (float)Math.PI;
        }

        time += Time.deltaTime;

        // The X and Z angles swing at twice the Y rate. With frequency 1, x completes two cycles
        // per second and y completes one. Each is scaled by the matching rotation component in
        // degrees.
        float xOffset = Mathf.Sin((frequency * time * 4 * (float)Math.PI) + randomOffset);
        float yOffset = Mathf.Sin((frequency * time * 2 * (float)Math.PI) + randomOffset);

        Quaternion rot = Quaternion.Euler(rotation.x * xOffset, rotation.y * yOffset, rotation.z * xOffset);

        dragonRoot.localRotation = rot;

        if (dragonMouthRoot)
        {
            float weight = mouthAnim.Evaluate((time * randMouthFrequency));
            float degrees = Mathf.Lerp(minMouthRot, maxMouthRot, weight);

            dragonMouthRoot.localRotation = Quaternion.Euler(degrees, 0, 0);
        }
    }
}
