// Stand-in for UnityEngine.Input, fed by the host's typed commands: `swipe left|right|up|down` is a touch
// (and the mouse) dragged across the screen over three frames; `key NAME` presses that key for one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		class FrameInput
		{
			public KeyCode key;
			public Touch? touch;
		}

		static readonly Queue<FrameInput> s_Pending = new Queue<FrameInput>();
		static KeyCode s_Down;
		static Touch? s_Touch;

		public static int touchCount { get { return s_Touch.HasValue ? 1 : 0; } }
		public static Vector3 mousePosition { get; private set; }

		internal static int PendingFrames { get { return s_Pending.Count; } }

		public static Touch GetTouch(int index)
		{
			if (!s_Touch.HasValue || index != 0)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			return s_Touch.Value;
		}

		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && s_Down == key; }

		static KeyCode Parse(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

		internal static void PressKey(string name)
		{
			s_Pending.Enqueue(new FrameInput { key = Parse(name) });
		}

		internal static void Swipe(string direction)
		{
			Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
			float length = Screen.height / 4f;
			Vector2 delta;
			switch (direction.ToLowerInvariant())
			{
				case "left": delta = new Vector2(-length, 0f); break;
				case "right": delta = new Vector2(length, 0f); break;
				case "up": delta = new Vector2(0f, length); break;
				case "down": delta = new Vector2(0f, -length); break;
				default: throw new ArgumentException("swipe left, right, up or down");
			}
			float dt = 1f / EngineLoop.FramesPerSecond;
			s_Pending.Enqueue(new FrameInput { touch = new Touch { position = start, phase = TouchPhase.Began, tapCount = 1, deltaTime = dt } });
			s_Pending.Enqueue(new FrameInput { touch = new Touch { position = start + delta, deltaPosition = delta, phase = TouchPhase.Moved, tapCount = 1, deltaTime = dt } });
			s_Pending.Enqueue(new FrameInput { touch = new Touch { position = start + delta, phase = TouchPhase.Ended, tapCount = 1, deltaTime = dt } });
		}

		internal static void NextFrame()
		{
			s_Down = KeyCode.None;
			s_Touch = null;
			if (s_Pending.Count > 0)
			{
				FrameInput next = s_Pending.Dequeue();
				s_Down = next.key;
				s_Touch = next.touch;
				if (s_Touch.HasValue)
				{
					mousePosition = s_Touch.Value.position;
				}
			}
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Down = KeyCode.None;
			s_Touch = null;
		}
	}
}
