// Stand-in for IIS (Debian's xsp4 fails to load under Mono 6.8: its TLS types are gone from
// Mono.Security): serves one ASP.NET application folder, with its bin/, on 127.0.0.1 through
// HttpListener and ASP.NET's own runtime (ApplicationHost), in an application domain of its own.
//   WebHost.exe FOLDER PORT
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WebHostStandIn
{
	public class WebHost : MarshalByRefObject
	{
		public static void Main(string[] args)
		{
			string root = Path.GetFullPath(args[0]);
			// ApplicationHost loads the host type in the application's domain, from its bin/.
			File.Copy(typeof(WebHost).Assembly.Location, Path.Combine(root, "bin", Path.GetFileName(typeof(WebHost).Assembly.Location)), true);
			WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
			host.Run("http://127.0.0.1:" + args[1] + "/");
		}

		public void Run(string prefix)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Serving " + HttpRuntime.AppDomainAppPath + " on " + prefix);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					context.Response.Abort();
				}
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>Hands one HttpListener request to ASP.NET and its answer back, body included.</summary>
	class ListenerWorkerRequest : SimpleWorkerRequest
	{
		readonly HttpListenerContext context;
		readonly byte[] body;

		public ListenerWorkerRequest(HttpListenerContext context)
			: base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), null)
		{
			this.context = context;
			MemoryStream data = new MemoryStream();
			context.Request.InputStream.CopyTo(data);
			body = data.ToArray();
		}

		public override string GetHttpVerbName() { return context.Request.HttpMethod; }
		public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
		public override string GetRawUrl() { return context.Request.RawUrl; }
		public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
		public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
		public override byte[] GetPreloadedEntityBody() { return body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }

		public override string GetKnownRequestHeader(int index)
		{
			return context.Request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return context.Request.Headers[name];
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			context.Response.StatusCode = statusCode;
			context.Response.StatusDescription = statusDescription;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			if (name == "Content-Length")
				return;
			context.Response.Headers[name] = value;
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			context.Response.OutputStream.Write(data, 0, length);
		}

		public override void FlushResponse(bool finalFlush)
		{
			context.Response.OutputStream.Flush();
		}

		public override void EndOfRequest()
		{
			context.Response.Close();
		}
	}
}
