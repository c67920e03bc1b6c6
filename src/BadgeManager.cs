/*
 * Tracks notification badges on UI panels as chains of screen/button steps. A caller builds a
 * BadgePath with AddPath calls, then FinalizePath merges each step into a static pool of
 * ScreenButtonReference objects shared between paths and stores the path in the singleton manager
 * unless an equal path is already stored. When the UI raises OnPanelEnabled, each stored path
 * attaches badges to matching BadgeComponents on that panel. A step is visible only if its own
 * callback and those of every earlier step allow it. Clearing a badge at a path's last step
 * removes the path and releases its references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//handle badges in the UI, defined on the prefab
//attaches them to the GO with that name on the specified path/screen
public class BadgeManager : SingletonMonoBehaviour<BadgeManager>
{
    /// <summary>
    /// Pairs a pooled screen/button reference with an optional visibility callback owned by one
    /// path.
    /// </summary>
    public class ScreenButtonReferenceWithCallback
    {
        public ScreenButtonReference ScreenRef;
        public delegate bool IsBadgeVisible(ScreenButtonReference screenRef);
        public IsBadgeVisible IsActiveCallback;

        private ScreenButtonReferenceWithCallback(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
        {
            ScreenRef = new ScreenButtonReference(pScreenName, pButtonName);
            IsActiveCallback = pIsActive;
        }

        public bool IsActiveSelf
        {
            get
            {
                // A missing callback counts as visible; otherwise the callback's result decides.
                return IsActiveCallback == null || IsActiveCallback.Invoke(ScreenRef) == true;
            }
        }

        public static ScreenButtonReferenceWithCallback CreateScreenReference(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
        {
            ScreenButtonReferenceWithCallback reference = new ScreenButtonReferenceWithCallback(pScreenName, pButtonName, pIsActive);
            return reference;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ScreenButtonReferenceWithCallback referenceToCheck = obj as ScreenButtonReferenceWithCallback;

            if (referenceToCheck == null)
            {
                return false;
            }
            // Only the names are compared, so two steps with different callbacks are still equal,
            // and paths built from them match in HasMatchingPath.
            return referenceToCheck.ScreenRef.ButtonName == ScreenRef.ButtonName && referenceToCheck.ScreenRef.ScreenName == ScreenRef.ScreenName;
        }

        public void MergeScreenReference(BadgePath pPath)
        {
            // After merging, ScreenRef may be an older pooled instance with the same names rather
            // than the one made in the constructor, which is why BadgePath.IsActive compares
            // references by identity.
            ScreenRef = ScreenButtonReference.MergeScreenReference(ScreenRef, pPath);
        }

        /// <summary>
        /// One instance per screen/button pair stays in m_activeReferences while any merged path
        /// refers to it; _refCountList records those paths.
        /// </summary>
        public class ScreenButtonReference
        {
            public ScreenButtonReference(string pScreenName, string pButtonName)
            {
                ScreenName = pScreenName;
                ButtonName = pButtonName;
            }

            public string ScreenName;
            public string ButtonName;
            private static List<ScreenButtonReference> m_activeReferences = new List<ScreenButtonReference>();
            private BadgeComponent[] _badgeComponent;
            private List<BadgePath> _refCountList = new List<BadgePath>();

            /// <summary>
            /// True when at least one recorded path reports this reference visible; with no
            /// recorded paths it is false.
            /// </summary>
            public bool IsActive
            {
                get
                {
                    for (int i = 0; i < _refCountList.Count; i++)
                    {
                        BadgePath path = _refCountList[i];
                        if (path.IsActive(this))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }


            /// <summary>
            /// Each read looks up the panel by ScreenName, searches all BadgeComponents including
            /// inactive ones for a BadgeIdentifier equal to ButtonName, and sets their active state
            /// from IsActive as a side effect. The result is an array, possibly empty, and every
            /// read repeats the search.
            /// </summary>
            public BadgeComponent[] m_BadgeComponent
            {
                get
                {
                    UIPanel panel = UI.Instance.GetPanel(ScreenName);
                    _badgeComponent = panel.GetComponentsInChildren<BadgeComponent>(true).Where(c => c.BadgeIdentifier == ButtonName).ToArray();
                    for (int i = 0; i < _badgeComponent.Length; i++)
                    {
                        if (_badgeComponent[i] != null)
                        {
                            _badgeComponent[i].MakeActive(IsActive);
                        }
                    }
                    return _badgeComponent;
                }
            }

            /// <summary>
            /// Counts recorded paths that report this reference visible, e.g. three paths with one
            /// hidden gives 2.
            /// </summary>
            public int RefCount
            {
                get
                {
                    int returnRefCount = _refCountList.Count;
                    for (int i = 0; i < _refCountList.Count; i++)
                    {
                        BadgePath path = _refCountList[i];
                        if (!path.IsActive(this))
                        {
                            returnRefCount -= 1;
                        }
                    }
                    return returnRefCount;
                }
            }

            private void AddRef(BadgePath pPath)
            {
                _refCountList.Add(pPath);
            }

            /// <summary>
            /// Dropping the last path takes this instance out of the pool, so a later merge with
            /// the same names pools the incoming reference instead.
            /// </summary>
            public void RemoveRef(BadgePath pPath)
            {
                _refCountList.Remove(pPath);
                if (_refCountList.Count == 0)
                {
                    m_activeReferences.Remove(this);
                }
            }

            /// <summary>
            /// If a pooled reference has the same screen and button names, the path is recorded on
            /// it, its components are refreshed and it is returned; otherwise the incoming
            /// reference is pooled with this path as its first entry.
            /// </summary>
            public static ScreenButtonReference MergeScreenReference(ScreenButtonReference pInRef, BadgePath pPath)
            {
                for (int i = 0; i < m_activeReferences.Count; i++)
                {
                    if (pInRef.ScreenName == m_activeReferences[i].ScreenName && pInRef.ButtonName == m_activeReferences[i].ButtonName)
                    {
                        m_activeReferences[i].AddRef(pPath);
                        if (m_activeReferences[i].m_BadgeComponent != null)
                        {
                            for (int j = 0; j < m_activeReferences[i].m_BadgeComponent.Length; j++)
                            {
                                m_activeReferences[i].m_BadgeComponent[j].MakeActive(m_activeReferences[i].IsActive);
                            }
                        }
                        return m_activeReferences[i];
                    }
                }
                m_activeReferences.Add(pInRef);
                pInRef.AddRef(pPath);
                return pInRef;
            }
        }
    }

    public GameObject basicBadge;

    /// <summary>
    /// Finalized paths, kept free of duplicates by StorePath.
    /// </summary>
    private List<BadgePath> _paths = new List<BadgePath>();

    public void Start()
    {
        // Only panels enabled after this subscription trigger badge attachment.
        UI.Instance.OnPanelEnabled += PanelEnabledCallback;
    }

    /// <summary>
    /// Returns a path holding one step; it is not stored or pooled until FinalizePath is called on
    /// it.
    /// </summary>
    public BadgePath AddPath(string pScreenName, string pButtonName, EBadgeType pType, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
    {
        BadgePath newBadgePath = new BadgePath()
        {
            BadgeType = pType
        };
        return newBadgePath.AddPath(pScreenName, pButtonName, pIsActive);
    }

    public void RefreshBadgesForScreen(UIPanel obj)
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            BadgePath path = _paths[i];
            path.PanelEnabled(obj);
        }
    }

    public void RefreshBadgeVisibility()
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            BadgePath path = _paths[i];
            path.RefreshBadgeVisibility();
        }
    }

    private void PanelEnabledCallback(UIPanel obj)
    {
        RefreshBadgesForScreen(obj);
    }

    public void RemoveBadgePath(BadgePath path)
    {
        // The path leaves the list before its references are released, so RemoveAllBadges sees
        // counts without it.
        _paths.Remove(path);
        path.RemoveAllBadges();
    }

    internal void StorePath(BadgePath badgePath)
    {
        if (HasMatchingPath(badgePath) == false)
        {
            _paths.Add(badgePath);
        }
    }

    /// <summary>
    /// Matching uses BadgePath.Equals, which compares steps by screen and button name in order.
    /// </summary>
    public bool HasMatchingPath(BadgePath badgePath)
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            if (_paths[i].Equals(badgePath))
            {
                return true;
            }
        }
        return false;
    }

    public enum EBadgeType
    {
        BasicBadge
    }
    /// <summary>
    /// Steps are ordered from parent to child: earlier steps gate the visibility of later ones, and
    /// the last step holds the badge whose clearing ends the path.
    /// </summary>
    public class BadgePath
    {
        private BadgeComponent[] _endOfPath = null;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            BadgePath pathToCheck = obj as BadgePath;

            if (pathToCheck == null)
            {
                return false;
            }

            // Paths of different length never match; equal lengths are compared step by step in
            // order.
            if (pathToCheck.Path.Count != Path.Count)
            {
                return false;
            }
            for (int i = 0; i < Path.Count; i++)
            {
                ScreenButtonReferenceWithCallback ourPath = Path[i];
                ScreenButtonReferenceWithCallback theirPath = pathToCheck.Path[i];
                if (theirPath.Equals(ourPath) == false)
                {
                    return false;
                }
            }
            return true;
        }
        public EBadgeType BadgeType;
        private List<ScreenButtonReferenceWithCallback> Path = new List<ScreenButtonReferenceWithCallback>();

        public BadgePath AddPath(string pScreenName, string pButtonName, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
        {
            Path.Add(ScreenButtonReferenceWithCallback.CreateScreenReference(pScreenName, pButtonName, pIsActive));
            return this;
        }


        /// <summary>
        /// Only steps whose screen name equals the enabled panel's name are handled. Once a
        /// matching step is hidden the flag stays set, so badges of later matching steps on the
        /// same panel attach as hidden. Steps with no components are skipped without changing the
        /// flag.
        /// </summary>
        internal void PanelEnabled(UIPanel obj)
        {
            bool pParentScreenInactive = false;
            for (int i = 0; i < Path.Count; i++)
            {
                ScreenButtonReferenceWithCallback buttonReference = Path[i];
                if (obj.name == buttonReference.ScreenRef.ScreenName)
                {
                    BadgeComponent[] badgeGO = buttonReference.ScreenRef.m_BadgeComponent;
                    if (badgeGO == null || badgeGO.Length == 0)
                    {
                        continue;
                    }

                    if (!buttonReference.ScreenRef.IsActive)
                    {
                        pParentScreenInactive = true;
                    }
                        

                    for (int j = 0; j < badgeGO.Length; j++)
                    {
                        // The widget is the component's own UIWidget, else the first one found
                        // among its children; components with neither get no badge.
                        UIWidget pWidget = badgeGO[j].GetComponent<UIWidget>();
                        if (pWidget == null)
                        {
                            UIWidget[] widgets = badgeGO[j].GetComponentsInChildren<UIWidget>();
                            if (widgets.Length > 0)
                            {
                                pWidget = badgeGO[j].GetComponentsInChildren<UIWidget>()[0];
                            }
                        }
                        if (pWidget != null)
                        {
                            badgeGO[j].AttachBadge(pWidget, BadgeType, buttonReference.ScreenRef, pParentScreenInactive == false);
                        }
                    }

                    // OnClear is hooked only when the last step's screen is the enabled panel, so
                    // clearing any of those components removes the path.
                    if (i == Path.Count - 1)
                    {
                        _endOfPath = badgeGO;

                        for (int j = 0; j < badgeGO.Length; j++)
                        {
                            _endOfPath[j].OnClear = PathCleared;
                        }
                    }
                }
            }
        }

        private void PathCleared(BadgeComponent badge)
        {
            // Reacts only to components recorded as the path's end, and forgets them once the path
            // is removed.
            if (Array.FindIndex(_endOfPath, b => b == badge) != -1)
            {
                SingletonMonoBehaviour<BadgeManager>.Instance.RemoveBadgePath(this);
                _endOfPath = null;
            }
        }

        public void RemoveAllBadges()
        {
            for (int i = 0; i < Path.Count; i++)
            {
                ScreenButtonReferenceWithCallback buttonReference = Path[i];
                // The reference is released before RefCount is read, so the count excludes this
                // path.
                buttonReference.ScreenRef.RemoveRef(this);
                BadgeComponent[] badgeGOs = buttonReference.ScreenRef.m_BadgeComponent;
                if (badgeGOs != null)
                {
                    for (int j = 0; j < badgeGOs.Length; j++)
                    {
                        // A badge is removed only when the component's GameObject name equals
                        // ButtonName and no remaining path reports the reference visible.
                        if (badgeGOs[j].name == buttonReference.ScreenRef.ButtonName && buttonReference.ScreenRef.RefCount == 0)
                        {
                            badgeGOs[j].RemoveBadge();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike PanelEnabled, every step is walked regardless of which panel is shown.
        /// </summary>
        public void RefreshBadgeVisibility()
        {
            bool pParentScreenInactive = false;
            for (int i = 0; i < Path.Count; i++)
            {
                ScreenButtonReferenceWithCallback buttonReference = Path[i];
                if (buttonReference.ScreenRef.IsActive == false)
                {
                    // Once any step is hidden, components of all later steps are deactivated even
                    // if their own callbacks pass.
                    pParentScreenInactive = true;
                }

                if (buttonReference.ScreenRef.m_BadgeComponent != null)
                {
                    for (int t = 0; t < buttonReference.ScreenRef.m_BadgeComponent.Length; t++)
                    {
                        // Reading m_BadgeComponent already set each component from IsActive; this
                        // call overrides that with the combined parent flag.
                        buttonReference.ScreenRef.m_BadgeComponent[t].MakeActive(pParentScreenInactive == false && buttonReference.ScreenRef.IsActive == true);
                    }
                }
            }
        }

        /// <summary>
        /// An equal stored path causes this one to be skipped entirely, so its steps never join the
        /// pool.
        /// </summary>
        internal void FinalizePath()
        {
            if (SingletonMonoBehaviour<BadgeManager>.Instance.HasMatchingPath(this) == false)
            {
                for (int i = 0; i < Path.Count; i++)
                {
                    Path[i].MergeScreenReference(this);
                }
                SingletonMonoBehaviour<BadgeManager>.Instance.StorePath(this);
            }
        }

        internal bool IsActive(ScreenButtonReferenceWithCallback.ScreenButtonReference screenButtonReference)
        {
            // Finds the step whose pooled reference is the given object; if none matches, idx is
            // -1, the loop does not run and the result is true.
            int idx = Array.FindIndex(Path.ToArray(), (ScreenButtonReferenceWithCallback p) => p.ScreenRef == screenButtonReference);

            //verify inactivity of any callback below our screenButtonReference
            //if a callback for a parent is false it overrides the visibility of this ref

            for (int i = idx; i >= 0; i--)
            {
                if (Path[i].IsActiveSelf == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
