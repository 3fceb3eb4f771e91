// Stand-in for the SharePoint server that hosts the web part: one farm whose webs, lists, fields,
// views and items live in memory. It holds only what the part calls and what a host needs to fill it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
	/// <summary>
	/// The farm, with the build of SharePoint it runs
	/// </summary>
	public class SPFarm
	{
		public static readonly SPFarm Local = new SPFarm();

		// SharePoint 2019 unless a host sets another build
		public Version BuildVersion = new Version(16, 0, 10337, 12109);
	}
}

namespace Microsoft.SharePoint
{
	/// <summary>
	/// The site collection of a URL; the farm's webs are held by server-relative URL
	/// </summary>
	public class SPSite : IDisposable
	{
		private static readonly Dictionary<string, SPWeb> webs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);
		private readonly string webUrl;

		public SPSite(string requestUrl)
		{
			webUrl = ServerRelative(new Uri(requestUrl).AbsolutePath);
		}

		public SPWeb OpenWeb()
		{
			SPWeb web;
			if (!webs.TryGetValue(webUrl, out web))
			{
				throw new FileNotFoundException("There is no Web named \"" + webUrl + "\".");
			}
			return web;
		}

		// adds an empty web at a server-relative URL, in place of any web there
		public static SPWeb AddWeb(string serverRelativeUrl)
		{
			SPWeb web = new SPWeb(ServerRelative(serverRelativeUrl));
			webs[web.ServerRelativeUrl] = web;
			return web;
		}

		// nothing to release: the farm lives in memory
		public void Dispose()
		{
		}

