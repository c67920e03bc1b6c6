/*
 * Places a count badge on one corner of a parent UI widget and keeps it in sync. AttachBadge
 * creates the manager's badge prefab under the parent, binds its first PropertyBinding to
 * BadgeCount and anchors it. Update re-anchors the badge every frame and destroys it once the
 * reference count reaches zero. OnClick runs the clear callback while active, and the scale tween
 * stays enabled only while a badge instance exists.
 */
using UnityEngine;
using System;

public class BadgeComponent : MonoBehaviour
{
	public enum EBadgeLocation
	{
		None = -1,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	}

	public EBadgeLocation m_badgeLocation = EBadgeLocation.TopRight;
	public string BadgeIdentifier;
	public int xOffset, yOffset;
	public TweenScale m_scaleComponent;

	public Action<BadgeComponent> OnClear; // Action to perform when the badge gets cleared by the player

	private BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference _badgeRef;
	private GameObject m_badgeInstance;
	private bool _isActive;

	public bool IsActive {
		// The local flag must be set, and a reference, if present, must also be active; with no
		// reference and _isActive true, the result is true.
		get { return (_badgeRef != null && _badgeRef.IsActive || _badgeRef == null) && _isActive; }
	}

	public int BadgeCount {
		// Reports zero when there is no reference, so Update removes a badge that was attached
		// without one.
		get { return _badgeRef == null ? 0 : _badgeRef.RefCount; }
	}

	public void Awake() {
		if (string.IsNullOrEmpty(BadgeIdentifier))
			BadgeIdentifier = gameObject.name;
	}

	public void OnEnable() {
		UpdateBadgeAttachmentPosition();
		UpdateTweenState();
	}

	public bool HasBadge() {
		return m_badgeInstance != null;
	}

	private void UpdateTweenState() {
		if (m_scaleComponent != null) {
			// While the object is active in the hierarchy, the tween toggle waits one frame; when
			// it is inactive, the toggle is applied immediately.
			if (gameObject.activeInHierarchy)
				this.InvokeFrameFF("UpdateTweenState_NextFrame", 1); // Normally the object is disable immediately, which causes NGUI to complain :(
			else
				UpdateTweenState_NextFrame();
		}
	}
	private void UpdateTweenState_NextFrame() {
		m_scaleComponent.enabled = HasBadge();
	}

	public void AttachBadge(UIWidget parent, BadgeManager.EBadgeType type, BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference badgeRef, bool isActive) {
		// Only one badge is allowed at a time, and the None location prevents attaching entirely.
		if (m_badgeInstance != null || m_badgeLocation == EBadgeLocation.None) return;

		this._badgeRef = badgeRef;
		this._isActive = isActive;
		m_badgeInstance = GameObject.Instantiate(SingletonMonoBehaviour<BadgeManager>.Instance.basicBadge) as GameObject;

		UIUtil.SetLayerRecursive(m_badgeInstance, parent.gameObject.layer);
		m_badgeInstance.transform.ObjectAttach(parent.transform);
		UpdateBadgeAttachmentPosition();

		var reference = new PropertyReference(this, "BadgeCount");
		// The prefab needs at least one PropertyBinding, searched including inactive children, or
		// this indexing throws.
		m_badgeInstance.GetComponentsInChildren<PropertyBinding>(true)[0].source = reference;
		m_badgeInstance.SetActive(isActive);
		UpdateTweenState();
	}

	public void RemoveBadge() {
		if (m_badgeInstance != null) {
			SingletonMonoBehaviour<UI>.Instance.DestroyItemNGUI(m_badgeInstance);
			UpdateTweenState();
		}
	}

	public void OnClick() {
		if (OnClear != null && IsActive) {
			OnClear(this);
			// The callback fires at most once per assignment.
			OnClear = null; // clear the action so it doesn't cause memory leaks
		}
	}

	public void MakeActive(bool isActive) {
		if (m_badgeInstance != null) m_badgeInstance.SetActive(isActive);
		_isActive = isActive;
		UpdateTweenState();
	}

	public void Update() {
		UpdateBadgeAttachmentPosition();
		// The badge is removed automatically once the count drops to zero.
		if (this.BadgeCount == 0 && m_badgeInstance != null) {
			GameObject.Destroy(m_badgeInstance);
			m_badgeInstance = null;
			UpdateTweenState();
		}
	}

	private void UpdateBadgeAttachmentPosition() {
		if (m_badgeInstance == null) return;
		var widget = m_badgeInstance.GetComponent<UIWidget>();
		// Move to the chosen corner of the parent
		int pixelSize = widget.width;
		UIUtil.SetDepthFromParent(widget, 20); // Badges should always be in front

		var parent = widget.transform.parent;
		widget.leftAnchor.target = parent;
		widget.rightAnchor.target = parent;
		widget.topAnchor.target = parent;
		widget.bottomAnchor.target = parent;
		// With a width of 40 the half-size is 20; with xOffset 5, left becomes -15 and right
		// becomes 25, centring the badge on the corner shifted 5 right, while yOffset shifts it
		// down.
		widget.leftAnchor.absolute = -(pixelSize >> 1) + xOffset;
		widget.rightAnchor.absolute = (pixelSize >> 1) + xOffset;
		widget.topAnchor.absolute = (pixelSize >> 1) - yOffset;
		widget.bottomAnchor.absolute = -(pixelSize >> 1) - yOffset;
		// A relative value of 1 anchors to the parent's right or top edge, and 0 to its left or
		// bottom edge.
		widget.leftAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.BottomRight) ? 1 : 0;
		widget.rightAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.BottomRight) ? 1 : 0;
		widget.topAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.TopLeft) ? 1 : 0;
		widget.bottomAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.TopLeft) ? 1 : 0;

		// Applies the new anchor settings right away.
		widget.UpdateAnchors();
	}
}
