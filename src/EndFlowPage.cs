// A page of the end-of-run flow: the pages are stacked, and moving on from one hides it so the one below shows.
public class EndFlowPage<T> : UISingletonScreen<T> where T : class
{
	public virtual void Next()
	{
		HideMenu();
	}
}
