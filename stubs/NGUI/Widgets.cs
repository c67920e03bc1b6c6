// Stand-in for NGUI's rectangles and widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIProgressBar,
// atlases and fonts): they keep their text, sprite, colour, alpha, depth, size and anchors; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
	public abstract float alpha { get; set; }

	// The four corners (bottom-left, top-left, top-right, bottom-right) in this rectangle's own space.
	public abstract Vector3[] localCorners { get; }

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; i++)
			{
				corners[i] = transform.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	public virtual void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Pivot mPivot = Pivot.Center;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	// The pivot as a fraction of the size: (0,0) is the bottom-left corner.
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public Bounds CalculateBounds(Transform relativeParent)
	{
		Vector3[] corners = worldCorners;
		Bounds b = new Bounds(Point(relativeParent, corners[0]), Vector3.zero);
		for (int i = 1; i < 4; i++)
		{
			b.Encapsulate(Point(relativeParent, corners[i]));
		}
		return b;
	}

	private static Vector3 Point(Transform space, Vector3 world) { return space == null ? world : space.InverseTransformPoint(world); }

	// Places and sizes the widget from its anchors: each side sits at a fraction of its target's rectangle plus pixels.
	public override void UpdateAnchors()
	{
		Transform parent = transform.parent;
		float[] sides = new float[4];
		bool[] set = new bool[4];
		AnchorPoint[] anchors = { leftAnchor, rightAnchor, bottomAnchor, topAnchor };
		for (int i = 0; i < 4; i++)
		{
			AnchorPoint a = anchors[i];
			if (a == null || a.target == null)
			{
				continue;
			}
			UIRect rect = a.target.GetComponent<UIRect>();
			Vector3[] c = rect != null ? rect.worldCorners : new[] { a.target.position, a.target.position, a.target.position, a.target.position };
			Vector3 lo = Point(parent, c[0]), hi = Point(parent, c[2]);
			sides[i] = (i < 2 ? Mathf.Lerp(lo.x, hi.x, a.relative) : Mathf.Lerp(lo.y, hi.y, a.relative)) + a.absolute;
			set[i] = true;
		}
		Vector3 pos = transform.localPosition;
		Vector2 po = pivotOffset;
		if (set[0] && set[1])
		{
			width = Mathf.RoundToInt(sides[1] - sides[0]);
			pos.x = sides[0] + po.x * mWidth;
		}
		if (set[2] && set[3])
		{
			height = Mathf.RoundToInt(sides[3] - sides[2]);
			pos.y = sides[2] + po.y * mHeight;
		}
		transform.localPosition = pos;
	}
}

public class UILabel : UIWidget
{
	[SerializeField] private string mText = "";
	[SerializeField] private Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f, 1f);

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Flip mFlip = Flip.Nothing;
	[SerializeField] protected float mFillAmount = 1f;

	public Flip flip { get { return mFlip; } set { mFlip = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] private UIAtlas mAtlas;
	[SerializeField] private string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] private Texture mTexture;
	[SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Rect uvRect { get { return mRect; } set { mRect = value; } }
}

public class UIPanel : UIRect
{
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

	[SerializeField] private float mAlpha = 1f;
	[SerializeField] private int mDepth;
	[SerializeField] private Vector2 mClipOffset;
	[SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	public Clipping clipping = Clipping.None;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	// The visible region: the clip region moved by the clip offset, or the whole screen when the panel does not clip.
	public override Vector3[] localCorners
	{
		get
		{
			Vector4 r = clipping == Clipping.None ? new Vector4(0f, 0f, Screen.width, Screen.height) : mClipRange;
			float cx = r.x + (clipping == Clipping.None ? 0f : mClipOffset.x), cy = r.y + (clipping == Clipping.None ? 0f : mClipOffset.y);
			float x0 = cx - r.z * 0.5f, y0 = cy - r.w * 0.5f, x1 = cx + r.z * 0.5f, y1 = cy + r.w * 0.5f;
			return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}
}

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();

	public UISpriteData GetSprite(string name) { return mSprites.Find(s => s.name == name); }
}

public class UIFont : MonoBehaviour
{
	[SerializeField] private Font mDynamicFont;

	public Font dynamicFont { get { return mDynamicFont; } set { mDynamicFont = value; } }
}

public class UIWidgetContainer : MonoBehaviour { }

// A bar filled from 0 to 1: the value fills its foreground sprite and runs onChange.
public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	[SerializeField] protected float mValue = 1f;
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue)
			{
				return;
			}
			mValue = v;
			if (foregroundWidget is UIBasicSprite sprite)
			{
				sprite.fillAmount = v;
			}
			UIProgressBar before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
}
