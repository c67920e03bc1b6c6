/*
 * Shows a message popup whose title welcomes the player to the current city and whose body
 * describes one outfit, both built from localised templates. MessageSetup ignores its data and
 * ReadyToDisplayMessage always returns true, so the popup needs no payload.
 */
using UnityEngine;

public class NewContent : UISingletonScreen<NewContent>,  IMessage 
{
	#region Member Variables
	[SerializeField] private UILabel m_TitleLabel;
	[SerializeField] private UILabel m_Outfit1Label;

    protected override string m_ScreenName
    {
        get
        {
            return "NewContent";
        }
    }
    #endregion
	
	#region Setup
	public override void ShowMenu()
	{
		base.ShowMenu();
		
		m_TitleLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Update_Welcome_City), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(SingletonMonoBehaviour<GameController>.Instance.CurrentCity));
		// The outfit name and the generic outfit word are fixed here rather than read from any
		// data.
		m_Outfit1Label.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.New_Outfit_Description_2), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RonCharacter_NewYear), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric));
	}
	#endregion
	#region Messaging

	bool IMessage.IsScreenActive 
	{
		get { return IsScreenActive; }
	}

	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		
	}
	
	public bool ReadyToDisplayMessage()
	{
		return true;
	}
	
	public void OnMessageManagerWillShow()
	{

	}

	/// <summary>
	/// Test messages carry no data, which matches MessageSetup ignoring its payload.
	/// </summary>
	public void OnTestMessage(out object pMessageData)
	{
		pMessageData = null;
	}
	#endregion
	
	
}
