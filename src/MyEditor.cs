/*
 * Renders a fixed credit block, a version line, a details link and, when present, license text,
 * but offers no editable settings. SyncChanges and ApplyChanges do nothing, so using this editor
 * never changes the web part's properties.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security;

namespace RalleRix
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("Podcast Web Part" + "<br>&copy; 2020 <a href='http://vendor.example/sharepoint' title='Example Vendor Sharepoint Homepage'>EXAMPLE VENDOR AG</a>");
            writer.Write("<br><span style='color:gray'>Version 1.1.24</span>");
            writer.Write("&nbsp;<a href='http://vendor.example/apps/page.asp?Q=5779' target=_blank>(Details..)</a>");
            // Null or empty licenseInfo skips the green line entirely.
            if (!string.IsNullOrEmpty(SolroLor.licenseInfo))
            {
                writer.Write("<br/>&nbsp;<font color=green>" + SolroLor.licenseInfo + "</font>");
            }
        }
        public override void SyncChanges() { }
        /// <summary>
        /// Returning true reports success to the editor zone even though nothing is copied back.
        /// </summary>
        public override bool ApplyChanges() { return true; }
    }
}
