using UnityEngine;

//! Stands in a prefab for the prefab it names (previews draw that one)
public class ProxyPrefab : MonoBehaviour
{
	public GameObject prefab;
}
