using UnityEngine;

public class FriendChaserController : MonoBehaviour
{
	[SerializeField] private UILabel m_Score;
	[SerializeField] private UITexture m_Texture;

	//『ピクセル修正』
	[SerializeField] private UISprite m_ProgressBar;
	//7【スクロール棒修正】
	[SerializeField] private GameObject m_DialRotation;

	private int m_Distance;

	public void Init(int lDistance, int lMyDistance)
	{
		m_Distance = lDistance;
		m_Score.text = lDistance.ToString();

		SetProgress( lMyDistance );
	}

	public void SetProgress(int lDistance)
	{
		float lProgress = (float)lDistance / (float) m_Distance;
		
		//『ピクセル修正』Changed to lerp. Positions don't exactly line up... Originally, zero was 0.274 and 1 was 0.096
		m_ProgressBar.fillAmount = Mathf.Lerp( 0.274f, 1.000f, lProgress );

		//7【スクロール棒修正】 Originally, 98.64f = 0 complete, 0 = full complete.
		m_DialRotation.transform.localEulerAngles = new Vector3( 0f, 0f, -0f - Mathf.Lerp( 98.64f, 360f, lProgress ) );

		int lDisplayAmount = m_Distance - lDistance;
		m_Score.text = lDisplayAmount > 0 ? lDisplayAmount.ToString() : "0";
	}

	public UITexture texture
	{
		get
		{
			return m_Texture;
		}
	}
}
