// Stand-in for SharePoint's query-string filter web part: the provider side of a field connection.
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.Portal.WebControls
{
	/// <summary>
	/// Hands on the value of a named query-string parameter of the current request
	/// </summary>
	public class QueryStringFilterWebPart : IWebPartField
	{
		public string QueryStringParameterName { get; set; }

		public PropertyDescriptor Schema
		{
			get { return null; }
		}

		public void GetFieldValue(FieldCallback callback)
		{
			callback(HttpContext.Current.Request.QueryString[QueryStringParameterName]);
		}
	}
}
