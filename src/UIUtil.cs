using System;
using System.Linq;
using UnityEngine;

public static class UIUtil
{
	public static void DisableAllTweens(GameObject obj)
	{
		foreach (UITweener tween in obj.GetComponentsInChildren<UITweener>())
		{
			tween.enabled = false;
		}
	}
	
	private static void DisableAllTweensNotInGroupOfType(GameObject obj, Type t, int group)
	{
		foreach (UITweener tween in obj.GetComponents<UITweener>())
		{
			if (tween.tweenGroup != group && t == tween.GetType())
			{
				tween.enabled = false;
			}
		}
	}
	
	public static void PlayTweenGroup(GameObject obj, int group)
	{
		foreach (UITweener tween in obj.GetComponentsInChildren<UITweener>())
		{
			if (tween.tweenGroup == group)
			{
				tween.ResetToBeginning();
				tween.PlayForward();
				
				DisableAllTweensNotInGroupOfType(tween.gameObject, tween.GetType(), group);
			}
		}
	}

	public static void SetDepthFromParent(UIWidget badgeWidget, int depthOffset = 0)
	{
		var parents = badgeWidget.GetComponentsInParent<UIWidget>(true).Where(x => x != badgeWidget).ToArray();
		if (parents.Length > 0)
		{
			badgeWidget.depth = parents[0].depth + 1 + depthOffset;
			// bumping the depth like this means making sure all child widgets go up one too
			SetDepthFromParent(badgeWidget, badgeWidget.transform);
		}
	}
	
	// Recursive function to propagate depth through hierarchies which are something like:
	// UIWidgetParent
	//                GroupOfThings
	//                              UIWidgetChild
	//                              UIWidgetChild
	//                              UIWidgetChild
	public static void SetDepthFromParent(UIWidget lastWidgetParent, Transform immediateParent, int depthOffset = 0)
	{
		int startingDepth = (lastWidgetParent.depth + 1 + depthOffset);
	    for (int i = 0; i < immediateParent.childCount; i++)
		{
			Transform child = immediateParent.GetChild(i);
			UIWidget childWidget = child.GetComponent<UIWidget>();
			if (childWidget) 
			{
				childWidget.depth = startingDepth++;
				// widgets are only parents if they have a widget
				SetDepthFromParent(childWidget, child);
			}
			else
			{ 
				//Pass in last widget parent so that we should get a child offset on our next widget, after those given here so far.
				SetDepthFromParent(lastWidgetParent, child, startingDepth - lastWidgetParent.depth - 1);
				startingDepth += child.GetComponentsInChildren<UIWidget>(true).Length;
			}
		}
	}

	/// <summary>
	/// Sets the depth recursive on root widget hierarchy.
	/// Needs a UIWidget at the beginning in order to work.
	/// </summary>
	/// <param name="root">Root.</param>
	/// <param name="depth">Depth.</param>
	public static void SetDepthRecursive(UIWidget root, int depth)
	{
		root.depth = depth;
		SetDepthFromParent(root, root.transform);
	}

	/// <summary>
	/// Sets the layer on gameobject and all children recursively.
	/// Be aware that there may still be child objects who must be
	/// set to another layer.
	/// </summary>
	/// <param name="gameObject">Game object.</param>
	/// <param name="layer">Layer.</param>
	public static void SetLayerRecursive(GameObject gameObject, int layer)
	{		
		gameObject.layer = layer;
		
		for (int i = 0; i < gameObject.transform.childCount; i++)
		{
			Transform child = gameObject.transform.GetChild(i);
			SetLayerRecursive(child.gameObject, layer);
		}
	}

	internal static void SetDepthRecursiveOnPanels(UIPanel panel, int offset)
	{
		UIPanel[] panels = panel.GetComponentsInChildren<UIPanel>();
		for(int i=0; i<panels.Length; i++)
		{
			panels[i].depth = panels[i].depth + offset;
		}
	}

