// Stand-in for the Unity engine (UnityEngine): WWW downloads and asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Fetches http URLs with HttpClient (through HttpClient.DefaultProxy) and file:// URLs from
	// disk, in the background.
	public class WWW
	{
		public readonly string url;
		public byte[] bytes = new byte[0];
		public string error;
		private volatile bool done;
		private long received, length;

		public WWW (string url)
		{
			this.url = url;
			Task.Run (Fetch);
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : length > 0 ? (float)Interlocked.Read (ref received) / length : 0f; } }
		public string text { get { return Encoding.UTF8.GetString (bytes); } }

		// A stand-in bundle file is a text naming the assets it holds, one a line.
		public AssetBundle assetBundle
		{
			get { return error == null && bytes.Length > 0 ? new AssetBundle (text.Split ('\n').Select (s => s.Trim ()).ToList ()) : null; }
		}

		private async Task Fetch ()
		{
			try
			{
				if (url.StartsWith ("file://"))
				{
					bytes = File.ReadAllBytes (url.Substring (7));
				}
				else
				{
					using (HttpClient client = new HttpClient ())
					using (HttpResponseMessage response = await client.GetAsync (url, HttpCompletionOption.ResponseHeadersRead))
					{
						if (!response.IsSuccessStatusCode)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
						else
						{
							length = response.Content.Headers.ContentLength ?? 0;
							MemoryStream data = new MemoryStream ();
							Stream stream = await response.Content.ReadAsStreamAsync ();
							byte[] buffer = new byte[65536];
							int n;
							while ((n = await stream.ReadAsync (buffer, 0, buffer.Length)) > 0)
							{
								data.Write (buffer, 0, n);
								Interlocked.Add (ref received, n);
							}
							bytes = data.ToArray ();
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done = true;
		}
	}

	public class AssetBundle
	{
		private List<string> assetNames;
		private List<GameObject> loaded = new List<GameObject> ();

		internal AssetBundle (List<string> assetNames)
		{
			this.assetNames = assetNames;
		}

		// A new object of a listed name; it is an asset, not an object of the scene.
		public T LoadAsset<T> (string name) where T : Object
		{
			if (!assetNames.Contains (name))
				return null;
			GameObject asset = new GameObject (name);
			Player.objects.Remove (asset);
			loaded.Add (asset);
			return asset as T;
		}

		public void Unload (bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				loaded.ForEach (asset => asset.Kill ());
		}
	}
}
