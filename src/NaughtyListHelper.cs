/*
 * Loads a newline-separated list of reserved words from streaming assets at startup and checks
 * entered names against it. Matching is case-insensitive, first on the whole trimmed value and
 * then on each space-separated word.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class NaughtyListHelper : SingletonMonoBehaviour<NaughtyListHelper>
{
    // Prevents certain reserved words from being used in entered names
    private List<string> m_NaughtyList;

    public override void Awake()
    {
        base.Awake();
        StartCoroutine(_LoadNaughtyList());
    }

    /// <summary>
    /// Loads asynchronously; until it finishes, or if it fails, m_NaughtyList stays null and
    /// CheckForNaughtyWords throws.
    /// </summary>
    private IEnumerator _LoadNaughtyList()
    {

        WWW lData = new WWW(Application.streamingAssetsPath + "/NaughtyList.txt");
        yield return lData;

        if (string.IsNullOrEmpty(lData.error))
        {
           _ProcessNaughtyList(lData.text);
        }
        else
        {
            Debug.LogError("Error reading naughty list: " + lData.error);
        }
    }

    private void _ProcessNaughtyList(string lLoadedText)
    {
        // Stripping '\r' lets entries from a file saved with Windows line endings match.
        m_NaughtyList = new List<string>(lLoadedText.Split('\n'));
        for (int iName = 0; iName < m_NaughtyList.Count; iName++)
        {
            m_NaughtyList[iName] = m_NaughtyList[iName].Replace("\r" ,string.Empty);    
        }
    }

    /// <summary>
    /// True only when a non-empty entry matches; an empty entry, such as one left by a trailing
    /// newline, never counts.
    /// </summary>
    public bool IsOnNaughtyList(string lValue)
    {
        return !string.IsNullOrEmpty((CheckForNaughtyWords(lValue)));
    }

    public string CheckForNaughtyWords(string lValue)
    {
        if (m_NaughtyList == null)
        {
            throw new Exception("NaughtyList does not exist, something has gone terribly wrong here.");
        }

        lValue = lValue.Trim();

        //Check for naughty name
        for (int iName = 0; iName < m_NaughtyList.Count; iName++)
        {
            if (lValue.Equals(m_NaughtyList[iName], StringComparison.OrdinalIgnoreCase))
            {
                return m_NaughtyList[iName];
            }
        }

        // Check each space-separated word on its own
        if (lValue.Contains(" "))
        {
            // Each word is checked recursively with the same rules. For example, "Good Bad" misses
            // as a whole, then "Good" and "Bad" are checked in turn, and the first listed one is
            // returned.
            string[] lWords = lValue.Split(' ');
            for (int i = 0; i < lWords.Length; i++)
            {
                string lNaughty = CheckForNaughtyWords(lWords[i]);
                if (!string.IsNullOrEmpty(lNaughty))
                {
                    return lNaughty;
                }
            }
        }

        return null;
    }
}
