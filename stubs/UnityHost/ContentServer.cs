// Stand-in for the content and model servers: serves http://HOST/PATH?QUERY from the file
// <folder>/HOST/PATH?QUERY (404 when there is none) to the requests that reach it as HttpClient's
// proxy, on a free port of this machine. Without a folder nothing listens on that port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class ContentServer
{
	public readonly int Port;
	private HttpListener listener;

	public ContentServer (string folder)
	{
		TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
		probe.Start ();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop ();
		if (folder == null)
			return;
		folder = Path.GetFullPath (folder);
		listener = new HttpListener ();
		// A wildcard host, so that requests for any host (content.example, models.example) arrive.
		listener.Prefixes.Add ("http://*:" + Port + "/");
		listener.Start ();
		Task.Run (async () => {
			while (listener.IsListening)
			{
				HttpListenerContext context = await listener.GetContextAsync ();
				_ = Task.Run (() => Answer (folder, context));
			}
		});
	}

	private static async Task Answer (string folder, HttpListenerContext context)
	{
		Uri url = context.Request.Url;
		string path = Path.Combine (folder, url.Host + Uri.UnescapeDataString (url.PathAndQuery));
		if (File.Exists (path))
		{
			byte[] bytes = File.ReadAllBytes (path);
			context.Response.ContentLength64 = bytes.Length;
			await context.Response.OutputStream.WriteAsync (bytes, 0, bytes.Length);
		}
		else
		{
			context.Response.StatusCode = 404;
		}
		context.Response.Close ();
	}

	public void Stop ()
	{
		if (listener != null)
			listener.Close ();
	}
}
