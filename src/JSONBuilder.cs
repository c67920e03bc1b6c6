using System.Globalization;
using System.Text;
using UnityEngine;

//! Writes JSON text piece by piece, into a reused buffer
public class JSONBuilder
{
	readonly StringBuilder m_Text;
	bool m_NeedsComma;

	public JSONBuilder(int pCapacity)
	{
		m_Text = new StringBuilder(pCapacity);
	}

	public void Clear()
	{
		m_Text.Length = 0;
		m_NeedsComma = false;
	}

	public void BeginObject()
	{
		Separate();
		m_Text.Append('{');
		m_NeedsComma = false;
	}

	public void EndObject()
	{
		m_Text.Append('}');
		m_NeedsComma = true;
	}

	public void AppendValue(string pName, string pValue)
	{
		Name(pName);
		Quote(pValue);
	}

	public void AppendValue(string pName, float pValue)
	{
		Name(pName);
		m_Text.Append(pValue.ToString("R", CultureInfo.InvariantCulture));
	}

	public void AppendValue(string pName, Vector3 pValue)
	{
		Name(pName);
		m_Text.Append('[').Append(pValue.x.ToString("R", CultureInfo.InvariantCulture)).Append(',');
		m_Text.Append(pValue.y.ToString("R", CultureInfo.InvariantCulture)).Append(',');
		m_Text.Append(pValue.z.ToString("R", CultureInfo.InvariantCulture)).Append(']');
	}

	public override string ToString()
	{
		return m_Text.ToString();
	}

	void Separate()
	{
		if (m_NeedsComma)
		{
			m_Text.Append(',');
		}
		m_NeedsComma = true;
	}

	void Name(string pName)
	{
		Separate();
		Quote(pName);
		m_Text.Append(':');
	}

	void Quote(string pText)
	{
		if (pText == null)
		{
			m_Text.Append("null");
			return;
		}
		m_Text.Append('"');
		foreach (char c in pText)
		{
			if (c == '"' || c == '\\')
			{
				m_Text.Append('\\').Append(c);
			}
			else if (c < ' ')
			{
				m_Text.Append("\\u").Append(((int)c).ToString("x4"));
			}
			else
			{
				m_Text.Append(c);
			}
		}
		m_Text.Append('"');
	}
}
