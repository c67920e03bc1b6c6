// Stand-in for NGUI's input: UIButton runs its onClick list when clicked (OnClick), UIEventTrigger its onClick list,
// UIInput keeps its value, validates what is typed and submits; UICamera counts the touches. Nothing is drawn or heard.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public virtual void SetState(State state, bool instant) { }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	// A button takes clicks while it is enabled and its collider, if any, is enabled.
	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return enabled && (col == null || col.enabled);
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = value;
			}
			else
			{
				enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled && gameObject.activeInHierarchy)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDoubleClick = new List<EventDelegate>();

	private void OnClick() { Run(onClick); }

	private void Run(List<EventDelegate> list)
	{
		if (current == null && enabled)
		{
			current = this;
			EventDelegate.Execute(list);
			current = null;
		}
	}
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
}

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;

	[SerializeField] private string mValue = "";
	public UILabel label;
	public int characterLimit;
	public OnValidate onValidate;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value)
			{
				return;
			}
			mValue = value;
			if (label != null)
			{
				label.text = value;
			}
			Run(onChange);
		}
	}

	// What the keyboard does: each character typed goes through the validator and the character limit.
	internal void Type(string text)
	{
		foreach (char c in text)
		{
			char added = onValidate != null ? onValidate(mValue, mValue.Length, c) : c;
			if (added != '\0' && (characterLimit <= 0 || mValue.Length < characterLimit))
			{
				value = mValue + added;
			}
		}
	}

	public void Submit() { Run(onSubmit); }

	private void Run(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		EventDelegate.Execute(list);
		current = before;
	}
}

public class UICamera : MonoBehaviour
{
	public static int CountInputSources() { return Input.touchCount; }
}
