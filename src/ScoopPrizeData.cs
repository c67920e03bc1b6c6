/*
 * Holds a prize's display data and localisation keys. The two string properties resolve the
 * available or unlocked text through the LocalisationManager singleton, filling the format
 * placeholders with localised support strings.
 */
using UnityEngine;
using System;

[Serializable]
public class ScoopPrizeData
{
    public string ItemName;
    public Texture2D DisplaySprite;
    public string ProductCategory;
	public bool IsOutfit;

    [SerializeField]
    LocalisationEnum m_AvailableLocalization;

    [SerializeField]
    LocalisationEnum[] m_AvailableSupportStrings;

    [SerializeField]
    LocalisationEnum m_UnlockedLocalization;

    [SerializeField]
    LocalisationEnum[] m_UnlockedSupportStrings;

    /// <summary>
    /// Returns empty when no LocalisationManager exists. Otherwise the main entry is used as a
    /// format string, and its {0}, {1} and so on are replaced by the support strings in array
    /// order. With no support strings, the text is returned unformatted.
    /// </summary>
    public string AvailableString
    {
        get 
        {
            if(SingletonMonoBehaviour<LocalisationManager>.Instance == null) { return String.Empty; }
            string lString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_AvailableLocalization);

            if(m_AvailableSupportStrings != null && m_AvailableSupportStrings.Length > 0)
            {
                string[] lSupportStrings = new string[m_AvailableSupportStrings.Length];
                for(int i = 0; i < m_AvailableSupportStrings.Length; i++)
                {
                    lSupportStrings[i] = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_AvailableSupportStrings[i]);
                }
                // string.Format throws a FormatException if the text refers to a placeholder index
                // beyond the support array.
                return string.Format(lString, lSupportStrings);
            }

            return lString; 
        }
    }

    /// <summary>
    /// Same lookup as AvailableString, but it uses the unlocked keys.
    /// </summary>
    public string UnlockedString
    {
        get
        {
            if(SingletonMonoBehaviour<LocalisationManager>.Instance == null) { return String.Empty; }
            string lString = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_UnlockedLocalization);

            if(m_UnlockedSupportStrings != null && m_UnlockedSupportStrings.Length > 0)
            {
                string[] lSupportStrings = new string[m_UnlockedSupportStrings.Length];
                for(int i = 0; i < m_UnlockedSupportStrings.Length; i++)
                {
                    lSupportStrings[i] = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_UnlockedSupportStrings[i]);
                }
                return string.Format(lString, lSupportStrings);
            }

            return lString;
        }
    }
}
