using UnityEngine;

/// <summary>
/// A small script that repositions the table every frame. Helps with scroll views where the table
/// is long and constantly changing (e.g. chat).
/// </summary>
[RequireComponent(typeof(UITable))]
public class TableRefresher : MonoBehaviour
{
	private UITable m_Table;

	void Update() {
		if (m_Table == null) {
			m_Table = GetComponent<UITable>();
		}

		// Every frame, refresh. This is bad, but needed so that when ever object is added to the scroll list
		// it's repositioned.
		m_Table.repositionNow = true;
	}
}
