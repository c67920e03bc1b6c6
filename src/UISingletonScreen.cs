// A screen with one live instance, reachable through Instance once it has woken.
public class UISingletonScreen<T> : UIScreen where T : class
{
	private static T s_Instance;

	public static T Instance
	{
		get { return s_Instance; }
	}

	public override void Awake()
	{
		base.Awake();
		s_Instance = this as T;
	}
}
