// Stand-in for UnityEngine.WWW: a local file (a path or a file:// address) is read at once; any other address
// fails, as there is no network here.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url)
		{
			this.url = url;
			string path = url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring(7) : url;
			if (!url.Contains("://") || url.StartsWith("file://", StringComparison.Ordinal))
			{
				if (File.Exists(path))
				{
					bytes = File.ReadAllBytes(path);
					return;
				}
				error = "File not found: " + path;
				return;
			}
			error = "No network: " + url;
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public override bool keepWaiting { get { return false; } }
		public Texture2D textureNonReadable { get { return new Texture2D(); } }

		public void LoadImageIntoTexture(Texture2D texture) { }
		public void Dispose() { }
	}
}
