// Stand-in for Unity's coroutines and yield instructions: yield null, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, nested IEnumerator and Coroutine, CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Until;
		public WaitForSecondsRealtime(float time) { m_Until = Time.unscaledTime + time; }
		public override bool keepWaiting { get { return Time.unscaledTime < m_Until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal string m_MethodName;
		object m_Waiting;
		float m_ResumeAt;
		int m_YieldFrame;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
		}

		// Whether the coroutine may go on in this phase of the frame (the end of the frame or the update phase).
		internal bool Ready(bool endOfFrame)
		{
			if (m_Done)
			{
				return false;
			}
			object w = m_Waiting;
			if (w is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || Time.frameCount == m_YieldFrame)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.time >= m_ResumeAt;
			}
			if (w is Coroutine other)
			{
				return other.m_Done;
			}
			if (w is CustomYieldInstruction custom)
			{
				return !custom.keepWaiting;
			}
			if (w is AsyncOperation op)
			{
				return op.isDone;
			}
			return true;
		}

		internal void Step()
		{
			m_Waiting = null;
			while (!m_Done && m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, m_Owner);
					Stop();
					return;
				}
				if (m_Done)
				{
					return;
				}
				if (!moved)
				{
					m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is CustomYieldInstruction || !(current is IEnumerator nested))
				{
					m_Waiting = current;
					m_YieldFrame = Time.frameCount;
					if (current is WaitForSeconds wait)
					{
						m_ResumeAt = Time.time + wait.m_Seconds;
					}
					return;
				}
				m_Stack.Push(nested);
			}
			if (!m_Done)
			{
				Stop();
			}
		}
	}
}
