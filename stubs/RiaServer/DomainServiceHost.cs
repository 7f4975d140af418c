// Stand-in for the RIA Services hosting in IIS/ASP.NET (System.ServiceModel.DomainServices.Hosting):
// a small HttpListener host that serves a domain service's query methods as
// GET {base}{Service-Full-Name}.svc/{QueryMethod}, answering the entities as XML.
namespace System.ServiceModel.DomainServices.Hosting
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.ServiceModel.DomainServices.Server;
	using System.Text;
	using System.Threading;
	using System.Xml.Linq;

	public class DomainServiceHost
	{
		private readonly Type domainServiceType;
		private readonly string servicePath;
		private readonly HttpListener listener = new HttpListener();

		public DomainServiceHost(Type domainServiceType, params Uri[] baseAddresses)
		{
			this.domainServiceType = domainServiceType;
			this.servicePath = baseAddresses[0].AbsolutePath + domainServiceType.FullName.Replace('.', '-') + ".svc/";
			foreach (var address in baseAddresses)
				this.listener.Prefixes.Add(address.ToString());
		}

		public void Open()
		{
			this.listener.Start();
			new Thread(this.Listen) { IsBackground = true }.Start();
		}

		public void Close() => this.listener.Close();

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = this.listener.GetContext();
				}
				catch (Exception)
				{
					return; // closed
				}
				ThreadPool.QueueUserWorkItem(_ => this.Answer(context));
			}
		}

		/// <summary>
		/// 200 with the query's entities, 404 for an unknown service or query, 500 with the message
		/// of a failing query.
		/// </summary>
		private void Answer(HttpListenerContext context)
		{
			var response = context.Response;
			var path = context.Request.Url.AbsolutePath;
			var method = path.StartsWith(this.servicePath) ? this.domainServiceType.GetMethod(path.Substring(this.servicePath.Length), Type.EmptyTypes) : null;
			string body;
			if (method == null || !typeof(IEnumerable).IsAssignableFrom(method.ReturnType))
			{
				response.StatusCode = 404;
				body = "No query " + path;
			}
			else
			{
				try
				{
					using (var service = (DomainService)Activator.CreateInstance(this.domainServiceType))
						body = ToXml((IEnumerable)method.Invoke(service, null));
					response.ContentType = "text/xml";
				}
				catch (Exception e)
				{
					response.StatusCode = 500;
					body = (e is TargetInvocationException ? e.InnerException : e).Message;
				}
			}
			var bytes = Encoding.UTF8.GetBytes(body);
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// <summary>
		/// The results, then the entities in their DataMember collections (what the query included),
		/// each as an element named by its type holding its DataMember scalar properties.
		/// </summary>
		private static string ToXml(IEnumerable results)
		{
			var entities = results.Cast<object>().ToList();
			var included = entities.SelectMany(e => DataMembers(e).Where(p => p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
				.SelectMany(p => ((IEnumerable)p.GetValue(e)).Cast<object>()));
			var root = new XElement("QueryResult", entities.Concat(included).Distinct().Select(e => new XElement(e.GetType().Name,
				DataMembers(e).Where(p => Type.GetTypeCode(p.PropertyType) != TypeCode.Object).Select(p => new XElement(p.Name, p.GetValue(e))))));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		private static IEnumerable<PropertyInfo> DataMembers(object entity) => entity.GetType().GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute)));
	}
}
