/// <summary>
/// Supplies only the screen name "Disclaimer" to the singleton screen base.
/// </summary>
public class DisclaimerPopup : UISingletonScreen<DisclaimerPopup>
{
	protected override string m_ScreenName
	{
		get
		{
			return "Disclaimer";
		}
	}
}
