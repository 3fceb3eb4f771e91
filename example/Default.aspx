<%@ Page Language="C#" %>
<%@ Register TagPrefix="rx" Namespace="RalleRix" Assembly="RalleRix" %>
<%@ Import Namespace="RalleRix" %>
<%@ Import Namespace="Microsoft.SharePoint.Portal.WebControls" %>
<script runat="server">
	// SharePoint's part: personalization, the filter connection and the editor parts
	protected void Page_Load(object sender, EventArgs e)
	{
		foreach (SolroLor part in new[] { Podcast, Library })
		{
			if (Application[part.ID] != null)
			{
				part.InstallDate = (DateTime)Application[part.ID];
			}
		}
		Podcast.FeedURL = Request.Url.GetLeftPart(UriPartial.Authority) + "/feed.xml";
		Podcast.SetConnectionInterface(new QueryStringFilterWebPart { QueryStringParameterName = "feed" });
		if (Request.QueryString["edit"] == "1")
		{
			Editors.SetRenderMethodDelegate(delegate (HtmlTextWriter writer, Control container)
			{
				foreach (Control editor in Podcast.CreateEditorParts())
				{
					editor.RenderControl(writer);
				}
			});
		}
	}

	// keeps the InstallDate that each part sets on its first view
	protected override void OnPreRenderComplete(EventArgs e)
	{
		base.OnPreRenderComplete(e);
		Application[Podcast.ID] = Podcast.InstallDate;
		Application[Library.ID] = Library.InstallDate;
	}
</script>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Podcasts</title>
</head>
<body>
	<form runat="server">
		<rx:SolroLor ID="Podcast" runat="server" Header="<h2>{title}</h2>" NbrItems="3" />
		<asp:PlaceHolder ID="Editors" runat="server" />
		<h2>Library</h2>
		<rx:SolroLor ID="Library" runat="server" FeedURL="Podcasts" />
	</form>
</body>
</html>
