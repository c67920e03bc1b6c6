/*
 * Each enable gives the object a random uniform scale and spin, so reused instances look
 * different.
 */
using UnityEngine;

public class Crack : MonoBehaviour
{
    private Transform m_Transform;


    private void Awake()
    {
        m_Transform = transform;
    }


    private void OnEnable()
    {
        m_Transform.localScale = Vector3.one*Random.Range(1.5f, 3f);
        // Turned 180 degrees about Y, then rolled by a random angle about Z.
        m_Transform.localRotation = Quaternion.Euler(0, 180, Random.Range(0f, 360f));
    }
}
