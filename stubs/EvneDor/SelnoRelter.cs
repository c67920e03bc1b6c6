// Stand-in for the EvneDor (SelnoRel) client SDK's senders: a batch of requests goes to the first endpoint that answers
// (the in-process server stand-in, stubs/Server) as JSON text, and the answers come back on a later frame; a batch that
// found no endpoint hears of it only when it asked to, else it is sent again once an endpoint answers.
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace EvneDor
{
	public class BasicSelnoRelter
	{
		public enum ErrorMode { SILENT, REPORT_ERROR }

		public class Options
		{
			public bool networkErrorAsSelnoRelError;
			public ErrorMode errorMode;
		}

		public delegate void HandleCallbacksDelegate(SelnoRelRequest[] requests);
		public delegate void ResponseReceivedDelegate(SelnoRelRequest[] requests, HandleCallbacksDelegate continueProcessing);

		// Sees each answered batch first and hands on the requests whose callbacks should run.
		public event ResponseReceivedDelegate OnResponseReceivedForRequests;

		public List<string> endPointUrls { get; set; } = new List<string>();

		// The oldest client version the server still serves, from its last answer.
		public string RequiredClientVersion { get; private set; }

		// Batches that no endpoint answered and that did not ask to hear of it: sent again once an endpoint answers.
		readonly List<KeyValuePair<SelnoRelRequest[], Options>> m_Held = new List<KeyValuePair<SelnoRelRequest[], Options>>();

		protected virtual string SessionToken { get { return null; } }

		public void SafelyAddEndpoint(string url)
		{
			if (!string.IsNullOrEmpty(url) && !endPointUrls.Contains(url))
			{
				endPointUrls.Add(url);
			}
		}

		public void Send(SelnoRelRequest request, Options options = null)
		{
			Send(new[] { request }, options);
		}

		public void Send(SelnoRelRequest[] requests, Options options = null)
		{
			options = options ?? new Options();
			var batch = new Dictionary<string, object> { { "Session", SessionToken }, { "Requests", requests } };
			string text = Json.Serialize(EvneDorTools.Plain(batch));
			string reply = null;
			foreach (string url in endPointUrls.ToArray())
			{
				reply = reply ?? Server.Handle(url, text);
			}
			foreach (SelnoRelRequest request in requests)
			{
				request.selnorelResponse = null;
				request.selnorelError = null;
			}
			SelnoRelDispatcher.Later(() => Deliver(requests, reply, options));
			if (reply != null && m_Held.Count > 0)
			{
				var held = m_Held.ToArray();
				m_Held.Clear();
				foreach (KeyValuePair<SelnoRelRequest[], Options> waiting in held)
				{
					Send(waiting.Key, waiting.Value);
				}
			}
		}

		void Deliver(SelnoRelRequest[] requests, string reply, Options options)
		{
			var answer = Json.Deserialize(reply ?? "") as Dictionary<string, object>;
			List<object> answers = SafeDeserialisation.GetValueOrDefault<List<object>>(answer, "Responses");
			if (answer != null)
			{
				RequiredClientVersion = SafeDeserialisation.GetValueOrDefault<string>(answer, "RequiredClientVersion");
			}
			for (int i = 0; i < requests.Length; i++)
			{
				if (answers == null)
				{
					if (options.networkErrorAsSelnoRelError)
					{
						requests[i].selnorelError = new SelnorelNetworkAccessError { message = "No endpoint could be reached." };
					}
					continue;
				}
				object result = i < answers.Count ? answers[i].ConvertObject() : null;
				requests[i].selnorelResponse = result as SelnoRelResponse;
				requests[i].selnorelError = result as SelnoRelError ?? (result is SelnoRelResponse ? null : new SelnoRelError { message = "Unreadable answer." });
			}
			// The linked monitors see a batch that found no endpoint; unless it asked to hear of that, it waits to be sent again.
			bool hold = answers == null && !options.networkErrorAsSelnoRelError;
			HandleCallbacksDelegate complete = done =>
			{
				if (hold)
				{
					m_Held.Add(new KeyValuePair<SelnoRelRequest[], Options>(done, options));
				}
				else
				{
					Complete(done, options);
				}
			};
			if (OnResponseReceivedForRequests != null)
			{
				OnResponseReceivedForRequests(requests, complete);
			}
			else
			{
				complete(requests);
			}
		}

		static void Complete(SelnoRelRequest[] requests, Options options)
		{
			foreach (SelnoRelRequest request in requests)
			{
				if (options.errorMode == ErrorMode.REPORT_ERROR && request.selnorelError != null)
				{
					Debug.LogError("[SelnoRel] " + request.GetType().Name + ": " + request.selnorelError.GetType().Name + " " + request.selnorelError.message);
				}
				try
				{
					request.selnorelRequestCompleteCallback?.Invoke(request);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	// Sends with the session a sign-in gave (AnonymousSignInResponse.Session); null asks for a new sign-in.
	public class AuthenticatedSelnoRelter : BasicSelnoRelter
	{
		public string Session;

		protected override string SessionToken { get { return Session; } }
	}

	// Runs the deliveries on the engine loop, each on a frame after the one it was queued in.
	internal class SelnoRelDispatcher : MonoBehaviour
	{
		static SelnoRelDispatcher s_Instance;
		readonly List<KeyValuePair<int, Action>> m_Queue = new List<KeyValuePair<int, Action>>();

		internal static void Later(Action action)
		{
			if (s_Instance == null)
			{
				var go = new GameObject("SelnoRel");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<SelnoRelDispatcher>();
			}
			s_Instance.m_Queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		void Update()
		{
			List<KeyValuePair<int, Action>> due = m_Queue.FindAll(p => p.Key < Time.frameCount);
			m_Queue.RemoveAll(p => p.Key < Time.frameCount);
			foreach (KeyValuePair<int, Action> p in due)
			{
				p.Value();
			}
		}
	}
}
