/*
 * Rebuilds a table with one row per language code each time the screen is shown. Clicking a row
 * hides the popup, shows a localised message and saves that row's code as a player preference.
 */
using UnityEngine;

public class LanguagePopup : UISingletonScreen<UIScreen> {
    public UITable m_table;
    public GameObject m_languageRowPrefab;

    /// <summary>
    /// Each code is used twice: as "Language_" plus the code to look up its row label, and
    /// unchanged as the stored preference value.
    /// </summary>
    private readonly string[] _allLanguages = new[]
                                        {"en","us","fr","it","de","es","no","sv","fi","da","nl","pt","pt_br","ru","tr","ko","ja","zh_cn","zh_tw", "th"};

    protected override string m_ScreenName {
        get {
            return "Language";
        }
    }

    public override void ShowMenu_InvokeNextFrame() {
        base.ShowMenu_InvokeNextFrame();
        CreateLanguageList();
    }

    private void CreateLanguageList() {
        // Clearing the old rows first stops repeated openings from stacking duplicate rows.
        Generic.DestroyChildren(m_table.transform);
        var index = _allLanguages.Length;
        // The pre-decrement walks indices from Length-1 down to 0, so the "th" row is created
        // first and the "en" row last.
        while (--index >= 0) {
            var row = Instantiate(m_languageRowPrefab) as GameObject;
            var label = row.transform.GetComponentInChildren<UILabel>();
            label.text = LocalisationManager.Instance.GetLocalisation("Language_" + _allLanguages[index]);
            var button = row.transform.GetComponentInChildren<UIButton>();
            // The delegate is bound by method name, so renaming SwitchLanguage breaks the click
            // without any error; parameters[0] fills its single string argument with this row's
            // code.
            var evt = new EventDelegate(this, "SwitchLanguage");
            evt.parameters[0] = new EventDelegate.Parameter(_allLanguages[index]);
            button.onClick.Add(evt);
            Generic.ObjectAttach(row.transform, m_table.transform);
        }
        m_table.Reposition();
        m_table.GetComponent<FFGrid>().ResetPosition();
    }

    private void SwitchLanguage(string lang) {
        HideMenu();
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Language.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Language_Reset.ToString()));
        // The language itself is not switched here; only the preference is written.
        PlayerPrefs.SetString("GameLanguage", lang);
    }
}
