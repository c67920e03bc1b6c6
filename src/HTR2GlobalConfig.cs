using System.Collections.Generic;
using EvneDor.GenericConfiguration.Core;
using UnityEngine;

//! The game's settings that the server may change without a new version (its generic configuration), read once at
//! the start; a setting the server does not send is null, and the caller keeps its own default.
public class HTR2GlobalConfig : SingletonMonoBehaviour<HTR2GlobalConfig>
{
	private Dictionary<string, object> m_Elements = new Dictionary<string, object>();

	public int? Day1SkateboardQuantity
	{
		get
		{
			object value;
			return m_Elements.TryGetValue("Day1SkateboardQuantity", out value) ? System.Convert.ToInt32(value) : (int?)null;
		}
	}

	private void Start()
	{
		GetGenericConfiguration request = new GetGenericConfiguration();
		request.selnorelRequestCompleteCallback = answer =>
		{
			GetGenericConfigurationResponse response = answer.selnorelResponse as GetGenericConfigurationResponse;
			if (response != null && response.Elements != null)
			{
				m_Elements = response.Elements;
			}
		};
		GameController.Instance.selnoRelter.Send(request);
	}
}
