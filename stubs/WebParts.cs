// Stand-in for the parts of the ASP.NET web-part framework that Mono's System.Web lacks or leaves
// unimplemented; compiled into RalleRix.dll, where these types win over Mono's.
extern alias monoweb;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.WebControls.WebParts
{
	/// <summary>
	/// Mono's WebPart, with the editor parts hook and a Direction that doesn't throw
	/// </summary>
	public abstract class WebPart : monoweb::System.Web.UI.WebControls.WebParts.WebPart
	{
		public virtual EditorPartCollection CreateEditorParts()
		{
			return EditorPartCollection.Empty;
		}

		public override ContentDirection Direction
		{
			get { return ContentDirection.NotSet; }
		}
	}

	/// <summary>
	/// The page's web part manager: it registers itself on the page it sits in
	/// </summary>
	public class WebPartManager : Control
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.Items[typeof(WebPartManager)] = this;
		}

		public static WebPartManager GetCurrentWebPartManager(Page page)
		{
			return page.Items[typeof(WebPartManager)] as WebPartManager;
		}
	}

	/// <summary>
	/// Marks a connection point that consumes a provider's interface
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ConnectionConsumerAttribute : Attribute
	{
		public ConnectionConsumerAttribute(string displayName)
		{
		}
	}
}
