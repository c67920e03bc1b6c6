using System.Text;
using UnityEngine;

//! The daily word on its labels: the word, and the letters collected with gaps for the others.
public class DailyWordDisplay : MonoBehaviour
{
	public UILabel m_Word;
	public UILabel m_Collected;

	public void SetWord(string lWord, bool[] lProgress, bool lAnimate, float lDelay = 0f)
	{
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < lWord.Length; i++)
		{
			text.Append(i < lProgress.Length && lProgress[i] ? lWord[i] : '_');
		}
		m_Word.text = lWord;
		m_Collected.text = text.ToString();
	}
}
