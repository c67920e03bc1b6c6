using UnityEngine;

//! A currency counter of the menus: the label shows the amount kept in User's settings under the currency's name,
//! as it changes; its "+" button asks for more.
public class CurrencyContainerBase : MonoBehaviour
{
	[SerializeField] private string m_Currency;
	public UILabel m_Label;

	protected virtual string m_CurrencyName
	{
		get { return m_Currency; }
	}

	public virtual void AddCoinsCallback()
	{
	}

	private void Update()
	{
		int amount;
		User.Instance.GetSetting(m_CurrencyName, out amount);
		string text = amount.ToString();
		if (m_Label.text != text)
		{
			m_Label.text = text;
		}
	}
}
