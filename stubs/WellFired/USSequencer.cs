// Stand-in for WellFired uSequencer: a sequence plays over scaled time and fires the events below it at their times.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WellFired
{
	[AttributeUsage(AttributeTargets.Class)]
	public class USequencerEventAttribute : Attribute
	{
		public USequencerEventAttribute(string eventPath) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class USequencerFriendlyNameAttribute : Attribute
	{
		public USequencerFriendlyNameAttribute(string friendlyName) { }
	}

	// An event of a sequence: fired at FireTime, processed while it lasts (Duration), then ended.
	public abstract class USEventBase : MonoBehaviour
	{
		public float FireTime;
		public float Duration;
		internal bool m_Fired;
		internal bool m_Ended;

		public abstract void FireEvent();
		public abstract void ProcessEvent(float runningTime);
		public virtual void EndEvent() { }
		public virtual void StopEvent() { }
		public virtual void UndoEvent() { }
	}

	// Calls a method by name on an object of the scene, as the scene's sequences do (e.g. "GameIntroEndCallback").
	public class USSendMessageEvent : USEventBase
	{
		public GameObject receiver;
		public string action;

		public override void FireEvent() { receiver.SendMessage(action); }
		public override void ProcessEvent(float runningTime) { }
	}

	public class USSequencer : MonoBehaviour
	{
		public float Duration = 10f;
		private float m_RunningTime;
		private bool m_Playing;

		// Setting it scrubs: events not reached by then are undone, those passed are fired and ended.
		public float RunningTime
		{
			get { return m_RunningTime; }
			set { Advance(Mathf.Clamp(value, 0f, Duration)); }
		}

		public void Play() { m_Playing = true; }
		public void Pause() { m_Playing = false; }

		public void Stop()
		{
			m_Playing = false;
			foreach (USEventBase e in Events())
			{
				if (e.m_Fired)
				{
					e.StopEvent();
				}
				e.m_Fired = e.m_Ended = false;
			}
			m_RunningTime = 0f;
		}

		private void Update()
		{
			if (m_Playing)
			{
				RunningTime = m_RunningTime + Time.deltaTime;
				m_Playing = m_RunningTime < Duration;
			}
		}

		private void Advance(float time)
		{
			List<USEventBase> events = Events();
			foreach (USEventBase e in events)
			{
				if (e.m_Fired && time < e.FireTime)
				{
					e.UndoEvent();
					e.m_Fired = false;
				}
				e.m_Ended &= time >= e.FireTime + e.Duration;
			}
			m_RunningTime = time;
			foreach (USEventBase e in events)
			{
				if (e.m_Ended || time < e.FireTime)
				{
					continue;
				}
				if (!e.m_Fired)
				{
					e.m_Fired = true;
					e.FireEvent();
				}
				e.ProcessEvent(Mathf.Min(time - e.FireTime, e.Duration));
				if (time >= e.FireTime + e.Duration)
				{
					e.m_Ended = true;
					e.EndEvent();
				}
			}
		}

		private List<USEventBase> Events()
		{
			return GetComponentsInChildren<USEventBase>(true).OrderBy(e => e.FireTime).ToList();
		}
	}
}
