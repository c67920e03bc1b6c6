using System.Text;
using UnityEngine;

//! The daily word on a label: the letters collected shown, the others as gaps.
public class DailyWordDisplay : MonoBehaviour
{
	public UILabel m_Word;

	public void SetWord(string lWord, bool[] lProgress, bool lAnimate, float lDelay = 0f)
	{
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < lWord.Length; i++)
		{
			text.Append(i < lProgress.Length && lProgress[i] ? lWord[i] : '_');
		}
		m_Word.text = text.ToString();
	}
}
