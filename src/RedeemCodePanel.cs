/*
 * Screen for entering a 12-character reward code and sending it to the server for redemption.
 * Input is filtered to uppercase letters and digits and shown with a dash after every four
 * characters, and the submit button is enabled only at full length. On submit, the code is first
 * checked against a comma-separated list kept in the user's settings, then sent behind a wait
 * panel. The completion callback records the code, grants the returned items and reports success
 * or the kind of error. p_Active is cleared if the player cancels the wait panel, which suppresses
 * the result message but not the reward.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using EvneDor;
using EvneDor.Store.RewardCode;

public class RedeemCodePanel : UISingletonScreen<RedeemCodePanel>
{
    #region Variables
    [Header("-Variables-")]
    [SerializeField] private UIInput p_Input;
    [SerializeField] private UILabel p_Label;
    [SerializeField] private UIButton p_Button;
    /// <summary>
    /// Cleared when the wait panel is cancelled; the request callback checks it to decide whether
    /// to show a result message.
    /// </summary>
    private bool p_Active = true;
    #endregion

    #region Interface
    /// <summary>
    /// Clears the input and label and disables the button, so each opening starts empty.
    /// </summary>
    public override void ShowMenu()
    {
        p_Input.value = string.Empty;
        p_Label.text = string.Empty;
        p_Button.isEnabled = false;
        base.ShowMenu();
    }
    #endregion

    #region Registration
    protected override string m_ScreenName
    {
        get { return "RedeemCodeEntry"; }
    }

    public override void Start()
    {
        // Hooks the per-character filter, so the input value holds only the raw code with no
        // dashes.
        p_Input.onValidate = p_OnValidate;
        base.Start();
    }

    protected override void BackButton()
    {
        base.BackButton();
    }
    #endregion

    #region Events
    public void OnInput()
    {
        string sOutput = p_Input.value;
        // Inserts dashes into the display copy at index 4, 9 and so on; each inserted dash shifts
        // later characters, so a step of five lands after every four code characters, e.g.
        // ABCDEFGHIJKL becomes ABCD-EFGH-IJKL.
        for (int i = 4; i < sOutput.Length; i += 5)
        {
            if (sOutput[i] != '-')
                sOutput = sOutput.Insert(i, "-");
        }

        p_Label.text = sOutput;
        // Uses the raw input length, not the dashed display length.
        p_Button.isEnabled = p_Input.value.Length == 12;
    }

    public void OnSubmit()
    {
        if (p_Input.value.Length == 12)
        {
            Debug.Log("[Redeem Code] Sending redeem code for verification.");
            string redeemed;
            // Rejects any code already stored in the RedeemCodes setting locally, without a server
            // request.
            if (User.Instance.GetSetting("RedeemCodes", out redeemed))
            {
                string[] codes = redeemed.Split(',');
                foreach (string code in codes)
                {
                    if (p_Input.value == code)
                    {
                        Message.Instance.DisplaySimpleMessage
                        (
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode_AlreadyRedeemed),
                            null, null
                        );
                        return;
                    }
                }
            }

            // Reset before each request so that a cancel from an earlier attempt does not suppress
            // this one's message.
            p_Active = true;
            UI.Instance.DisplayWaitPanelWithCancelButton(true);
            UI.Instance.OnWaitBackButtonPressed += p_WaitBackPressed;
            var rewardCode = new RedeemRewardCode();
            rewardCode.RewardCode = p_Input.value;

            var selnorelOptions = new BasicSelnoRelter.Options();
            selnorelOptions.networkErrorAsSelnoRelError = true;

            // Captured for the callback, which appends it to the redeemed list after the input
            // field has been cleared.
            string submittedCode = string.Copy(p_Input.value);

            rewardCode.selnorelRequestCompleteCallback = lResult =>
            {
                UI.Instance.DisplayWaitPanelWithCancelButton(false);
                UI.Instance.OnWaitBackButtonPressed -= p_WaitBackPressed;
                if (lResult.selnorelError == null)
                {
                    HideMenu();
                    p_Input.value = string.Empty;

                    string redeemed2;
                    // Appends to the stored list, or starts the list if it is absent, so later
                    // submissions of this code are blocked.
                    if (User.Instance.GetSetting("RedeemCodes", out redeemed2))
                    {
                        redeemed2 = redeemed2 + "," + submittedCode;
                        User.Instance.SetSetting("RedeemCodes", redeemed2);
                    }
                    else
                        User.Instance.SetSetting("RedeemCodes", submittedCode);

                    var response = (RedeemRewardCodeResponse)lResult.selnorelResponse;

                    foreach (EvneDor.Store.Core.StoreItem item in response.RewardItems)
                    {
                        if (item == null)
                            continue;
                        Debug.Log("[Redeem Code] Awarding store item: " + item.Name);
                        StoreManager.Instance.ProcessItemRewards(item);
                    }

                    // Refreshes a main-menu label from UI.Instance.m_Skateboards once the rewards
                    // are processed.
                    GetLabel("ManagedLabel MainMenuBoards").text = UI.Instance.m_Skateboards.ToString();

                    // The rewards and the stored code are kept even if the player cancelled; only
                    // the confirmation is skipped.
                    if (!p_Active)
                        return;

                    Message.Instance.DisplaySimpleMessage
                    (
                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode_Accepted),
                        null, null
                    );
                }
                else
                {
                    if (!p_Active)
                        return;

                    // Maps each known error type to its own message; any other error gets a
                    // generic message and is logged.
                    if (lResult.selnorelError is NoSuchRewardCode)
                        Message.Instance.DisplaySimpleMessage
                        (
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode_DoesNotExist),
                            null, null
                        );
                    else if (lResult.selnorelError is SelnorelNetworkAccessError)
                        Message.Instance.DisplayConnectionRequired(null, null);
                    else if (lResult.selnorelError is DownForMaintenanceError)
                        Message.Instance.DisplaySimpleMessage
                        (
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode_CannotProcess),
                            null, null
                        );
                    else
                    {
                        Message.Instance.DisplaySimpleMessage
                        (
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RedeemCode_Error),
                            null, null
                        );
                        Debug.LogError("[Redeem Code] Encountered an unexpected SelnoRelError: " + lResult.selnorelError.message);
                    }
                }
            };

            GameController.Instance.selnoRelter.Send(rewardCode, selnorelOptions);
        }
        else
            Debug.LogError("[Redeem Code] Allowed submission click on invalid code.");
    }
    #endregion

    #region Extra Methods
    /// <summary>
    /// Runs when the wait panel's cancel is pressed; it unsubscribes itself and marks the pending
    /// request so that its callback shows no message.
    /// </summary>
    private void p_WaitBackPressed()
    {
        UI.Instance.OnWaitBackButtonPressed -= p_WaitBackPressed;
        p_Active = false;
    }

    /// <summary>
    /// Returns the character to insert, or '\0' to reject it. Once 12 characters are present, or
    /// for anything that is not an ASCII letter or digit, the character is refused, and letters are
    /// uppercased, e.g. 'a' becomes 'A'.
    /// </summary>
    private char p_OnValidate(string lText, int lCharIndex, char lAddedChar)
    {
        if (lText.Length >= 12)
            return '\0';

        string text = new string(new char[] { lAddedChar });
        if (new Regex("[a-zA-Z0-9]").IsMatch(text))
            return text.ToUpper()[0];
        else
            return '\0';
    }
    #endregion
}
