/*
 * Hides this object, or the chosen parent, after the particle effect ends; while enabled it checks
 * every half second.
 */
using UnityEngine;
using System.Collections;

[RequireComponent( typeof( ParticleSystem ) )]
public class ParticleAutoDestruct : MonoBehaviour
{
    public GameObject m_Parent;

    private void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
        if (m_Parent == null)
        {
            m_Parent = gameObject;
        }
    }

    IEnumerator CheckIfAlive()
    {
        ParticleSystem ps = this.GetComponent<ParticleSystem>();

        while (ps != null)
        {
            yield return new WaitForSeconds(0.5f);
            // IsAlive(true) also counts child particle systems, so the hide waits until every
            // child has finished too.
            if (!ps.IsAlive(true))
            {
                m_Parent.SetActive(false);
                break;
            }
        }
    }
}
