// Stand-in for NGUI's layout: UIGrid and UITable place their children in cells or rows, UIScrollView moves its panel,
// UICenterOnChild and SpringPanel spring the panel until a child is centred, SpringPosition springs a transform;
// NGUITools.AddChild and NGUIMath.OverlayPosition as NGUI has them.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive;
	public bool repositionNow;
	public OnReposition onReposition;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (!hideInactive || child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	private void Start() { Reposition(); }

	private void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}

	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
		{
			int line = maxPerLine > 0 ? i / maxPerLine : 0, cell = maxPerLine > 0 ? i % maxPerLine : i;
			Vector3 pos = list[i].localPosition;
			pos.x = arrangement == Arrangement.Horizontal ? cell * cellWidth : line * cellWidth;
			pos.y = -(arrangement == Arrangement.Horizontal ? line * cellHeight : cell * cellHeight);
			list[i].localPosition = pos;
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}

// Rows (or columns) of children, each as tall and wide as the widgets inside it.
public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow;
	public OnReposition onReposition;

	private void Start() { Reposition(); }

	private void LateUpdate()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}

	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (!hideInactive || child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		int cols = columns > 0 ? columns : 1;
		float y = 0f, rowHeight = 0f, x = 0f;
		for (int i = 0; i < list.Count; i++)
		{
			Bounds b = BoundsOf(list[i]);
			if (i % cols == 0 && i > 0)
			{
				y -= rowHeight + padding.y * 2f;
				rowHeight = 0f;
				x = 0f;
			}
			list[i].localPosition = new Vector3(x + padding.x - b.min.x, y - padding.y - b.max.y, list[i].localPosition.z);
			x += b.size.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, b.size.y);
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}

	// The widgets under a child, in the child's own space.
	private static Bounds BoundsOf(Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		Bounds b = widgets[0].CalculateBounds(child);
		for (int i = 1; i < widgets.Length; i++)
		{
			b.Encapsulate(widgets[i].CalculateBounds(child));
		}
		return b;
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	private UIPanel mPanel;
	private Vector3 mStartPosition;
	private Vector2 mStartOffset;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				Awake();
			}
			return mPanel;
		}
	}

	// Remembers where the content starts.
	private void Awake()
	{
		mPanel = GetComponent<UIPanel>() ?? gameObject.AddComponent<UIPanel>();
		mStartPosition = mPanel.cachedTransform.localPosition;
		mStartOffset = mPanel.clipOffset;
	}

	// Moves the content back to where it started.
	public void ResetPosition()
	{
		SpringPanel spring = GetComponent<SpringPanel>();
		if (spring != null)
		{
			spring.enabled = false;
		}
		panel.cachedTransform.localPosition = mStartPosition;
		panel.clipOffset = mStartOffset;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;
	private GameObject mCenteredObject;

	// Springs the scroll view's panel so that the target sits in the middle of its visible region.
	public void CenterOn(Transform target)
	{
		UIScrollView scrollView = GetComponentInParent<UIScrollView>();
		if (scrollView == null || target == null)
		{
			return;
		}
		UIPanel panel = scrollView.panel;
		Transform pt = panel.cachedTransform;
		Vector3[] corners = panel.worldCorners;
		Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint((corners[0] + corners[2]) * 0.5f);
		if (scrollView.movement == UIScrollView.Movement.Horizontal)
		{
			offset.y = 0f;
		}
		else if (scrollView.movement == UIScrollView.Movement.Vertical)
		{
			offset.x = 0f;
		}
		offset.z = 0f;
		mCenteredObject = target.gameObject;
		SpringPanel.Begin(panel.cachedGameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
		if (onCenter != null)
		{
			onCenter(mCenteredObject);
		}
	}
}

// Moves a panel towards a target position frame by frame, keeping its clip region where it is on the screen.
// Centres its scroll view on this item when it is clicked.
public class UICenterOnClick : MonoBehaviour
{
	private void OnClick()
	{
		UICenterOnChild center = GetComponentInParent<UICenterOnChild>();
		if (center != null)
		{
			center.CenterOn(transform);
		}
	}
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	private void Update()
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.unscaledDeltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
		{
			after = target;
		}
		transform.localPosition = after;
		if (panel != null)
		{
			Vector3 moved = after - before;
			panel.clipOffset = new Vector2(panel.clipOffset.x - moved.x, panel.clipOffset.y - moved.y);
		}
		if (done)
		{
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}

// Moves a transform towards a target position frame by frame.
public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	private void Update()
	{
		transform.localPosition = Vector3.Lerp(transform.localPosition, target, Mathf.Clamp01(strength * Time.unscaledDeltaTime));
		if ((transform.localPosition - target).sqrMagnitude < 0.01f)
		{
			transform.localPosition = target;
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}

public static class NGUITools
{
	// A copy of the prefab under the parent, placed at the parent's origin on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}
}

public static class NGUIMath
{
	// Places the transform over the target on the screen (one UI camera, so at the same world position).
	public static void OverlayPosition(this Transform trans, Transform target) { trans.position = target.position; }
}
