using UnityEngine;

// A wheel of items in a scroll view: the items sit itemSize apart along the scroll direction, the wheel springs
// to centre the chosen item and tells its listeners which item is centred, when it stops, and when it is dragged.
public class FFGridWrap : MonoBehaviour
{
	public float itemSize = 200f;

	private UIScrollView m_ScrollView;

	public UIScrollView ScrollView
	{
		get
		{
			if (m_ScrollView == null)
			{
				m_ScrollView = GetComponentInParent<UIScrollView>();
			}
			return m_ScrollView;
		}
	}

	public int ItemCount
	{
		get { return transform.childCount; }
	}

	private UICenterOnChild Center
	{
		get { return GetComponent<UICenterOnChild>() ?? gameObject.AddComponent<UICenterOnChild>(); }
	}

	public void Init()
	{
		bool vertical = ScrollView != null && ScrollView.movement == UIScrollView.Movement.Vertical;
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).localPosition = vertical ? new Vector3(0f, -i * itemSize, 0f) : new Vector3(i * itemSize, 0f, 0f);
		}
	}

	public void CenterOnChildCallback(SpringPanel.OnFinished lOnFinished, UICenterOnChild.OnCenterCallback lOnCenter)
	{
		Center.onFinished = lOnFinished;
		Center.onCenter = lOnCenter;
	}

	public void DragCallback(UIScrollView.OnDragNotification lOnStart, UIScrollView.OnDragNotification lOnFinish)
	{
		ScrollView.onDragStarted = lOnStart;
		ScrollView.onDragFinished = lOnFinish;
	}

	public void CenterOnChild(string lName)
	{
		Transform child = transform.Find(lName);
		if (child != null)
		{
			CenterOnChild(child);
		}
	}

	public void CenterOnChild(Transform lChild)
	{
		Center.CenterOn(lChild);
	}

	public void ResetPosition()
	{
		ScrollView.ResetPosition();
	}
}
