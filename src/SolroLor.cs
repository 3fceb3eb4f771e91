/*
 * Renders a podcast playlist as a SharePoint web part, reading episodes either from an RSS feed
 * URL or from a SharePoint list or library, after a license or evaluation check. ASP.NET drives
 * the order: OnLoad may add a browser-mode meta tag, CreateChildControls parses the pipe-separated
 * Options and the user agent into flags, OnPreRender stamps InstallDate, and RenderContents builds
 * all markup into the instance field lit. Each media kind gets at most one shared player, and each
 * item only adds a link that calls a generated setXXplayer script function to load its URL into
 * that player. WriteOutput then writes the header, lit, the license text, custom CSS and, when
 * tracing, the dmp log. A connected provider web part can replace FeedURL through ReceiveField.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

[assembly: WebResource("RalleRix.swfobject.js", "text/javascript")]
[assembly: WebResource("RalleRix.play.gif", "image/gif")]


namespace RalleRix
{
	/// <summary>
	/// AE Podcast SharePoint Web Part Class
	/// </summary>
	//
	public class SolroLor : System.Web.UI.WebControls.WebParts.WebPart
	{
		// player flags and install date
		protected bool _SimplePlayer;
		/// <summary>
		/// When set, the Silverlight player handles every enclosure or file whose extension is not
		/// one of .mov, .3gp, .flv, .f4v, .avi or .swf, including .mp3 and .mp4, ahead of every
		/// other branch.
		/// </summary>
		protected bool _UseSilverlightPlayer;
		/// <summary>
		/// Holds DateTime.MinValue until OnPreRender stamps it; the 30-day evaluation countdown in
		/// RenderContents counts days from this value.
		/// </summary>
		protected DateTime _InstallDate;

		// Web part property settings
		#region "Web Part properties and initialization"
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Podcast URL"), WebDescription("Enter the URL of the desired Podcast")]
		public string FeedURL
		{
			set { _FeedURL = value; }
			get { return _FeedURL; }
		}
		protected string _FeedURL = "";
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Nbr. of episodes"), WebDescription("Enter the number of episodes to be displayed")]
		public int NbrItems
		{
			set { _NbrItems = value; }
			get { return _NbrItems; }
		}
		/// <summary>
		/// Both render loops break once the rendered count reaches this value, and the check comes
		/// after the increment, so 0 or a negative number still renders exactly one item (pcnt 1
		/// &gt;= 0).
		/// </summary>
		protected int _NbrItems = 5;
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("iTunes Podcast ID"), WebDescription("Enter the number of the iTune podcast ID")]
		public string iTunesID
		{
			set { _iTunesID = value; }
			get { return _iTunesID; }
		}
		/// <summary>
		/// Appended to the podcast page URL for a subscribe button below the playlist; empty hides
		/// the button.
		/// </summary>
		protected string _iTunesID = "";
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Player width (px)"), WebDescription("Enter the Player width in pixels or percent")]
		public int PlayerWidth
		{
			set { _PlayerWidth = value; }
			get { return _PlayerWidth; }
		}
		/// <summary>
		/// Written unitless into the width attributes of the shared video players and the mini mp3
		/// player; the larger Flash audio player uses a fixed 290 by 24 size instead.
		/// </summary>
		protected int _PlayerWidth = 320;
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Player height (px)"), WebDescription("Enter the Player height in pixels or percent")]		
		public int PlayerHeight
		{
			set { _PlayerHeight = value; }
			get { return _PlayerHeight; }
		}
		/// <summary>
		/// Used only by the video players; the audio players have fixed heights of 20 or 24.
		/// </summary>
		protected int _PlayerHeight = 280;
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Use simple Audio Player"), WebDescription("use simple mini audio player")]		
		public bool SimplePlayer
		{
			// Chooses the mini Flash mp3 player over the larger one; it has an effect only when
			// useHtml5 is false, because the HTML5 audio branch is tested first.
			set { _SimplePlayer = value; }
			get { return _SimplePlayer; }
		}
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Use Silverlight Player"), WebDescription("Use the Silverlight player to play back the media files in the playlist")]		
		public bool UseSilverlightPlayer
		{
			set { _UseSilverlightPlayer = value; }
			get { return _UseSilverlightPlayer; }
		}
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Max. nbr. of words displayed"), WebDescription("Limit the number of words displayed")]
		public int More
		{
			set { _More = value; }
			get { return _More; }
		}
		/// <summary>
		/// Word limit for RSS descriptions only; 0 or less suppresses RSS descriptions completely,
		/// while list descriptions are never truncated.
		/// </summary>
		protected int _More = 20;
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Field Template"), WebDescription("Enter the Library fields (surrounded by curly braces). You can specify HTML tags and CSS styles to freely format the text")]
		public string Template
		{
			set { _Template = value; }
			get { return _Template; }
		}
		/// <summary>
		/// When non-empty, each list item is rendered by replacing {Field Title} placeholders of
		/// visible fields and a [rating] token; it has no effect on RSS feeds.
		/// </summary>
		protected string _Template = "";
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Header Text"), WebDescription("optionally display a custom web part header")]
		public string Header
		{
			set { _Header = value; }
			get { return _Header; }
		}
		/// <summary>
		/// Written as-is before the content; for RSS feeds the {title}, {description} and {image}
		/// placeholders are first replaced from the channel element.
		/// </summary>
		protected string _Header = "";
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("Options"), WebDescription("Enter additional web part options as needed")]
		public string Options
		{
			set { _Options = value; }
			get { return _Options; }
		}
		/// <summary>
		/// Pipe-separated name=value pairs such as "playlist=left|html5=1|trace=1", parsed in
		/// CreateChildControls; OnLoad also searches the raw string for "html5=1".
		/// </summary>
		protected string _Options = "";
		//
		[Personalizable(), WebBrowsableAttribute(true), WebDisplayName("License Key"), WebDescription("Enter your Product License Key")]
		public string LicenseKey
		{
			set { _LicenseKey = value; }
			get { return _LicenseKey; }
		}
		/// <summary>
		/// First license source; when empty, RenderContents falls back to the AEPC and AEWB
		/// appSettings and then to a License.txt file.
		/// </summary>
		protected string _LicenseKey = "";
		//
		[Personalizable(), WebBrowsableAttribute(false), WebDisplayName("Install Date")]
		public DateTime InstallDate
		{
			// Not shown in the tool pane but personalizable, so the stamp set in OnPreRender can
			// be saved and the evaluation countdown keeps counting across requests.
			set { _InstallDate = value; }
			get { return _InstallDate; }
		}
		//
		#endregion
		//
        
		private bool trace = false;
		/// <summary>
		/// Set in CreateChildControls from the AEdisabled=1 query string or a title ending in
		/// "/disabled"; OnPreRender and RenderContents return at once when it is true.
		/// </summary>
		private bool isDisabled = false;
		// Render Web Part
		private string lit = "";
		/// <summary>
		/// Trace log built as HTML list items; it is written out only when trace is true, even
		/// though OnLoad and CreateChildControls append to it unconditionally.
		/// </summary>
		private string dmp = "";
		// optional CSS class
		private string cssStyle = "";
		// playlist position and URL column options
		private string playlistPosition = "";
		/// <summary>
		/// Name of the list field that holds the media URL; when the list lacks this field, FileRef
		/// is used instead.
		/// </summary>
		private string urlColumn = "URL";
		// Player Instance
		private static int playerInstanceCounter = 0;
		/// <summary>
		/// Set by html5=1 and forced to true in CreateChildControls for iPhone, iPod, iPad,
		/// Android, IE Mobile and Chrome user agents.
		/// </summary>
		private bool useHtml5 = false;
		/// <summary>
		/// From detaillink=1; list items without a Link value then get a title link to the list's
		/// display form.
		/// </summary>
		private bool openDetailLink = false;
		/// <summary>
		/// Major SharePoint build version; a value of 15 or higher selects the /_layouts/15/
		/// resource paths instead of embedded web resources.
		/// </summary>
		private int SPVersion;

		/// <summary>
		/// receive the field value of the connected web part
		/// </summary>
		#region "receive connected field"
		private void ReceiveField(object objField)
        {
			// Callback handed to the provider in SetConnectionInterface; trace is false until
			// CreateChildControls parses the options, so these log lines depend on when the
			// provider calls back.
			if (trace)
            {
				dmp += "<li>ReceiveField";
            }

			// Null and DBNull leave the previous value in place; any other value must be a string
			// for the cast to succeed.
			if (objField != null && !(objField is DBNull))
			{
				myConnField = (string)objField;
				if (trace)
				{
					dmp += "<li>Value=" + myConnField;
				}
			}
        }
		/// <summary>
		/// A non-empty value here replaces FeedURL as the feed source in RenderContents.
		/// </summary>
		private string myConnField = "";
        #endregion

        // Metadata filter connection
        #region "Metadata Filtering Connection"
        private IWebPartField myProvider;
        /// <summary>
        /// Consumer end of a field connection: it stores the provider and immediately registers
        /// ReceiveField, and the value arrives whenever the provider invokes that callback.
        /// </summary>
        [ConnectionConsumer("Field")]
		public void SetConnectionInterface(IWebPartField provider)
		{
			myProvider = provider;
			if (trace)
			{
				dmp += "<li>SetConnectionInterface";
			}
			provider.GetFieldValue(new FieldCallback(ReceiveField));
		}
		#endregion

        // Editor Part
        #region "Webpart editor part"
        public override EditorPartCollection CreateEditorParts()
        {
            // Returns exactly one editor part; its ID is derived from this part's ID so that
            // several instances on a page get distinct editor IDs.
            ArrayList arrEditorParts = new ArrayList();
            MyEditor myEditor = new MyEditor();
            myEditor.ID = this.ID + "_editorPart";
            arrEditorParts.Add(myEditor);
            return new EditorPartCollection(arrEditorParts);
        }
        #endregion
        //
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

			// Uses the same disabled test as CreateChildControls, so a disabled part skips both
			// the version lookup and the meta tag change.
			if (this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"))
			{
				return;
			}
			// dmp is appended even without tracing and is shown only if the trace option turns out
			// to be 1.
			dmp += "<li><b>OnLoad</b>";
			// get SP version
			SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
			// get user agent
			string ua = (System.Web.HttpContext.Current.Request.UserAgent ?? "").ToLower();
			dmp += "<br>UA=" + ua;
			// check for standards mode
			if (SPVersion == 14 && !ua.Contains("chrome/") && _Options.Contains("html5=1"))
            {
				// Reached only for version 14, a user agent without "chrome/" and a raw Options
				// string containing html5=1; the loop stops at the first head meta tag whose
				// content is exactly IE=8.
				bool isIE8 = false;
				foreach (var item in Page.Header.Controls.OfType<HtmlMeta>())
				{
					dmp += "<br>" + item.Name + "=" + item.Content;
					if (item.Content == "IE=8")
					{
						isIE8 = true;
						break;
					}
				}
				// set IE10 mode
				if (isIE8)
				{
                    dmp += "<br>setting IE10 Mode..";
                    HtmlMeta meta = new HtmlMeta();
					meta.HttpEquiv = "X-UA-Compatible";
					meta.Content = "IE=10";
					// Inserting at index 0 places the IE=10 compatibility tag before every other
					// head control.
					this.Page.Header.Controls.AddAt(0, meta);
				}
			}
		}

        //
        protected override void CreateChildControls()
        {
			// Computed here because ASP.NET ensures child controls before PreRender, so
			// OnPreRender and RenderContents can read isDisabled and the option flags set below.
			isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"));
			if (isDisabled)
			{
				return;
			}
			// split options
			foreach (string opt in _Options.Split('|'))
			{
				// An entry is split at its first '='; "playlist=left" gives the name playlist and
				// the value left, while "trace" or "=1" keep the whole entry as the name with an
				// empty value.
				string strName = opt;
				string strValue = "";
				int j = strName.IndexOf("=");
				if (j > 0)
				{
					strValue = strName.Substring(j + 1);
					strName = strName.Substring(0, j);
				}
				// Names match case-insensitively, values case-sensitively; only the exact value
				// "1" turns on html5, detaillink or trace, and unknown names are ignored.
				switch (strName.ToLower())
				{
					case "playlist":
						playlistPosition = strValue;
						break;
					case "html5":
						useHtml5 = (strValue == "1");
						break;
					case "detaillink":
						openDetailLink = (strValue == "1");
						break;
					case "urlcolumn":
						urlColumn = strValue;
						break;
					case "trace":
						trace = strValue == "1";
						break;
                    case "css":
						// optional css to be added at the end
						cssStyle = strValue;
						break;
				}
				dmp += "<li>Option " + strName + "=" + strValue;
			}

			// A null user agent becomes empty, so the Contains checks below simply find nothing.
			string ua = (System.Web.HttpContext.Current.Request.UserAgent ?? "").ToLower();
			//
			string tua = System.Web.HttpContext.Current.Request.QueryString["useragent"];
			// A non-empty useragent query value replaces the real agent; it is not lowercased, so
			// it must be given in lowercase to match the tokens below.
			if (!string.IsNullOrEmpty(tua))
			{
				// testing only
				ua = tua;
			}
			// determine media type
			bool isMobile = ua.Contains("iphone") || ua.Contains("ipod") || ua.Contains("ipad");	
			// for tablets, always use HTML5
			if (isMobile || ua.Contains("android") || ua.Contains("iemobile") || ua.Contains("chrome/"))
			{
				// mobile phone
				useHtml5 = true;
			}
			// By this point useHtml5 is true for the listed mobile and Chrome agents even when the
			// options set html5=0, because the user agent check runs after the options.
			if (trace)
			{
				dmp += "<li>ua=" + ua + "|" + useHtml5 + "|" + isMobile;
			}
			//
			this.CssClass = "AEPC AEWebpart";
			// register swfobject script
			Page.ClientScript.RegisterClientScriptResource(GetType(), "RalleRix.swfobject.js");
			
			// default
			base.CreateChildControls();

        }

        //
        protected override void OnPreRender(EventArgs e)
        {
			// Returns before stamping the install date when the part is disabled.
			if (isDisabled)
			{
				return;
			}
			bool useManager = false;
            try
            {
				// check for a web part manager
				useManager = (WebPartManager.GetCurrentWebPartManager(this.Page) != null);
			}
			catch (Exception ex)
			{
				lit += "Web Part Manager:" + ex.Message;
			}
			// Only the first render with no saved date stamps it, and personalization is marked
			// dirty only when a manager exists to save it.
			if (InstallDate == DateTime.MinValue)
			{
				//
				InstallDate = DateTime.Now;
				if (useManager)
				{
					SetPersonalizationDirty();
				}
			}
		}
        
		//
		protected override void RenderContents(HtmlTextWriter writer)
        {
			if (isDisabled)
			{
				return;
			}

            // Incremented on every render of any instance, so neighbouring parts normally get
            // different suffixes; after ten renders the suffixes repeat.
            playerInstanceCounter++;
			int playerIDc = playerInstanceCounter % 10;

			//
			SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
			// The build number is used only by the version checks on the license key.
			int spBuild = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;
			if (trace)
			{
				dmp += "<li>SP Version=" + SPVersion + "|Build=" + spBuild;
			}
			// for SSL support, use this fragment:
			string SSLa = "";
			// SSLa becomes "s" when the request is secure or the AESSL appSetting has any
			// non-empty value, turning the plugin download links below into https links.
			if (HttpContext.Current.Request.IsSecureConnection) { SSLa = "s"; };
			string SSLc = System.Configuration.ConfigurationSettings.AppSettings["AESSL"];
			if (!string.IsNullOrEmpty(SSLc)) { SSLa = "s"; };
			//
			if (trace)
            {
				dmp += "<li>IsSecureConnection=" + HttpContext.Current.Request.IsSecureConnection;
				dmp += "<br>HTTPS=" + HttpContext.Current.Request.ServerVariables["HTTPS"];
				dmp += "<br>SERVER_PORT=" + this.Context.Request.ServerVariables["SERVER_PORT"] + "<br>";
			}
			// evaluation and license check
			string lib = "";
			// Only two values occur: 0 means unlicensed, so the notice is written and rendering
			// stops, and 4 means a valid license or an evaluation still running.
			int AE_eval = 0;
			// Sources in order: the LicenseKey property, the AEPC appSetting, the AEWB appSetting,
			// then the license file.
			string AE_license = _LicenseKey;
			if (string.IsNullOrEmpty(AE_license)) { AE_license = System.Configuration.ConfigurationSettings.AppSettings["AEPC"]; }
			if (string.IsNullOrEmpty(AE_license)) { AE_license = System.Configuration.ConfigurationSettings.AppSettings["AEWB"]; }
			if (string.IsNullOrEmpty(AE_license))
			{
				// try to read license from the license file
				try
				{
					// MapPath of the layouts folder with its last path segment cut off gives the
					// parent folder, so a path ending in TEMPLATE\LAYOUTS becomes
					// TEMPLATE\Features\RalleRix\License.txt.
					string AE_path = HttpContext.Current.Server.MapPath("~\\_layouts");
					int iii = AE_path.LastIndexOf("\\");
					string ffile = AE_path.Substring(0, iii) + "\\Features\\RalleRix\\License.txt";
					System.IO.StreamReader streamReader = new System.IO.StreamReader(ffile);
					// The whole file content becomes the key; any exception while reading leaves
					// it empty and falls through to evaluation mode.
					AE_license = streamReader.ReadToEnd();
					streamReader.Close();
				}
				catch { }
			}
			//
			if (string.IsNullOrEmpty(AE_license))
			{
				// evaluation
				TimeSpan dtx = DateTime.Now - _InstallDate;
				
				// Whole days since InstallDate; for example, 10 days gives "20 days left", and 31
				// or more days expires the evaluation.
				if (dtx.Days > 30)
				{
					// expired
					lib = "30 day Evaluation period has expired!";
				}
				else
				{
					// evaluation period not expired
					AE_eval = 4;
					// Static, so it is shared by every instance and request in the application
					// domain.
					licenseInfo = "30 day Evaluation period: " + (30 - dtx.Days) + " days left";
				}
			}
			else
			{
				// test license
				try
				{
					licenseInfo = "";
					// Preset to the failure text so that any path that does not reach the success
					// branch keeps it; parse or index errors jump to the catch and show "License
					// Key Error".
					lib = "Invalid License Key";
					// The key is split on '-'; it needs one of the two accepted prefixes, numeric
					// fields 2 to 4, and a check field 5 that must equal a value derived from
					// fields 2 and 3.
					string[] arrLic = AE_license.Split(new char[] { '-' });
					// AEPC-2-+AE_nbr+-+AE_exp+-+AE_lic+-+AE_chk
					if ((arrLic[0] == "AEPC" && arrLic[1] == "2") || (arrLic[0] == "AEWB"))
					{
						int n1 = int.Parse(arrLic[2]);
						int n2 = int.Parse(arrLic[3]);
						int n3 = int.Parse(arrLic[4]);
						// Version 16 farms reject keys below fixed thresholds in field 3 unless
						// field 4 is 11; a build number above 10000 selects the stricter
						// threshold.
						if (SPVersion == 16 && spBuild > 10000 && n2 < 28130 && n3 != 11)
                        {
							lib = "No valid SP 2019 License Key";
						}
						else if (SPVersion == 16 && n2 < 27254 && n3 != 11)
						{
							lib = "No valid SP 2016 License Key";
						}
						else
						{
							// Field 5 must equal the sum of fields 2 and 3 modulo 99, or lib keeps
							// its invalid-key text.
							int n = (n1 + n2) % 99;
							if (n == int.Parse(arrLic[5]))
							{
								// ok, correct key, test expiration date
								DateTime d1 = new DateTime(1951, 10, 17);
								TimeSpan ts = DateTime.Now - d1;
								int tt = ts.Days;
								// Field 3 also serves as an expiry limit, compared with the days
								// elapsed since a fixed reference date; once those days pass it,
								// the trial counts as expired.
								if (tt <= n2)
								{
									lib = "";
									AE_eval = 4;
									// Field 4 equal to 11 marks an evaluation key: rendering
									// proceeds, and lib carries the remaining days shown after the
									// content.
									if (n3 == 11) { lib = "Evaluation copy:" + (n2 - tt) + " days left"; }
								}
								else { lib = "Trial License has expired!"; }
							}
						}
					}
				}
				catch
				{
					lib = "License Key Error";
				}
			}
			
			
			// The notice goes straight to the writer and the method returns, so neither the
			// header, the content nor the trace output is written.
			if (AE_eval == 0)
			{
				writer.Write(lib + "<br><b><a href='http://www.torvatec.com/apps/page.asp?Q=5779'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2020 <a href='http://www.torvatec.com'>TORVATEC ENGINEERING AG</a>)");
				return;
			}
			// podcast URL
			string urlSrc = _FeedURL;
			// override with field value of connected webpart if present
			if (!string.IsNullOrEmpty(myConnField))
			{
				// The connected web part's value takes precedence over FeedURL whenever it is
				// non-empty.
				urlSrc = myConnField;
			}
			if (trace)
            {
				dmp += "<li>Feed URL=" + urlSrc;
            }
            // custom header
            string headerText = _Header;
            // only if valid URL
            if (!string.IsNullOrEmpty(urlSrc))
			{
				// Each flag records that the one shared player of its kind has already been added
				// to its markup string (wfnd to OW, vfnd to OV, sfnd to OS, qfnd to OQ, jfnd to
				// OJ), so later items only add play links.
				bool wfnd = false, vfnd = false, sfnd = false, qfnd = false, jfnd = false;
				string OW = "", OV = "", OS = "", OQ = "", OJ = "";
				// configuration: Podcast item URL
				string ITURL = System.Configuration.ConfigurationSettings.AppSettings["AEPC_ItemURL"];
				// configuration: left margin
				string LeftMargin = System.Configuration.ConfigurationSettings.AppSettings["AEPC_LeftMargin"];
				// Left margin in pixels for each RSS item paragraph, defaulting to 0.
				if (string.IsNullOrEmpty(LeftMargin)) { LeftMargin = "0"; }
				// Unique per render suffix, so the Silverlight object ID matches the host div that
				// setSLplayer looks up.
				string AESilverPodPlayerID = "AESilverPodPlayer" + playerIDc.ToString();
				//
				string obImg = "/_layouts/images/RalleRix/";
				// Folder for the iTunes button image at the end of RenderContents.
				if (SPVersion >= 15) { obImg = "/_layouts/15/images/RalleRix/"; }
                // number of Podcast items
                int pcnt = 0;
				string spPlayPic = "";
				// The play icon comes from the version 15 layouts folder or, on older versions,
				// from the embedded play.gif web resource.
				if (SPVersion >= 15) { spPlayPic = "<img src='/_layouts/15/images/RalleRix/play.gif' border=0 style='vertical-align:middle'>&nbsp;"; }
				else { spPlayPic = "<img src='" + Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.play.gif") + "' border=0>&nbsp;"; }
				//
				// RSS Feed: either http or https
				if (urlSrc.StartsWith("http://") || urlSrc.StartsWith("https://"))
				{
						XmlDataDocument doc = new XmlDataDocument();
						// The document and the reader below both have no resolver, and DTDs are
						// ignored, so only the feed URL itself is fetched.
						doc.XmlResolver = null;
						
						try
						{
							// load RSS URL
							XmlReaderSettings readerSettings = new XmlReaderSettings();
							readerSettings.DtdProcessing = DtdProcessing.Ignore;
							readerSettings.XmlResolver = null;
							using (XmlReader reader = XmlReader.Create(urlSrc, readerSettings))
							{
								doc.Load(reader);
							}
							if (trace)
							{
								dmp += "<li>Feed loaded:" + urlSrc;
							}
							// Collects every <item> element anywhere in the document, in document
							// order.
							XmlNodeList nodes = doc.GetElementsByTagName("item");

							//
							// Header
							//
							if (!string.IsNullOrEmpty(headerText))
							{
								try
								{
									XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
									// Needed so the itunes:image XPath below resolves its prefix.
									nsmgr.AddNamespace("itunes", "http://www.itunes.com/dtds/podcast-1.0.dtd");
									string xstr = "";
									if (headerText.Contains("{title}"))
									{
										// find title and replace
										XmlNode xnode = doc.SelectSingleNode("rss/channel/title");
										// A feed without a channel title returns null here; the
										// exception lands in the catch below, and the remaining
										// placeholders stay unreplaced.
										xstr = HttpUtility.HtmlEncode(xnode.InnerText);
										headerText = headerText.Replace("{title}", xstr);
									}
									if (headerText.Contains("{description}"))
									{
										// find description and replace
										XmlNode xnode = doc.SelectSingleNode("rss/channel/description");
										xstr = HttpUtility.HtmlEncode(xnode.InnerText);
										headerText = headerText.Replace("{description}", xstr);
									}
									if (headerText.Contains("{image}"))
									{
										// find image and replace
										XmlNode xnode = doc.SelectSingleNode("rss/channel/itunes:image", nsmgr);
										if (xnode != null)
										{
											// The image href goes into the header
											// attribute-encoded; when the channel has no
											// itunes:image, {image} stays in the header.
											xstr = AttrEncode(xnode.Attributes["href"].Value);
											headerText = headerText.Replace("{image}", xstr);
										}
									}
								}
								catch (Exception ex)
								{
									lit += "<br>Header Error:" + ex.Message;
								}
							}
							//
							foreach (XmlNode node in nodes)
							{
								if (trace)
								{
									dmp += "<li>Get next post..";
								}
								// start new paragraph for item
								lit += "<p class=AEPCitem style='margin-left:" + LeftMargin + "px;margin-top:0px;margin-bottom:0px'>";
								// Publish date
								string sdt = "";
								// pubDate is shown as the raw encoded text, without parsing.
								if (node["pubDate"] != null) { sdt = HttpUtility.HtmlEncode(node["pubDate"].InnerText); }
								//
								// Description
								//
								string desc = "";

								int numberOfWords = _More; // limit number of words displayed
								if (numberOfWords > 0)
								{
									if (node["description"] != null)
									{
										desc = HttpUtility.HtmlEncode(node["description"].InnerText.Trim());
									}
									// Words are split on single spaces, so a run of spaces counts
									// as empty words; with a limit of 3, "a b c d" becomes "a b
									// c&hellip;".
									string[] words = desc.Split(' ');
									if (words.Length > numberOfWords && numberOfWords > 0)
									{
										// truncate:
										desc = "";
										for (int j = 0; j < numberOfWords; j++)
										{
											desc += words[j];
											if (j < numberOfWords - 1) { desc += " "; }
										}
										desc += "&hellip;";
									}
								}

								//
								// Title (Name)
								//
								if (node["title"] != null)
								{
									// The title is HTML-encoded first; the ITURL link takes
									// precedence, and otherwise the item link is used only when
									// IsWebUrl accepts it.
									string ititle = HttpUtility.HtmlEncode(node["title"].InnerText);
									if (!string.IsNullOrEmpty(ITURL))
									{
										ititle = "<a class=AEPCtitle href='" + ITURL + "' target=_blank>" + ititle + "</a>";
									}
									else if (node["link"] != null && IsWebUrl(node["link"].InnerText))
									{
										ititle = "<a class=AEPCtitle href='" + AttrEncode(node["link"].InnerText.Trim()) + "' target=_blank>" + ititle + "</a>";
									}
									// add item title
									lit += "<strong>" + ititle + "</strong><br />";
								}

								if (sdt != "")
								{
									lit += "<span class=AEPCpubdate style='color:green'>" + sdt + "</span>";
								}
								//
								// the description is encoded text: it starts on a line of its own
								//
								if (!string.IsNullOrEmpty(desc))
								{
									// The encoded description starts on its own line below the
									// title and date.
									lit += "<br />";
								}
								if (desc != "")
								{
									lit += desc;
								}
								//
								lit += "</p>";
								//
								// Enclosure
								//
								if (node["enclosure"] != null)
								{
									// GetAttribute returns an empty string when the url attribute
									// is missing, which skips the player section.
									string enurl = node["enclosure"].GetAttribute("url");
									// is it a podcast?
                                    if (enurl != "")
									{
										if (trace)
										{
											dmp += "<br>AudioURL=" + enurl;
										}
										// create container
										// get extension
										string ext = "";
										string en = enurl;
										// remove parameters
										int kj = en.IndexOf("?");
										if (kj > 0)
										{
											en = en.Substring(0, kj);
										}
										ext = en.ToLower().Substring(en.Length - 4, 4);
										if (trace)
										{
											dmp += "|ext=" + ext;
										}
										// The script form must be computed from the raw URL before
										// enurl is replaced by its attribute-encoded form.
										string enscript = ScriptArgEncode(enurl);
										enurl = AttrEncode(enurl);

										// In RSS feeds only .mov, .mp4, .m4v, .3gp and .mp3 get a
										// player; any other extension adds nothing beyond the
										// text.
										if (_UseSilverlightPlayer && ext != ".mov" && ext != ".3gp" && ext != ".flv" && ext != ".f4v" && ext != ".avi" && ext != ".swf")
										{
											//
											if (!sfnd)
											{
												// The Silverlight object starts with an empty
												// mediaSource; setSLplayer later sets MediaSource
												// from the clicked link.
												OS += "<div id='SilverlightMediaPlayerHost" + playerIDc + "'>";
												OS += "<OBJECT ID=\"" + AESilverPodPlayerID + "\" type=\"application/x-silverlight-2\" data=\"data:application/x-silverlight-2,\" width=" + _PlayerWidth + " height=" + _PlayerHeight + ">";
												OS += "<PARAM NAME=source VALUE=\"/_layouts/clientbin/mediaplayer.xap\">";
												OS += "<PARAM NAME=enableHtmlAccess VALUE=true>";
												OS += "<PARAM NAME=windowless VALUE=true>";
												// initial video
												string video = "";
                                                OS += "<PARAM NAME=initParams value='mediaSource=" + video + "' />";
												//
												OS += "</OBJECT>";
												OS += "</div>";
												// only add once
												sfnd = true;
											}
											//
											lit += "<p style='margin-top:5px;margin-bottom:0px'>";
											lit += "<a href=\"JavaScript:setSLplayer" + playerIDc + "('" + enscript + "');\">" + spPlayPic + "play Video</a></p>";
										}
										else if (ext == ".mov" || ext == ".mp4" || ext == ".m4v" || ext == ".3gp")
										{
											//
											if (useHtml5)
											{
												// ipad, iphone, ipod compatible (h264 codec only)
												if (!jfnd)
												{
													// The first matching enclosure becomes the initial
													// source of the shared HTML5 video element.
													OJ += "<video id='AEH5PodcastPlayer" + playerIDc + "' class=AEPCvideo style='background-color:#555' width='" + _PlayerWidth + "' height='" + _PlayerHeight + "' controls><source src='" + enurl + "'>Your browser does not support HTML5 video</video><br/>";
													jfnd = true;
												}
												//
												lit += "<a href=\"JavaScript:setH5player" + playerIDc + "('" + enscript + "');\">" + spPlayPic + "play Video</a></p>";
											}
											else
											{
												if (!qfnd)
												{
													// The first matching enclosure is loaded into the
													// shared QuickTime embed; later items switch it
													// through setQTplayer.
													OQ += "<EMBED type=\"video/quicktime\" pluginspage=\"http" + SSLa + "://www.apple.com/quicktime/download/\" src=\"" + enurl + "\" name=\"AEQTPodcastPlayer" + playerIDc + "\" ID=\"AEQTPodcastPlayer" + playerIDc + "\" width=" + _PlayerWidth + " height=" + _PlayerHeight + " autoplay=\"false\" controller=\"true\"></EMBED><br/>";
													qfnd = true;
												}
												//
												lit += "<a href=\"JavaScript:setQTplayer" + playerIDc + "('" + enscript + "');\">" + spPlayPic + "play Video</a><br />";
											}
										}
										else if (ext == ".mp3")
										{
											// 
											lit += "<p style='margin-top:5px; margin-bottom:3px'>";
											if (useHtml5)
											{
												// Each mp3 gets its own inline audio element, not a
												// shared player.
												lit += "<audio controls><source src='" + enurl + "' type='audio/mpeg'>Your browser does not support the audio element.</audio>";
											}
											else if (_SimplePlayer)
											{
												// get simple web resources
												string AEsimpleresURL = "";
												// On version 15 or higher the mini player comes from
												// the layouts folder, otherwise from an embedded web
												// resource.
												if (SPVersion >= 15) { AEsimpleresURL = "/_layouts/15/images/RalleRix/player_mp3_mini.swf"; }
												else { AEsimpleresURL = Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.player_mp3_mini.swf"); }
												lit += "<object type=\"application/x-shockwave-flash\" data=\"" + AEsimpleresURL + "\" width=\"" + _PlayerWidth + "\" height=\"20\" id=\"audioplayer" + playerIDc + "\">";
												lit += "<param name=\"movie\" value=\"" + AEsimpleresURL + "\" />";
												lit += "<param name=\"FlashVars\" value=\"mp3=" + enurl + "&slidercolor=999999\" />";
												lit += "<param name=\"bgcolor\" value=\"#c0c0c0\" />";
												lit += "</object>";
											}
											else
											{
												// get fancy resources
                                    			string AEresURL = "";
	                                			if (SPVersion >= 15) { AEresURL = "/_layouts/15/images/RalleRix/player.swf"; }
		                            			else { AEresURL = Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.player.swf"); }
		                            			//
                                            	lit += "<object type=\"application/x-shockwave-flash\" data=\"" + AEresURL + "\" width=\"290\" height=\"24\" id=\"audioplayer" + playerIDc + "\">";
                                            	lit += "<param name=\"movie\" value=\"" + AEresURL + "\" />";
                                            	// The FlashVars string is split across several
                                            	// appends and closes only with the soundFile value
                                            	// below.
                                            	lit += "<param name=\"FlashVars\" value=\"playerID=" + playerIDc + "&bg=0xf8f8f8&leftbg=0xeeeeee&lefticon=0x666666&rightbg=0xcccccc&rightbghover=0x999999";
                                            	lit += "&righticon=0x666666&righticonhover=0xFFFFFF&text=0x666666&slider=0x666666&track=0xFFFFFF&border=0x666666&loader=0x9FFFB8";
	                                			lit += "&soundFile=" + enurl + "\" />";
		                            			lit += "<param name=\"quality\" value=\"high\" />";
		                            			lit += "<param name=\"menu\" value=\"false\" />";
		                            			lit += "<param name=\"bgcolor\" value=\"#FFFFFF\" />";
	                                			lit += "</object>";
											}
											lit += "</p>";
										}
									}
								}
								// A separator follows every RSS item, whether or not it had an
								// enclosure.
								lit += "<hr style='height:1px; color:#999999'>";
								// increase pcnt
								pcnt += 1;
								// Counted after the separator, so the loop stops with exactly
								// NbrItems items, or one when NbrItems is 0 or less.
								if (pcnt >= _NbrItems) { break; }
							}
						}
						catch (Exception ex)
						{
							// A load or parse failure keeps any items already appended before the
							// message.
							lit += "Unable to load Podcast feed: " + ex.Message;
						}

				}
                else
                {
					//
					// SP List
					//
					string listURL = "";
					string siteName = "";
					string listName = "";
					string viewName = "";

					string SPListURL = urlSrc;
					SPSite oSite = null;
					SPWeb oWeb = null;

					try
					{


						string SPCurrentURL = HttpContext.Current.Request.Url.ToString();

						string tPrefix = "http://";
						// check for SSL
						if (SPCurrentURL.Substring(0, 8) == "https://")
						{
							SPCurrentURL = SPCurrentURL.Substring(8);
							tPrefix = "https://";
						}
						else
						{
							SPCurrentURL = SPCurrentURL.Substring(7);
						}
						int ti = SPCurrentURL.IndexOf("/");
						SPCurrentURL = SPCurrentURL.Substring(0, ti);


						// The first ':' separates a view name, so "sites/a/Podcasts:My View" gives
						// the view "My View" and the path "sites/a/Podcasts".
						ti = SPListURL.IndexOf(":");
						if (ti >= 0)
						{
							viewName = SPListURL.Substring(ti + 1);
							SPListURL = SPListURL.Substring(0, ti);
							if (trace)
							{
								dmp += "<li>View=" + SPListURL + "|" + viewName;
							}
						}

						// remove document name first
						ti = SPListURL.LastIndexOf("/");
						if (ti > 0)
						{
							// save web name
							siteName = SPListURL.Substring(0, ti);
						}

						// create full URL
						SPListURL = tPrefix + SPCurrentURL + "/" + SPListURL;
						ti = SPListURL.LastIndexOf("/");

						listURL = SPListURL.Substring(0, ti);
						listName = SPListURL.Substring(ti + 1);
						if (trace)
						{
							dmp += "<li>Site=" + listURL + "<li>SiteName=" + siteName + "<li>List=" + listName;
						}
					}
					catch (Exception ex)
					{
						// After a parse error listURL may stay empty, and the SPSite constructor
						// below then fails into "Sharepoint List not found".
						lit += "<br>Feed URL Error:" + urlSrc + "<br>" + ex.Message;
					}
					try
					{
						// The site and web opened here are disposed in the finally block on every
						// exit path, including the early returns.
						oSite = new SPSite(listURL);
						oWeb = oSite.OpenWeb();
						//
						SPList oList = oWeb.Lists[listName];
						if (trace)
						{
							dmp += "<li>ListTemplate=" + oList.BaseTemplate + "<li>DefaultView=" + oList.DefaultView;
						}
						SPQuery oQuery = new SPQuery();
						// Newest items first by ID; this query applies only when no view is named,
						// since a view supplies its own filter and order.
						oQuery.Query = "<OrderBy><FieldRef Name='ID' Ascending='FALSE'></FieldRef></OrderBy>";
						SPListItemCollection colListItems = null;
						// list view
						if (!string.IsNullOrEmpty(viewName))
						{
							try
							{
								SPView dview = oList.Views[viewName];
								colListItems = oList.GetItems(dview);
							}
							catch
							{
								// Returns without WriteOutput, so the header, content and trace
								// output are not written.
								writer.Write("Sharepoint View not found: " + viewName);
								return;
							}
						}
						else
						{
							colListItems = oList.GetItems(oQuery);
						}
						//
						// parse items..
						//
						int fn = 0;
						string desc = "";
						try
						{
							// Field presence is checked once per list, and the results steer the
							// standard rendering for every item.
							bool hasDescription = (oList.Fields.ContainsField("Description"));
							bool hasTitle = (oList.Fields.ContainsField("Title"));
							bool hasLink = (oList.Fields.ContainsField("Link"));
							bool hasNotes = (oList.Fields.ContainsField("Notes"));
							bool hasCreated = (oList.Fields.ContainsField("Created"));
							bool hasUrl = oList.Fields.ContainsField(urlColumn);
							// special detection for calendar templates
							bool hasTitle0 = (oList.Fields.ContainsField("Title0"));
							if (trace)
							{
								dmp += "<br>hasTitle=" + hasTitle + "|" + hasTitle0;
							}
							foreach (SPListItem oListItem in colListItems)
							{
								if (!string.IsNullOrEmpty(_Template))
								{
									string itemResult = _Template;
									// replace field placeholders with item values
									foreach (SPField fld in oList.Fields)
									{
										// field is visible?
										if (!fld.Hidden)
										{
											try
											{
												if (trace)
												{
													dmp += "<li><b>" + fld.InternalName + "/" + fld.Title + "/" + fld.FieldValueType + "=</b>";
												}
												// Placeholders use the field's display title, not
												// its internal name, and only visible fields are
												// replaced.
												if (itemResult.Contains("{" + fld.Title + "}"))
												{
													string myField = "";
													if (oListItem[fld.Title] != null)
													{
														// Values are HTML-encoded before they enter the
														// template, while the template text itself is
														// written as-is.
														myField = HttpUtility.HtmlEncode(oListItem[fld.Title].ToString());
													}
													if (trace)
													{
														dmp += myField;
													}
													if (myField.StartsWith("http") && myField.Contains(", http"))
													{
														// multiple URLS
														if (trace)
														{
															dmp += "*** URL ***";
														}
														// use first one only!
														int tpos = myField.IndexOf(", http");
														if (tpos >= 0)
														{
															myField = myField.Substring(0, tpos);
														}
													}
													// handle ratings
													if (fld.Title == "Rating (0-5)")
													{
														int rating = 0;
														if (oListItem[fld.Title] != null)
														{
															// A rating of 3 yields three filled and two empty
															// star images; a non-numeric value throws into the
															// field error handler below.
															rating = int.Parse(myField);
														}
														myField = "";
														string ff = "/_layouts/images/RatingsNew.png";
														string en = "/_layouts/images/RatingsEmpty.png";
														if (SPVersion >= 15)
														{
															ff = "/_layouts/15/images/RatingsSmallStarFilled.png";
															en = "/_layouts/15/images/RatingsSmallStarEmpty.png";
														}
														for (int j = 0; j < rating; j++)
														{
															myField += "<img src='" + ff + "' />";
														}
														for (int j = rating; j < 5; j++)
														{
															myField += "<img src='" + en + "' />";
														}
													}
													itemResult = itemResult.Replace("{" + fld.Title + "}", myField);
												}
											}
											catch (Exception ex)
											{
												// Returns without WriteOutput, so every item built
												// so far, the header and the trace output are
												// dropped.
												writer.Write("Field error '" + fld.Title + "': " + ex.Message + "<br>");
												return;
											}
										}
									}
									//
									if (itemResult.Contains("[rating]"))
									{
										int iww = 175;
										// iww3 captures 175 before the version override, so on
										// version 15 or higher the iframe stays 175 wide while its
										// container shrinks to 95.
										int iww3 = iww;
										int ihh = 70;
										// Apostrophes in the list name become %27 so the URL stays
										// intact inside the single-quoted src attribute.
										string urlRating = "../_layouts/RalleRix/AERatingControl.aspx?IsDlg=1&list=" + listName.Replace("'","%27");
										if (SPVersion > 14)
										{
											iww = 95;
											ihh = 30;
											urlRating = "../_layouts/15/RalleRix/AERatingControl.aspx?IsDlg=1&list=" + listName.Replace("'", "%27");
										}
										if (!string.IsNullOrEmpty(siteName)) { urlRating += "&site=" + siteName; }
										// Each item's iframe passes its item ID; the container
										// height is fixed at 22 pixels, while the iframe height is
										// set by ihh.
										itemResult = itemResult.Replace("[rating]", "<div id=AEratingcontainer style='width:" + iww + "px;height:22px;padding-top:3px;padding-left:2px'><iframe id='AEDVRatingControl' style='position:absolute' width='" + iww3 + "' height='" + ihh + "' src='" + urlRating + "&item=" + oListItem.ID + "' frameborder='0' scrolling='no' allowtransparency='true'></iframe></div>");
									}
									//
									lit += itemResult;
								}
                                else
                                {
									if (trace)
									{
										dmp += "<li><b>ID=" + oListItem.ID + "</b>";
									}
									//
									// standard templates..
									// 
									// has Title field, then print it!
									try
									{
										if (hasTitle)
										{
											// An item shows a title only if Title has a value, or
											// Title0 exists and has one.
											if (oListItem.Title != null || (hasTitle0 && oListItem["Title0"] != null))
											{
												//
												fn = 1;
												string itemTitle = "";
												if (hasTitle0 && oListItem["Title0"] != null)
												{
													itemTitle = oListItem["Title0"].ToString();
												}
												else
												{
													itemTitle = oListItem["Title"].ToString();
												}

												lit += "<strong>";
												bool wantsDetail = false;
												// add link
												fn = 2;
												if (hasLink && oListItem["Link"] != null)
												{
													// A Link value makes the title link to it and sets
													// wantsDetail, so the closing </a> is written after
													// the title.
													lit += "<a class=AEPCtitle href='" + AttrEncode(oListItem["Link"].ToString()) + "'>";
													wantsDetail = true;
												}
												else if (openDetailLink)
												{
													string detailsURL = SPListURL + "/Forms/DispForm.aspx?ID=" + oListItem.ID.ToString();
													wantsDetail = true;
													// Version 14 or higher opens the display form in a
													// modal dialog; older versions link to it directly.
													if (SPVersion >= 14)
													{
														lit += "<a class=AEPCtitle onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + detailsURL + "', title:'Details'})}tdql1();\" href='#'>";
													}
													else
													{
														lit += "<a class=AEPCtitle href='" + detailsURL + "'>";
													}
												}
												if (trace)
												{
													dmp += "<br>Title=" + itemTitle;
												}
                                                lit += HttpUtility.HtmlEncode(itemTitle);
                                                if (wantsDetail)
												{
													lit += "</a>";
												}
												lit += "</strong><br />";
											}
										}
									}
									catch (Exception ex)
									{
										// Writes the error, flushes the accumulated output through
										// WriteOutput and stops rendering.
										writer.Write("<br>List Column Access Error " + fn.ToString() + ":" + ex.Message);
										WriteOutput(writer, headerText, lib);
										return;
									}
									// show date
									if (hasCreated)
									{
										fn = 3;
										// Created is parsed from its string form and shown in the
										// general short date and time format.
										DateTime dt = DateTime.Parse(oListItem["Created"].ToString());
										lit += "<span style='color:green'>" + String.Format("{0:g}", dt) + "</span><br />";
									}
									// 
									desc = "";
									try
									{
										fn = 4;
										// Description takes precedence over Notes; the text is
										// encoded and never truncated here.
										if (hasDescription && oListItem["Description"] != null)
										{
											desc = oListItem["Description"].ToString();
										}
										else if (hasNotes && oListItem["Notes"] != null)
										{
											desc = oListItem["Notes"].ToString();
										}
										lit += HttpUtility.HtmlEncode(desc);
									}
									catch (Exception ex)
									{
										writer.Write("<br>'Description' field not found: " + fn.ToString() + ":" + ex.Message);
										WriteOutput(writer, headerText, lib);
										return;
									}
								}
								// get URL column
								// 
								string llurl = "";
								if (hasUrl)
								{
									// use the *CUSTOM* URL COLUMN
									try
									{
										// The internal name is needed to look up the field type,
										// which decides how the raw value is cut.
										string tscol = oList.Fields[urlColumn].InternalName;
										if (trace)
										{
											dmp += "<li>URL Column:" + tscol;
										}
										// get URL column value
										if (oListItem[urlColumn] != null)
										{
											llurl = oListItem[urlColumn].ToString();
											if (trace)
											{
												dmp += "=" + llurl;
											}
											if (oListItem.Fields.GetFieldByInternalName(tscol).Type == SPFieldType.Image)
											{
												// strip <img~URL> entry
												llurl = llurl.Remove(0, llurl.IndexOf("#") + 1);
											}
											// if a hyperlink has more data after a comma, truncate
											else if (oListItem.Fields.GetFieldByInternalName(tscol).Type == SPFieldType.URL)
											{
												// truncate
												int tb = llurl.IndexOf(",");
												if (tb >= 0)
												{
													llurl = llurl.Substring(0, tb);
												}
											}
										}
									}
									catch (Exception ex)
									{
										// The error is written at once, and the item continues
										// with whatever llurl holds, which may be empty.
										writer.Write("<br>" + oListItem.Name + ":'URL' column error: " + ex.Message);
										dmp += "<br>" + ex.StackTrace;
									}
								}
								else
								{
									// use the *STANDARD* DOCLIB COLUMN
									llurl = oListItem["FileRef"].ToString();
								}
                                if (trace)
                                {
									dmp += "<br>FileRef=" + llurl;									
								}
								// use whatever URL is given..
								if (llurl != "")
								{
									// create container
									// get extension
									string ext = llurl.ToLower().Substring(llurl.Length - 4, 4);
									if (trace)
									{
										dmp += "<br/>Filename=" + llurl + " (" + ext + ")";
									}
									// Three encodings of the same URL: llscript for javascript:
									// href arguments, lljs for the JW script block, and llurl for
									// HTML attributes.
									string llscript = ScriptArgEncode(llurl);
									string lljs = HttpUtility.JavaScriptStringEncode(llurl);
									llurl = AttrEncode(llurl);

									// The same Silverlight rule as for RSS; it is tested before
									// every other extension branch.
									if (_UseSilverlightPlayer && ext != ".mov" && ext != ".3gp" && ext != ".flv" && ext != ".f4v" && ext != ".avi" && ext != ".swf")
									{
										//
										if (!sfnd)
										{
											OS += "<div id='SilverlightMediaPlayerHost" + playerIDc + "'>";
											OS += "<OBJECT ID=\"" + AESilverPodPlayerID + "\" type=\"application/x-silverlight-2\" data=\"data:application/x-silverlight-2,\" width=" + _PlayerWidth + " height=" + _PlayerHeight + ">";
											OS += "<PARAM NAME=source VALUE=\"/_layouts/clientbin/mediaplayer.xap\">";
											OS += "<PARAM NAME=enableHtmlAccess VALUE=true>";
											OS += "<PARAM NAME=windowless VALUE=true>";
											// initial video
											string video = "";
											OS += "<PARAM NAME=initParams value='mediaSource=" + video + "' />";
											//
											OS += "</OBJECT>";
											OS += "</div>";
											// only add once
											sfnd = true;
										}
										//
										lit += "<p style='margin-top:5px;margin-bottom:0px'>";
										lit += "<a href=\"JavaScript:setSLplayer" + playerIDc + "('" + llscript + "');\">" + spPlayPic + "play Video</a></p>";
									}
									else if (ext == ".mov" || ext == ".mp4" || ext == ".m4v" || ext == ".3gp")
									{
										//
										if (useHtml5)
										{
											// ipad, iphone, ipod compatible (h264 codec only)
											if (!jfnd)
											{
												OJ += "<video id='AEH5PodcastPlayer" + playerIDc + "' class=AEPCvideo style='background-color:#555' width='" + _PlayerWidth + "' height='" + _PlayerHeight + "' controls><source src='" + llurl + "'>Your browser does not support HTML5 video</video><br/>";
												jfnd = true;
											}
											//
											lit += "<p style='margin-top:5px;margin-bottom:0px'>";
											lit += "<a href=\"JavaScript:setH5player" + playerIDc + "('" + llscript + "');\">" + spPlayPic + "play Video</a></p>";
										}
										else
										{
											if (!qfnd)
											{
												OQ += "<EMBED type=\"video/quicktime\" pluginspage=\"http" + SSLa + "://www.apple.com/quicktime/download/\" src=\"" + llurl + "\" name=\"AEQTPodcastPlayer" + playerIDc + "\" ID=\"AEQTPodcastPlayer" + playerIDc + "\" width=" + _PlayerWidth + " height=" + _PlayerHeight + " autoplay=\"false\" controller=\"true\"></EMBED><br/>";
												qfnd = true;
											}
											//
											lit += "<p style='margin-top:5px;margin-bottom:0px'>";
											lit += "<a href=\"JavaScript:setQTplayer" + playerIDc + "('" + llscript + "');\">" + spPlayPic + "play Video</a></p>";
										}
									}
									else if (ext == ".mp3")
									{
										// 
										lit += "<p style='margin-top:5px; margin-bottom:3px'>";
										if (useHtml5)
										{
											lit += "<audio controls><source src='" + llurl + "' type='audio/mpeg'>Your browser does not support the audio element.</audio>";
										}
										else if (_SimplePlayer)
										{
											// get simple web resources
											string AEsimpleresURL = "";
											if (SPVersion >= 15) { AEsimpleresURL = "/_layouts/15/images/RalleRix/player_mp3_mini.swf"; }
											else { AEsimpleresURL = Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.player_mp3_mini.swf"); }
											lit += "<object type=\"application/x-shockwave-flash\" data=\"" + AEsimpleresURL + "\" width=\"" + _PlayerWidth + "\" height=\"20\" id=\"audioplayer" + playerIDc + "\">";
											lit += "<param name=\"movie\" value=\"" + AEsimpleresURL + "\" />";
											lit += "<param name=\"FlashVars\" value=\"mp3=" + llurl + "&slidercolor=999999\" />";
											lit += "<param name=\"bgcolor\" value=\"#c0c0c0\" />";
											lit += "</object>";
										}
										else
										{
											// get fancy resources
											string AEresURL = "";
											if (SPVersion >= 15) { AEresURL = "/_layouts/15/images/RalleRix/player.swf"; }
											else { AEresURL = Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.player.swf"); }
											//
											lit += "<object type=\"application/x-shockwave-flash\" data=\"" + AEresURL + "\" width=\"290\" height=\"24\" id=\"audioplayer" + playerIDc + "\">";
											lit += "<param name=\"movie\" value=\"" + AEresURL + "\" />";
											lit += "<param name=\"FlashVars\" value=\"playerID=" + playerIDc + "&bg=0xf8f8f8&leftbg=0xeeeeee&lefticon=0x666666&rightbg=0xcccccc&rightbghover=0x999999";
											lit += "&righticon=0x666666&righticonhover=0xFFFFFF&text=0x666666&slider=0x666666&track=0xFFFFFF&border=0x666666&loader=0x9FFFB8";
											lit += "&soundFile=" + llurl + "\" />";
											lit += "<param name=\"quality\" value=\"high\" />";
											lit += "<param name=\"menu\" value=\"false\" />";
											lit += "<param name=\"bgcolor\" value=\"#FFFFFF\" />";
											lit += "</object>";
										}
										lit += "</p>";
									}
									else if (ext == ".m4a" || ext == ".wav" || ext == ".wma")
									{
										// .m4a, .wav and .wma get an inline embed per item, with
										// no shared player.
										lit += "<embed height='20' src='" + llurl + "' volume='50' loop='false' controls='console' autostart='FALSE' width='" + _PlayerWidth + "' PLUGINSPAGE='http://www.apple.com/quicktime/download/win.html'></embed><br/>";
									}
									else if (ext == ".flv" || ext == ".f4v" || ext == ".swf")
									{
										if (!vfnd)
										{
											// get JW player resources
											string ljsURL = "";
											// The JW player is embedded through swfobject,
											// registered in CreateChildControls; the first
											// matching file becomes its initial file.
											if (SPVersion >= 15) { ljsURL = "/_layouts/15/images/RalleRix/MediaPlayer.swf"; }
											else { ljsURL = Page.ClientScript.GetWebResourceUrl(GetType(), "RalleRix.MediaPlayer.swf"); }
											//
											OV += "<script type='text/javascript'>";
											OV += "var flashvars = { file:'" + lljs + "',autostart:'false' };";
											OV += "var params = { allowfullscreen:'true', allowscriptaccess:'always', wmode:'transparent' };";
											OV += "var attributes = { id:'AEJWPodcastPlayer" + playerIDc + "', name:'AEJWPodcastPlayer" + playerIDc + "' };";
											OV += "swfobject.embedSWF('" + ljsURL + "','AEJWcontainer" + playerIDc + "','" + _PlayerWidth + "','" + _PlayerHeight + "','9.0.0','false', flashvars, params, attributes);";
											OV += "</script>";
											// swfobject replaces this paragraph with the player,
											// so the text remains only when Flash is unavailable.
											OV += "<p id='AEJWcontainer" + playerIDc + "'>Please install the Flash Plugin</p>";
											OV += "<br/>";
											// add JW stuff only once!
											vfnd = true;
										}
										//
										lit += "<p style='margin-top:5px;margin-bottom:0px'>";
										lit += "<a href=\"JavaScript:setJWplayer" + playerIDc + "('" + llscript + "');\">" + spPlayPic + "play Video</a></p>";
									}
									else
									{
										//
										if (!wfnd)
										{
											// Every other extension, including .avi when
											// Silverlight is enabled, falls through to the shared
											// Windows Media object.
											OW += "<OBJECT ID=\"AEWMPodcastPlayer" + playerIDc + "\" width=" + _PlayerWidth + " height=" + _PlayerHeight + " classid=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\" codebase=\"http" + SSLa + "://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=6,0,02,902\" standby=\"Loading Microsoft Windows Media Player components...\" type=\"application/x-oleobject\" align=\"middle\">";
											OW += "<PARAM name=\"URL\" value=\"" + llurl + "\">";
											OW += "<PARAM name=\"AutoStart\" value=\"false\">";
											OW += "<PARAM name=\"ShowStatusBar\" value=\"True\">";
											OW += "<PARAM NAME=\"showControls\" value=\"true\">";
											OW += "<PARAM NAME=\"uimode\" value=\"mini\">";
											OW += "<PARAM NAME=\"DisplayBackColor\" value=\"0\">";
											// 
											OW += "<EMBED type=\"application/x-mplayer2\" pluginspage=\"http" + SSLa + "://www.microsoft.com/Windows/MediaPlayer/\" SRC=\"" + llurl + "\" name=\"AEWMPodcastPlayer" + playerIDc + "\" width=" + _PlayerWidth + " height=" + _PlayerHeight + " AutoStart=false></EMBED>";
											OW += "</OBJECT>";
											OW += "<br/>";
											wfnd = true;
										}
										//
										lit += "<p style='margin-top:5px;margin-bottom:0px'>";
										lit += "<a href=\"JavaScript:setWMplayer" + playerIDc + "('" + llscript + "');\">" + spPlayPic + "play Video</a></p>";
									}
								}
                                // Template-rendered items get no separator, so the template
                                // controls its own layout.
                                if (string.IsNullOrEmpty(_Template))
                                {
									lit += "<hr style='height:1px; color:#999999'>";
								}
								// increase pcnt
								pcnt += 1;
								// Counted after the item, so with NbrItems at 0 or less exactly
								// one item renders.
								if (pcnt >= _NbrItems) { break; }
							}
						}
						catch (Exception ex)
						{
							// A failure inside the item loop adds a message, flushes through
							// WriteOutput and returns; the finally block still disposes the site
							// and web.
							lit += "<br>List Access Error/" + pcnt.ToString() + ":" + ex.Message;
							if (trace)
							{
								dmp += "<br>" + ex.StackTrace;
							}
							WriteOutput(writer, headerText, lib);
							return;
						}
					}
					catch (Exception ex)
					{
						lit += "Sharepoint List not found: " + urlSrc + "<br>" + ex.Message;
					}
					finally
					{
						// The web is disposed before the site it was opened from.
						if (oWeb != null) { oWeb.Dispose(); }
						if (oSite != null) { oSite.Dispose(); }
					}
				}


				// finalize playlist
				// set up script
				string Script = "";
				// Only one player kind gets its script function and markup, by priority HTML5,
				// then QuickTime, JW, Windows Media, Silverlight; play links of any other
				// collected kind have no matching function on the page.
				if (useHtml5)
				{
					Script += "<script type=\"text/javascript\">\n";
					Script += "function setH5player" + playerIDc + "(file) {\n";
					Script += "  var video=document.getElementById('AEH5PodcastPlayer" + playerIDc + "');\n";
					Script += "  video.setAttribute('src', file);\n";
					Script += "  video.load();\n";
					Script += "  video.play();\n";
					Script += "}\n";
					Script += "</script>\n";
					Script += OJ;
				}
                else if (qfnd)
				{
					Script += "<script type=\"text/javascript\">\n";
					Script += "function setQTplayer" + playerIDc + "(file) {\n";
					Script += "  document.getElementById('AEQTPodcastPlayer" + playerIDc + "').SetURL(file);\n";
					Script += "  document.getElementById('AEQTPodcastPlayer" + playerIDc + "').Play();\n";
					Script += "}\n";
					Script += "</script>\n";
					Script += OQ;
				}
				else if (vfnd)
				{
					Script += "<script type=\"text/javascript\">\n";
					Script += "function setJWplayer" + playerIDc + "(file) {\n";
					Script += "  document.getElementById('AEJWPodcastPlayer" + playerIDc + "').sendEvent('LOAD', file);\n";
					Script += "  document.getElementById('AEJWPodcastPlayer" + playerIDc + "').sendEvent('PLAY');\n";
					Script += "}\n";
					Script += "</script>\n";
					Script += OV;
				}
				else if (wfnd)
				{
					Script += "<script type=\"text/javascript\">\n";
					Script += "function setWMplayer" + playerIDc + "(file) {\n";
					Script += "  document.getElementById('AEWMPodcastPlayer" + playerIDc + "').controls.stop();\n";
					Script += "  document.getElementById('AEWMPodcastPlayer" + playerIDc + "').URL = file;\n";
					Script += "  document.getElementById('AEWMPodcastPlayer" + playerIDc + "').controls.Play();\n";
					Script += "}\n";
					Script += "</script>\n";
					Script += OW;
				}
				else if (sfnd)
				{
					Script += "<script type=\"text/javascript\">\n";
					Script += "function setSLplayer" + playerIDc + "(file) {\n";
					Script += "  var ph = document.getElementById('SilverlightMediaPlayerHost" + playerIDc + "')\n";
					Script += "  var obj = ph.getElementsByTagName('object');\n";
					Script += "  var p = obj[0].Content.MediaPlayer;\n";
					Script += "  p.AutoPlay = true;\n";
					Script += "  p.MediaSource = file;\n";
					Script += "}\n";
					Script += "</script>\n";
					Script += OS;
				}

				// set up two columns, playlist either left or right
				if (playlistPosition == "left")
				{
					// "left" puts the item list in the first column and the player in the second.
					lit = "<table class=AEPCplaylist><tr><td valign=top>" + lit + "</td><td valign=top>" + Script + "</td></tr></table>";
				}
				else if (playlistPosition == "right")
				{
					lit = "<table class=AEPCplaylist><tr><td valign=top>" + Script + "</td><td valign=top>" + lit + "</td></tr></table>";
				}
				else
				{
					// below, right justified:
					lit = Script + lit;
				}
				// add small iTUNES button
				if (!string.IsNullOrEmpty(_iTunesID))
				{
					lit += "<p align=right style='margin-top:0px'>";
					// Uses the public iTunesID property; the ID goes into the link unencoded.
					lit += "<a href='https://podcasts.apple.com/us/podcast/" + iTunesID + "' target=_blank title='subscribe in iTunes..'>";
					lit += "<img src='" + obImg + "iTunes.gif' border=0></a></p>";
				}
			}
			else
			{
				// empty URL
				lit = "Please specify a Podcast feed!";
			}

			// The normal path ends here; error paths that call WriteOutput themselves produce the
			// same output order.
			WriteOutput(writer, headerText, lib);
		}

		// write header, content, license info, custom css and trace output
		private void WriteOutput(HtmlTextWriter writer, string headerText, string lib)
		{
			// Output order: header, body, license text, custom CSS, then the trace list.
			if (!string.IsNullOrEmpty(headerText))
            {
				writer.Write(headerText);
			}
			//
			writer.Write(lit);
			//
			// license info
			//
			if (lib != "") { writer.Write("<br>" + lib); }
			// add custom css
			if (!string.IsNullOrEmpty(cssStyle))
			{
				writer.Write("<style>" + cssStyle + "</style>");
			}
			if (trace)
			{
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");
			}

		}

		// encode a value for an HTML attribute in single or double quotes
		private static string AttrEncode(string s)
		{
			// HtmlAttributeEncode output is extended with an apostrophe replacement so the value
			// also stays whole inside single-quoted attributes; "a'b&c" becomes "a&#39;b&amp;c".
			return HttpUtility.HtmlAttributeEncode(s).Replace("'", "&#39;");
		}

		// encode a value as a quoted JavaScript string argument inside a javascript: href
		private static string ScriptArgEncode(string s)
		{
			// Escapes the value for a single-quoted JavaScript string, turns '<' and '>' into \x3c
			// and \x3e, and doubles '%' as %25, because browsers percent-decode a javascript: URL
			// before running it; AttrEncode then handles the attribute layer.
			string js = s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
				.Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3c").Replace(">", "\\x3e")
				.Replace("%", "%25");
			return AttrEncode(js);
		}

		// absolute http or https URL
		private static bool IsWebUrl(string s)
		{
			Uri u;
			// Only trimmed absolute http or https URLs pass; relative paths or any other scheme
			// leave the RSS title unlinked.
			return Uri.TryCreate(s.Trim(), UriKind.Absolute, out u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Static, so every instance and request in the application domain shares it;
		/// RenderContents sets it during the license check.
		/// </summary>
		public static string licenseInfo = "";

	}
}
