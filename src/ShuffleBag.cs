using System.Collections.Generic;
using UnityEngine;

// Hands out the items in a random order, each once, before it starts over.
public class ShuffleBag<T>
{
	private readonly T[] m_Items;
	private readonly List<T> m_Left = new List<T>();

	public ShuffleBag(T[] lItems)
	{
		m_Items = lItems;
	}

	public T Next()
	{
		if (m_Left.Count == 0)
		{
			m_Left.AddRange(m_Items);
		}
		int index = Random.Range(0, m_Left.Count);
		T item = m_Left[index];
		m_Left.RemoveAt(index);
		return item;
	}
}
