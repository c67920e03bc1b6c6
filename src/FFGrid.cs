using UnityEngine;

// Sits beside a grid or table in a scroll view and brings the scroll view back to the start of its content.
public class FFGrid : MonoBehaviour
{
	public void ResetPosition()
	{
		UIScrollView scrollView = GetComponentInParent<UIScrollView>();
		if (scrollView != null)
		{
			scrollView.ResetPosition();
		}
	}
}
