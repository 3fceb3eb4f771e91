/*
 * Sets up the web part tests. Create copies this directory's assemblies into a new temporary site
 * and starts an ASP.NET application domain there, returning a proxy to a Host that lives inside
 * it. AddLibrary then fills that domain's in-memory farm, and each Render call runs one request
 * through a page holding the part and returns what it wrote. Site shares one such host and a local
 * feed server with every test. Tests run one at a time because Render changes state they share:
 * the farm build and HttpContext.Current.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Portal.WebControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalleRix.Tests
{
	/// <summary>
	/// Runs the part through a page's lifecycle inside an ASP.NET application domain, as SharePoint does
	/// </summary>
	public class Host : MarshalByRefObject
	{
		// a site whose bin/ holds these assemblies and whose web.config holds the given appSettings
		public static Host Create(string appSettings)
		{
			// A new directory per host, so each application gets its own bin and web.config.
			string dir = Path.Combine(Path.GetTempPath(), "rallerix-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			// ApplicationHost loads Host from the site's bin folder, so every assembly in the test
			// directory, the part's included, has to be copied there first.
			foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
			{
				File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
			}
			// The appSettings text goes in as raw XML; an empty string leaves the element empty.
			File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
			// Host derives from MarshalByRefObject, so this returns a proxy: calls on it run in
			// the new domain, whose static farm is the one the part sees there.
			return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
		}

		// the library "Podcasts" of the root web: three episodes of other media types, a day apart, the second
		// with a quote in its name, a link and a description
		public void AddLibrary()
		{
			// AddWeb replaces any web at the root, and that web has no other lists.
			SPList list = SPSite.AddWeb("/").Lists.Add("Podcasts", SPListTemplateType.DocumentLibrary);
			// Fields.Add stores the XML-encoded display name as the internal name; the item
			// indexer below also finds a field by its display name.
			list.Fields.Add("Media", SPFieldType.URL);
			list.Fields.Add("Rating (0-5)", SPFieldType.Number);
			list.Fields.Add("Link", SPFieldType.Text);
			list.Fields.Add("Description", SPFieldType.Text);
			// The default view has an empty query and keeps insertion order; this view sorts by ID
			// ascending, which is oldest first.
			list.Views.Add("Oldest first", "<OrderBy><FieldRef Name='ID'/></OrderBy>");
			string[] names = { "one.mp3", "two o'clock.flv", "three.wma" };
			for (int i = 0; i < names.Length; i++)
			{
				SPListItem item = list.AddItem(names[i]);
				item["Title"] = "Episode " + names[i].Split('.')[0];
				// Replaces the DateTime.Now that AddItem set, so the order and formatted dates the
				// tests expect stay fixed.
				item["Created"] = new DateTime(2026, 11, 1 + i, 8, 30, 0);
				// Holds a URL and a description split by a comma; the urlcolumn test expects only
				// the URL part to be shown.
				item["Media"] = "http://media.example/" + names[i] + ", Episode";
				item["Rating (0-5)"] = 4.0;
				// The other items leave Link and Description unset, so the indexer returns null
				// for them.
				if (i == 1)
				{
					item["Link"] = "http://127.0.0.1/episodes/two-o'clock";
					item["Description"] = "Questions: <podcast@team.example>";
				}
			}
		}

		// the page's output, with the part's properties given as Name=Value and the editor parts after it when edit is set
		public string Render(string build, string query, string userAgent, string[] properties, bool edit)
		{
			// Sets the static farm build before the part runs; new Version throws if the string is
			// not a version.
			SPFarm.Local.BuildVersion = new Version(build);
			StringWriter output = new StringWriter();
			Request request = new Request(query, output, userAgent);
			HttpContext context = new HttpContext(request);
			// Has to be set before the page runs, because QueryStringFilterWebPart reads the query
			// string through HttpContext.Current.
			HttpContext.Current = context;
			Page page = new Page();
			HtmlHead head = new HtmlHead();
			// The page's own IE=8 meta gives a test something to check the part's IE=10 meta
			// against, which must come first.
			head.Controls.Add(new HtmlMeta { HttpEquiv = "X-UA-Compatible", Content = "IE=8" });
			page.Controls.Add(head);
			SolroLor part = new SolroLor { ID = "Podcast" };
			foreach (string property in properties)
			{
				// Splits only at the first '=', so "Options=playlist=left" sets Options to
				// "playlist=left".
				string[] pair = property.Split(new char[] { '=' }, 2);
				PropertyInfo info = typeof(SolroLor).GetProperty(pair[0]);
				// Converts the text with the invariant culture, so "NbrItems=2" gives the same
				// value under any culture.
				info.SetValue(part, Convert.ChangeType(pair[1], info.PropertyType, CultureInfo.InvariantCulture), null);
			}
			// Connects the filter directly instead of through a WebPartManager; its parameter
			// "feed" lets a query string such as "feed=Podcasts" choose the source.
			part.SetConnectionInterface(new QueryStringFilterWebPart { QueryStringParameterName = "feed" });
			page.Controls.Add(part);
			((IHttpHandler)page).ProcessRequest(context);
			// Flushes the page's response into output before the editor parts are written, so
			// their HTML comes after the page.
			context.Response.Flush();
			if (edit)
			{
				HtmlTextWriter writer = new HtmlTextWriter(output);
				foreach (EditorPart editor in part.CreateEditorParts())
				{
					editor.RenderControl(writer);
				}
			}
			return output.ToString();
		}

		private class Request : SimpleWorkerRequest
		{
			private readonly string userAgent;

			/// <summary>
			/// Requests Default.aspx with the query string given without a leading '?'; the
			/// response goes to output.
			/// </summary>
			public Request(string query, TextWriter output, string userAgent) : base("Default.aspx", query, output)
			{
				this.userAgent = userAgent;
			}

			public override string GetKnownRequestHeader(int index)
			{
				// Answers only the user-agent header itself and leaves every other header to the
				// base request.
				return index == HeaderUserAgent ? userAgent : base.GetKnownRequestHeader(index);
			}
		}
	}

	/// <summary>
	/// The site that the tests share, the browsers they name and the feed they serve
	/// </summary>
	public static class Site
	{
		public const string Chrome = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36";
		public const string Firefox = "Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0";
		public const string SP2019 = "16.0.10337.12109";

		/// <summary>
		/// Static fields initialise in order, so the library is added once, before FeedUrl is set
		/// up and before any test renders.
		/// </summary>
		public static readonly Host Host = CreateWithLibrary();
		// example/feed.xml, served on 127.0.0.1
		public static readonly string FeedUrl = ServeFeed();

		public static string Render(string query, string userAgent, params string[] properties)
		{
			return Host.Render(SP2019, query, userAgent, properties, false);
		}

		// each part stands in the page, in this order
		public static void AssertInOrder(string html, params string[] parts)
		{
			// Each search starts where the last match ended, so matches can't overlap and must
			// come in the given order.
			int at = 0;
			foreach (string part in parts)
			{
				int found = html.IndexOf(part, at, StringComparison.Ordinal);
				Assert.True(found >= 0, "'" + part + "' not found in order in:\n" + html);
				at = found + part.Length;
			}
		}

		private static Host CreateWithLibrary()
		{
			Host host = Host.Create("");
			host.AddLibrary();
			return host;
		}

		private static string ServeFeed()
		{
			// Binding to port 0 gets a free loopback port, which is released so that the
			// HttpListener can claim it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			byte[] feed = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feed.xml"));
			// A background thread, so it doesn't keep the test process alive; it sends the same
			// feed whatever path is requested.
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					context.Response.ContentType = "text/xml";
					context.Response.OutputStream.Write(feed, 0, feed.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return url + "feed.xml";
		}
	}
}
