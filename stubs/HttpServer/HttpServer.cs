// Stands in for the "C# WebServer" library (HttpServer.dll, namespaces HttpServer, HttpServer.HttpModules,
// HttpServer.Sessions), which is not available here: a small replacement on System.Net.HttpListener
// with only the members the Query plugin and the SOAP library (QuaravelSoap) call.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using HttpServer.HttpModules;

namespace HttpServer
{
	/// <summary>
	/// Hands each request to the added modules in order until one handles it; answers 404 when none does.
	/// </summary>
	public class HttpServer
	{
		private readonly List<HttpModule> m_Modules = new List<HttpModule>();
		private HttpListener m_Listener;

		public string ServerName { get; set; }

		public void Add(HttpModule module)
		{
			m_Modules.Add(module);
		}

		/// <summary>
		/// Listens on all addresses when address is null or Any; throws when the port cannot be bound.
		/// </summary>
		public void Start(IPAddress address, int port)
		{
			string host = address == null || address.Equals(IPAddress.Any) ? "*" : address.ToString();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://" + host + ":" + port + "/");
			listener.Start();
			m_Listener = listener;
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start(listener);
		}

		public void Stop()
		{
			HttpListener listener = m_Listener;
			m_Listener = null;
			if (listener != null)
				listener.Close();
		}

		private void Listen(object state)
		{
			HttpListener listener = (HttpListener)state;
			while (listener.IsListening)
			{
				try
				{
					ThreadPool.QueueUserWorkItem(Handle, listener.GetContext());
				}
				catch
				{
					return;
				}
			}
		}

		private void Handle(object state)
		{
			HttpListenerContext context = (HttpListenerContext)state;
			HttpResponse response = new HttpResponse(context.Response);
			try
			{
				HttpRequest request = new HttpRequest(context.Request);
				bool handled = false;
				foreach (HttpModule module in m_Modules)
				{
					if (module.Process(request, response, null))
					{
						handled = true;
						break;
					}
				}
				if (!handled)
					response.Status = HttpStatusCode.NotFound;
			}
			catch
			{
				response.Status = HttpStatusCode.InternalServerError;
			}
			response.Send();
		}
	}

	public interface IHttpRequest
	{
		Uri Uri { get; }
		/// <summary>The path without the query string, e.g. "/3".</summary>
		string UriPath { get; }
		NameValueCollection Headers { get; }
		/// <summary>Form["__xml__"] holds the raw request body.</summary>
		HttpForm Form { get; }
	}

	public interface IHttpResponse
	{
		/// <summary>Buffered; sent with Send().</summary>
		Stream Body { get; }
		string ContentType { get; set; }
		HttpStatusCode Status { get; set; }
		void AddHeader(string name, string value);
		/// <summary>Sends status, headers and body; later calls do nothing.</summary>
		void Send();
	}

	public class HttpInputItem
	{
		public static readonly HttpInputItem Empty = new HttpInputItem(null);

		public HttpInputItem(string value)
		{
			Value = value;
		}

		public string Value { get; private set; }
	}

	public class HttpForm
	{
		private readonly Dictionary<string, HttpInputItem> m_Items = new Dictionary<string, HttpInputItem>();

		public void Add(string name, string value)
		{
			m_Items[name] = new HttpInputItem(value);
		}

		/// <summary>Never null: an absent item is HttpInputItem.Empty.</summary>
		public HttpInputItem this[string name]
		{
			get
			{
				HttpInputItem item;
				return m_Items.TryGetValue(name, out item) ? item : HttpInputItem.Empty;
			}
		}
	}

	internal class HttpRequest : IHttpRequest
	{
		private readonly HttpListenerRequest m_Request;
		private readonly HttpForm m_Form = new HttpForm();

		public HttpRequest(HttpListenerRequest request)
		{
			m_Request = request;
			if (request.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					m_Form.Add("__xml__", reader.ReadToEnd());
			}
		}

		public Uri Uri { get { return m_Request.Url; } }
		public string UriPath { get { return m_Request.Url.AbsolutePath; } }
		public NameValueCollection Headers { get { return m_Request.Headers; } }
		public HttpForm Form { get { return m_Form; } }
	}

	internal class HttpResponse : IHttpResponse
	{
		private readonly HttpListenerResponse m_Response;
		private readonly MemoryStream m_Body = new MemoryStream();
		private bool m_Sent;

		public HttpResponse(HttpListenerResponse response)
		{
			m_Response = response;
			ContentType = "text/html";
			Status = HttpStatusCode.OK;
		}

		public Stream Body { get { return m_Body; } }
		public string ContentType { get; set; }
		public HttpStatusCode Status { get; set; }

		public void AddHeader(string name, string value)
		{
			m_Response.AddHeader(name, value);
		}

		public void Send()
		{
			if (m_Sent)
				return;
			m_Sent = true;
			try
			{
				m_Response.StatusCode = (int)Status;
				m_Response.ContentType = ContentType;
				m_Response.ContentLength64 = m_Body.Length;
				m_Response.OutputStream.Write(m_Body.GetBuffer(), 0, (int)m_Body.Length);
				m_Response.Close();
			}
			catch (Exception)
			{
				// the client went away or the listener was stopped
			}
		}
	}
}

namespace HttpServer.HttpModules
{
	public abstract class HttpModule
	{
		/// <summary>Returns true when the module handled the request.</summary>
		public abstract bool Process(IHttpRequest request, IHttpResponse response, Sessions.IHttpSession session);
	}
}

namespace HttpServer.Sessions
{
	/// <summary>No member is used; the server passes null.</summary>
	public interface IHttpSession
	{
	}
}