		private static string ServerRelative(string path)
		{
			return "/" + path.Trim('/');
		}
	}

	public class SPWeb : IDisposable
	{
		public readonly string ServerRelativeUrl;
		public readonly SPListCollection Lists;

		internal SPWeb(string serverRelativeUrl)
		{
			ServerRelativeUrl = serverRelativeUrl;
			Lists = new SPListCollection(this);
		}

		public void Dispose()
		{
		}
	}

	public enum SPListTemplateType
	{
		DocumentLibrary = 101
	}

	public class SPListCollection
	{
		private readonly SPWeb web;
		private readonly List<SPList> lists = new List<SPList>();

		internal SPListCollection(SPWeb web)
		{
			this.web = web;
		}

		public SPList this[string title]
		{
			get
			{
				SPList list = lists.Find(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
				if (list == null)
				{
					throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.ServerRelativeUrl + "'.");
				}
				return list;
			}
		}

		public SPList Add(string title, SPListTemplateType templateType)
		{
			SPList list = new SPList(web.ServerRelativeUrl.TrimEnd('/') + "/" + title, title, templateType);
			lists.Add(list);
			return list;
		}
	}

	/// <summary>
	/// A list or library: every item is a file in its folder, with an ID, a title and its creation date
	/// </summary>
	public class SPList
	{
		public readonly string Title;
		public readonly SPListTemplateType BaseTemplate;
		public readonly SPFieldCollection Fields = new SPFieldCollection();
		public readonly SPViewCollection Views = new SPViewCollection();
		public readonly SPView DefaultView;
		private readonly string folderUrl;
		private readonly List<SPListItem> items = new List<SPListItem>();

		internal SPList(string folderUrl, string title, SPListTemplateType templateType)
		{
			this.folderUrl = folderUrl;
			Title = title;
			BaseTemplate = templateType;
			Fields.Add(new SPField("ID", "ID", SPFieldType.Counter, false));
			Fields.Add(new SPField("Title", "Title", SPFieldType.Text, false));
			Fields.Add(new SPField("Created", "Created", SPFieldType.DateTime, false));
			Fields.Add(new SPField("FileLeafRef", "Name", SPFieldType.File, false));
			Fields.Add(new SPField("FileRef", "URL Path", SPFieldType.Text, true));
			DefaultView = Views.Add("All Items", "");
		}

		// adds the item whose file has that name, created now
		public SPListItem AddItem(string fileName)
		{
			SPListItem item = new SPListItem(Fields);
			item["ID"] = items.Count + 1;
			item["Created"] = DateTime.Now;
			item["FileLeafRef"] = fileName;
			item["FileRef"] = folderUrl + "/" + fileName;
			items.Add(item);
			return item;
		}

		// the items in the order of the query's first OrderBy field, else in the order they were added
		public SPListItemCollection GetItems(SPQuery query)
		{
			IEnumerable<SPListItem> result = items;
			XElement orderBy = XElement.Parse("<Query>" + query.Query + "</Query>").Element("OrderBy");
			XElement fieldRef = orderBy == null ? null : orderBy.Element("FieldRef");
			if (fieldRef != null)
			{
				string name = (string)fieldRef.Attribute("Name");
				result = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase)
					? result.OrderByDescending(i => i[name]) : result.OrderBy(i => i[name]);
			}
			return new SPListItemCollection(result.ToList());
		}

		public SPListItemCollection GetItems(SPView view)
		{
			return GetItems(new SPQuery { Query = view.Query });
		}
	}

	public class SPQuery
	{
		public string Query = "";
	}

	public class SPView
	{
		public readonly string Title;
		public readonly string Query;

		internal SPView(string title, string query)
		{
			Title = title;
			Query = query;
		}
	}

	public class SPViewCollection
	{
		private readonly List<SPView> views = new List<SPView>();

		public SPView this[string title]
		{
			get
			{
				SPView view = views.Find(v => v.Title == title);
				if (view == null)
				{
					throw new ArgumentException("Value does not fall within the expected range.");
				}
				return view;
			}
		}

		// adds a view of the list's items in the CAML query's order
		public SPView Add(string title, string query)
		{
			SPView view = new SPView(title, query);
			views.Add(view);
			return view;
		}
	}

	public enum SPFieldType
	{
		Text,
		DateTime,
		Counter,
		Number,
		URL,
		Image,
		File
	}

	public class SPField
	{
		public readonly string InternalName;
		public readonly string Title;
		public readonly SPFieldType Type;
		public readonly bool Hidden;

		internal SPField(string internalName, string title, SPFieldType type, bool hidden)
		{
			InternalName = internalName;
			Title = title;
			Type = type;
			Hidden = hidden;
		}

		public Type FieldValueType
		{
			get
			{
				switch (Type)
				{
					case SPFieldType.DateTime:
						return typeof(DateTime);
					case SPFieldType.Counter:
						return typeof(int);
					case SPFieldType.Number:
						return typeof(double);
					default:
						return typeof(string);
				}
			}
		}
	}

	public class SPFieldCollection : IEnumerable
	{
		private readonly List<SPField> fields = new List<SPField>();

		// adds a visible field; its internal name is the display name encoded as XML names are
		public string Add(string displayName, SPFieldType type)
		{
			SPField field = new SPField(XmlConvert.EncodeName(displayName), displayName, type, false);
			fields.Add(field);
			return field.InternalName;
		}

		internal void Add(SPField field)
		{
			fields.Add(field);
		}

		public SPField this[string displayName]
		{
			get
			{
				SPField field = fields.Find(f => f.Title == displayName);
				if (field == null)
				{
					throw new ArgumentException("Field '" + displayName + "' does not exist.");
				}
				return field;
			}
		}

		public bool ContainsField(string name)
		{
			return Find(name) != null;
		}

		public SPField GetFieldByInternalName(string internalName)
		{
			SPField field = fields.Find(f => f.InternalName == internalName);
			if (field == null)
			{
				throw new ArgumentException("Field '" + internalName + "' does not exist.");
			}
			return field;
		}

		// by internal or display name
		internal SPField Find(string name)
		{
			return fields.Find(f => f.InternalName == name) ?? fields.Find(f => f.Title == name);
		}

		public IEnumerator GetEnumerator()
		{
			return fields.GetEnumerator();
		}
	}

	public class SPListItem
	{
		public readonly SPFieldCollection Fields;
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal SPListItem(SPFieldCollection fields)
		{
			Fields = fields;
		}

		// the stored value of a field, by display or internal name
		public object this[string name]
		{
			get
			{
				object value;
				values.TryGetValue(Field(name).InternalName, out value);
				return value;
			}
			set { values[Field(name).InternalName] = value; }
		}

		public int ID
		{
			get { return (int)this["ID"]; }
		}

		public string Title
		{
			get { return (string)this["Title"]; }
		}

		public string Name
		{
			get { return (string)this["FileLeafRef"]; }
		}

		private SPField Field(string name)
		{
			SPField field = Fields.Find(name);
			if (field == null)
			{
				throw new ArgumentException("Value does not fall within the expected range.");
			}
			return field;
		}
	}

	public class SPListItemCollection : IEnumerable
	{
		private readonly List<SPListItem> items;

		internal SPListItemCollection(List<SPListItem> items)
		{
			this.items = items;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