	/// <summary>
	/// Only support vertical direction.
	/// </summary>
	/// <param name="direction">Direction.</param>
	/// <param name="mScrollView">M scroll view.</param>
	public static bool PageUpDownScrollView(EPageDirection direction, UIScrollView mScrollView)
	{		
		Vector3[] mLocalCorners = mScrollView.panel.localCorners;
		
		float mViewSizeY = mLocalCorners[2].y - mLocalCorners[0].y;
		
		UIWidget[] wWidgets = mScrollView.transform.GetComponentsInChildren<UIWidget>();
		float wTemp, wMinPos=float.MaxValue, wMaxPos=float.MinValue;
		int count = wWidgets.Length, index=0;
		while(index<count)
		{
			Bounds b = wWidgets[index].CalculateBounds(mScrollView.panel.cachedTransform );
			if(b.max.y > wMaxPos)
				wMaxPos = b.max.y;
			
			if(b.min.y < wMinPos)
				wMinPos = b.min.y;
			index++;	
		}
		
		float wContentHeight = wMaxPos - wMinPos;
		
		if(wContentHeight < mViewSizeY)
		{
			return false;
		}
		
		if(wMinPos + wMaxPos + mScrollView.panel.cachedTransform.localPosition.y > 0)
		{
			return false;
		}
		
		Vector3 wMove999 = new Vector3(0, mViewSizeY * (int)direction, 0);
		mScrollView.panel.cachedTransform.localPosition = mScrollView.panel.cachedTransform.localPosition - wMove999;
		//remember that clipOffsets are relative to the center of the panel
		Vector4 clipOffsetVector = mScrollView.panel.clipOffset;
		clipOffsetVector.x = clipOffsetVector.x + wMove999.x;
		clipOffsetVector.y = clipOffsetVector.y + wMove999.y;
		mScrollView.panel.clipOffset = clipOffsetVector;
		
		return true;
		
	}

	
	public enum EPageDirection {
		PageUp = 1,
		PageDown = -1
	}


	public abstract class TimedScoreUpdate<T>
	{
		protected T						_currentScore;
		protected T						_startScore;
		protected T						_scoreTarget;
		protected float					_timeRemain;
		protected float					_timerDuration;

		protected abstract T Lerp(T start, T target, float time);

		public abstract void IncrementScore(T lSubScore);

		public TimedScoreUpdate(float duration, T currentScore)
		{
			_currentScore = currentScore;
			_scoreTarget = currentScore;
			_startScore = currentScore;
			_timerDuration = duration;
		}

		public bool IsComplete
		{
			get {
				return (_timeRemain <= 0);
			}
		}

		public void Reset()
		{
			_currentScore = default(T);
			_startScore = default(T);
			_scoreTarget = default(T);
		}
		
		public void SetCurrentScore(T current)
		{
			_currentScore = current;
			_scoreTarget = current;
			_startScore = current;
		}

		public T GetCurrentValue()
		{
			return _currentScore;
		}
		
		public void Update()
		{
			// Update displayed numbers to current score
			if (_timeRemain > 0.0f)
			{
				_timeRemain -= Time.deltaTime;
				_currentScore = Lerp(_startScore, _scoreTarget, (_timerDuration - _timeRemain) / _timerDuration);
				if (_timeRemain <= 0.0f)
				{
					_currentScore = _scoreTarget;
					_timeRemain = 0.0f;
				}
			}
		}
	}

	public class TimedFloatScoreUpdate : TimedScoreUpdate<float>
	{
		public TimedFloatScoreUpdate(float duration, float currentScore)
			: base(duration, currentScore)
		{ }

		protected override float Lerp(float start, float target, float time)
		{
			return Mathf.Lerp(start, target, time);
		}

		public override void IncrementScore(float lSubScore)
		{
			_timeRemain = _timerDuration;
			_scoreTarget += lSubScore;
			_startScore = _currentScore;
		}
	}
	public class TimedIntScoreUpdate : TimedScoreUpdate<int>
	{
		public TimedIntScoreUpdate(float duration, int currentScore)
			: base(duration, currentScore)
		{ }
		
		protected override int Lerp(int start, int target, float time)
		{
			return (int)Mathf.Lerp(start, target, time);
		}
		
		public override void IncrementScore(int lSubScore)
		{
			_timeRemain = _timerDuration;
			_scoreTarget += lSubScore;
			_startScore = _currentScore;
		}
	}

}
