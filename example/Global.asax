<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
	// the SharePoint stand-in's root web holds the document library "Podcasts"
	protected void Application_Start(object sender, EventArgs e)
	{
		SPList library = SPSite.AddWeb("/").Lists.Add("Podcasts", SPListTemplateType.DocumentLibrary);
		string[,] files = { { "welcome.mp3", "Welcome" }, { "site-tour.mp4", "Site tour" }, { "keynote.flv", "Keynote" }, { "interview.wma", "Interview" } };
		for (int i = 0; i < files.GetLength(0); i++)
		{
			library.AddItem(files[i, 0])["Title"] = files[i, 1];
		}
	}
</script>
