// Stand-in for NGUI's EventDelegate, PropertyReference and PropertyBinding: a call to a target's method by name
// (public or not, with parameters sized from its signature) or to a callback; a field or property read and written by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		[NonSerialized] private object mValue;
		[NonSerialized] public Type expectedType = typeof(void);

		public Parameter() { }
		public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter(object val) { mValue = val; }

		public object value
		{
			get
			{
				if (mValue != null)
				{
					return mValue;
				}
				if (obj != null && !string.IsNullOrEmpty(this.field))
				{
					return new PropertyReference(obj as Component, this.field).Get();
				}
				return obj;
			}
			set { mValue = value; }
		}
	}

	const BindingFlags k_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;
	[SerializeField] private Parameter[] mParameters;
	public bool oneShot;
	[NonSerialized] private Callback mCallback;
	[NonSerialized] private MethodInfo mMethod;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public bool isValid { get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	public Parameter[] parameters
	{
		get
		{
			Cache();
			return mParameters;
		}
	}

	public void Set(Callback call)
	{
		mCallback = call;
		mTarget = call != null ? call.Target as MonoBehaviour : null;
		mMethodName = call != null ? call.Method.Name : null;
		mMethod = null;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mCallback = null;
		mTarget = target;
		mMethodName = methodName;
		mMethod = null;
		mParameters = null;
		Cache();
	}

	// A callback is called as it is, unless its target was cloned (then the clone's method of that name is called).
	private bool Direct { get { return mCallback != null && (ReferenceEquals(mCallback.Target, mTarget) || !(mCallback.Target is MonoBehaviour)); } }

	// Finds the target's method by name and sizes the parameters from its signature.
	private void Cache()
	{
		if (Direct || mTarget == null || string.IsNullOrEmpty(mMethodName) || (mMethod != null && mMethod.DeclaringType.IsInstanceOfType(mTarget)))
		{
			return;
		}
		mMethod = null;
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(k_Flags | BindingFlags.DeclaredOnly))
			{
				if (m.Name == mMethodName && !m.IsGenericMethodDefinition)
				{
					mMethod = m;
					break;
				}
			}
		}
		if (mMethod == null)
		{
			return;
		}
		ParameterInfo[] info = mMethod.GetParameters();
		if (mParameters == null || mParameters.Length != info.Length)
		{
			Parameter[] sized = new Parameter[info.Length];
			for (int i = 0; i < info.Length; i++)
			{
				sized[i] = mParameters != null && i < mParameters.Length && mParameters[i] != null ? mParameters[i] : new Parameter();
			}
			mParameters = sized;
		}
		for (int i = 0; i < info.Length; i++)
		{
			mParameters[i].expectedType = info[i].ParameterType;
		}
	}

	public bool Execute()
	{
		if (Direct)
		{
			try
			{
				mCallback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return true;
		}
		Cache();
		if (mMethod == null || mTarget == null)
		{
			Debug.LogError("EventDelegate: " + (mTarget == null ? "no target" : mTarget.GetType().Name) + " has no method " + mMethodName);
			return false;
		}
		object[] args = new object[mParameters.Length];
		for (int i = 0; i < args.Length; i++)
		{
			args[i] = mParameters[i].value;
		}
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException ?? e, mTarget);
		}
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback call)
		{
			return mCallback == call || (mTarget != null && ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName);
		}
		EventDelegate other = obj as EventDelegate;
		return other != null && (ReferenceEquals(this, other) || (mCallback != null ? mCallback == other.mCallback : ReferenceEquals(mTarget, other.mTarget) && mMethodName == other.mMethodName));
	}

	public override int GetHashCode() { return mMethodName == null ? 0 : mMethodName.GetHashCode(); }

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count;)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count || list[i] != del)
				{
					continue;
				}
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			i++;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
		Add(list, del, oneShot);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot = false)
	{
		if (!list.Contains(ev))
		{
			ev.oneShot = oneShot;
			list.Add(ev);
		}
	}
}

// A field or property of a component, read and written by name.
[Serializable]
public class PropertyReference
{
	[SerializeField] private Component mTarget;
	[SerializeField] private string mName;

	public PropertyReference() { }
	public PropertyReference(Component target, string fieldName) { mTarget = target; mName = fieldName; }

	public bool isValid { get { return mTarget != null && !string.IsNullOrEmpty(mName) && (Field != null || Property != null); } }

	const BindingFlags k_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

	private FieldInfo Field { get { return mTarget == null ? null : mTarget.GetType().GetField(mName, k_Flags); } }
	private PropertyInfo Property { get { return mTarget == null ? null : mTarget.GetType().GetProperty(mName, k_Flags); } }

	public object Get()
	{
		if (Field != null)
		{
			return Field.GetValue(mTarget);
		}
		return Property != null && Property.CanRead ? Property.GetValue(mTarget) : null;
	}

	public bool Set(object value)
	{
		Type type = Field != null ? Field.FieldType : Property != null && Property.CanWrite ? Property.PropertyType : null;
		if (type == null)
		{
			return false;
		}
		if (type == typeof(string))
		{
			value = value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		else if (value != null && !type.IsInstanceOfType(value))
		{
			value = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
		if (Field != null)
		{
			Field.SetValue(mTarget, value);
		}
		else
		{
			Property.SetValue(mTarget, value);
		}
		return true;
	}
}

// Copies a source property into a target property as the frames go by (e.g. a script's string into a label's text).
public class PropertyBinding : MonoBehaviour
{
	public enum UpdateCondition { OnStart, OnUpdate, OnLateUpdate, OnFixedUpdate }
	public enum Direction { SourceUpdatesTarget, TargetUpdatesSource, BiDirectional }

	public PropertyReference source;
	public PropertyReference target;
	public Direction direction = Direction.SourceUpdatesTarget;
	public UpdateCondition update = UpdateCondition.OnUpdate;

	private void Start() { UpdateTarget(); }

	private void Update()
	{
		if (update == UpdateCondition.OnUpdate)
		{
			UpdateTarget();
		}
	}

	private void LateUpdate()
	{
		if (update == UpdateCondition.OnLateUpdate)
		{
			UpdateTarget();
		}
	}

	public void UpdateTarget()
	{
		if (source == null || target == null || !source.isValid || !target.isValid)
		{
			return;
		}
		if (direction == Direction.TargetUpdatesSource)
		{
			source.Set(target.Get());
		}
		else
		{
			target.Set(source.Get());
		}
	}
}

// Lets the engine stand-in make blank placeholders of NGUI's objects for a component's null serialised fields.
internal static class NGUILibrary
{
	[ModuleInitializer]
	internal static void Register()
	{
		UnityEngine.Serialisation.RegisterLibrary(typeof(UIRect), typeof(UIWidgetContainer), typeof(UITweener), typeof(UIScrollView),
			typeof(UICenterOnChild), typeof(SpringPanel), typeof(SpringPosition), typeof(UIInput), typeof(UIEventTrigger),
			typeof(UIDragScrollView), typeof(UIPlaySound), typeof(PropertyBinding), typeof(UIAtlas), typeof(UIFont), typeof(UICamera));
	}
}
