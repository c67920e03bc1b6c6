/*
 * Poses the menu character for a popup window and later returns it to its front-end state.
 * SetupCharacterForPopup stores the window layout, loads the chosen avatar and gear, places the
 * character through UpdateCharacterPosition and starts a skateboard pose. ResetCharacter undoes
 * the window display and refreshes the front-end character.
 */
using UnityEngine;

[System.Serializable]
public class PopupCharacterHandler
{
	public CharacterManager.WindowDisplayData displayData;

	/// <summary>
	/// A null lDisplayData keeps the layout stored by an earlier call, and UpdateCharacterPosition
	/// then reuses that layout.
	/// </summary>
	public void SetupCharacterForPopup( CharacterManager.WindowDisplayData lDisplayData, eAvatar lAvater, string lGear, string lHeadgear, string lSkateboard)
	{
		if (lDisplayData != null)
		{
			displayData = lDisplayData;

		}

        SingletonMonoBehaviour<CharacterManager>.Instance.LoadCharacter(lAvater, lGear, lHeadgear, lSkateboard);

        UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(false);
		UpdateCharacterPosition();
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("SkateboardIn");
		// The SkateboardIn state is moved forward to one second so it does not play from its
		// start, and BoardCycle is queued to follow it.
		SingletonMonoBehaviour<MiderelController>.Instance.GetAnimationState("SkateboardIn").time = 1;
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("BoardCycle");
		
		SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();
	}

	public void UpdateCharacterPosition()
	{
		// With no stored layout there is nothing to place, so the character and its shadow are
		// left as they are.
		if (displayData == null)
		{
            return;
		}

        SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow(displayData.FocalPoint, displayData.Scale, displayData.Rotation);
		SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();
	}

	public void ResetCharacter()
	{
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEnd");
        SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayCharacterWindow();
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();
        SingletonMonoBehaviour<CharacterManager>.Instance.RefreshSkateboard();
        SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();
	}
}
