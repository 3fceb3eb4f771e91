/*
 * Each test renders the part with one setting changed and checks the output for the expected
 * message or markup. Some tests pass a farm build to Host.Render directly, because the part's
 * checks and image paths depend on it. One test builds its own host to give it a web.config key.
 */
using System;
using Xunit;

namespace RalleRix.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the jobs rest on
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// The newest item's title; its presence shows that the part drew its content and was not
		/// stopped by a check.
		/// </summary>
		private const string Content = "Episode three";

		[Fact]
		public void EvaluationCountsThirtyDaysFromTheInstallDate()
		{
			// Installed ten days ago, so 30 − 10 = 20 days are left; the message only shows with
			// edit set, in the editor parts.
			string html = Site.Host.Render(Site.SP2019, "", Site.Chrome, new[] { "FeedURL=Podcasts", "InstallDate=" + DateTime.Now.AddDays(-10).ToString("s") }, true);
			Assert.Contains(Content, html);
			Assert.Contains("<font color=green>30 day Evaluation period: 20 days left</font>", html);

			// After 31 days the evaluation has expired, and the content is left out.
			html = Site.Render("", Site.Chrome, "FeedURL=Podcasts", "InstallDate=" + DateTime.Now.AddDays(-31).ToString("s"));
			Assert.Contains("30 day Evaluation period has expired!<br><b><a href=", html);
			Assert.DoesNotContain(Content, html);
		}

		[Fact]
		public void RefusesLicenceKeysThatDoNotHold()
		{
			// Each row holds a farm build, a licence key and the message that has to replace the
			// content.
			string[,] cases = {
				{ Site.SP2019, "AEPC-2-1-30000-5-0", "Invalid License Key" },
				{ Site.SP2019, "AEPC-2-one-30000-5-0", "License Key Error" },
				{ Site.SP2019, "AEPC-2-1-28000-5-0", "No valid SP 2019 License Key" },
				{ "16.0.4351.1000", "AEPC-2-1-27000-5-0", "No valid SP 2016 License Key" },
			};
			for (int i = 0; i < cases.GetLength(0); i++)
			{
				string html = Site.Host.Render(cases[i, 0], "", Site.Chrome, new[] { "FeedURL=Podcasts", "LicenseKey=" + cases[i, 1] }, false);
				Assert.Contains(cases[i, 2] + "<br><b><a href=", html);
				Assert.DoesNotContain(Content, html);
			}

			// A new host with a key in its web.config has no library, so it reads the feed
			// instead.
			Host host = Host.Create("<add key='AEPC' value='AEPC-2-1-30000-5-0' />");
			string keyed = host.Render(Site.SP2019, "", Site.Chrome, new[] { "FeedURL=" + Site.FeedUrl }, false);
			Assert.Contains("Invalid License Key<br><b><a href=", keyed);
		}

		[Fact]
		public void OptionsPlaceThePlaylistAndAddStylesLinksAndTrace()
		{
			// Options are "name=value" pairs split by '|'.
			string html = Site.Render("", Site.Chrome, "FeedURL=Podcasts", "Options=playlist=left|css=.AEPCitem{color:red}|trace=1|detaillink=1");
			Assert.Contains("<table class=AEPCplaylist><tr><td valign=top><strong><a class=AEPCtitle onclick=", html);
			Assert.Contains("/Podcasts/Forms/DispForm.aspx?ID=3', title:'Details'", html);
			Assert.Contains("<style>.AEPCitem{color:red}</style>", html);
			Assert.Contains("<ul style='font:8pt Consolas;", html);

			// The header template takes the feed's title, description and image, and HTML-encodes
			// the description.
			html = Site.Render("", Site.Firefox, "FeedURL=" + Site.FeedUrl, "Options=playlist=right|html5=1", "Header=<h3>{title}</h3>{description}<img src='{image}'>");
			Assert.Contains("<h3>Team Talk</h3>News from the team, every week. Questions: &lt;podcast@team.example&gt;<img src='/_layouts/15/images/RalleRix/play.gif'>", html);
			Assert.Contains("<table class=AEPCplaylist><tr><td valign=top><script", html);
			Assert.Contains("<audio controls><source src='/media/kick-off.mp3'", html);
		}

		[Fact]
		public void SwitchedOffPartsRenderNothing()
		{
			// The part is switched off either by the query string or by a Title ending in
			// "/disabled"; either way its div must stay empty apart from whitespace.
			foreach (string html in new[] {
				Site.Render("AEdisabled=1", Site.Chrome, "FeedURL=Podcasts"),
				Site.Render("", Site.Chrome, "FeedURL=Podcasts", "Title=Podcasts/disabled") })
			{
				Assert.Matches("<div id=\"Podcast\">\\s*</div>", html);
			}
		}

		[Fact]
		public void MobileAndChromeBrowsersGetHtml5Players()
		{
			// Mobile user agents get HTML5 players even though they aren't the Chrome agent.
			string[] agents = { "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X)", "Mozilla/5.0 (Linux; Android 14; Pixel 8)" };
			foreach (string agent in agents)
			{
				Assert.Contains("<audio controls>", Site.Render("", agent, "FeedURL=" + Site.FeedUrl));
			}
			string flash = Site.Render("", Site.Firefox, "FeedURL=" + Site.FeedUrl);
			Assert.Contains("application/x-shockwave-flash", flash);
			Assert.DoesNotContain("<audio", flash);
			// The "useragent" query parameter overrides the request header.
			Assert.Contains("<audio controls>", Site.Render("useragent=iphone", Site.Firefox, "FeedURL=" + Site.FeedUrl));

			// At build 14 with html5 set, the part's IE=10 meta must come before the page's IE=8
			// one.
			string html = Site.Host.Render("14.0.7015.1000", "", Site.Firefox, new[] { "FeedURL=" + Site.FeedUrl, "Options=html5=1" }, false);
			Site.AssertInOrder(html, "content=\"IE=10\"", "content=\"IE=8\"");
		}

		[Fact]
		public void FeedsLoadOrSayWhyNot()
		{
			// Port 1 on loopback doesn't serve the feed, so loading it fails and the part reports
			// why.
			Assert.Contains("Unable to load Podcast feed: ", Site.Render("", Site.Chrome, "FeedURL=http://127.0.0.1:1/feed.xml"));
			Assert.Contains("Please specify a Podcast feed!", Site.Render("", Site.Chrome, "FeedURL="));

			// At build 14, the image and the player come from WebResource.axd, and the iTunes
			// image from _layouts without the 15.
			string html = Site.Host.Render("14.0.7015.1000", "", Site.Firefox, new[] { "FeedURL=" + Site.FeedUrl, "iTunesID=id123" }, false);
			Assert.Contains("<img src='/WebResource.axd?d=", html);
			Assert.Contains("<object type=\"application/x-shockwave-flash\" data=\"/WebResource.axd?d=", html);
			Assert.Contains("<a href='https://podcasts.apple.com/us/podcast/id123' target=_blank title='subscribe in iTunes..'><img src='/_layouts/images/RalleRix/iTunes.gif'", html);

			// At build 15, the same images and player come from _layouts/15 instead.
			html = Site.Host.Render("15.0.4569.1000", "", Site.Firefox, new[] { "FeedURL=" + Site.FeedUrl, "iTunesID=id123" }, false);
			Assert.Contains("<img src='/_layouts/15/images/RalleRix/play.gif'", html);
			Assert.Contains("data=\"/_layouts/15/images/RalleRix/player.swf\"", html);
			Assert.Contains("<img src='/_layouts/15/images/RalleRix/iTunes.gif'", html);
		}

		[Fact]
		public void ListsViewsAndColumnsAreReadAsNamed()
		{
			// A FeedURL that isn't a URL names a list, and "List:View" also names a view.
			Assert.Contains("Sharepoint List not found: Nowhere<br>", Site.Render("", Site.Chrome, "FeedURL=Nowhere"));
			Assert.Contains("Sharepoint View not found: Newest", Site.Render("", Site.Chrome, "FeedURL=Podcasts:Newest"));
			Site.AssertInOrder(Site.Render("", Site.Chrome, "FeedURL=Podcasts:Oldest first"), "Episode one", "Episode two", "Episode three");

			string html = Site.Render("", Site.Chrome, "FeedURL=Podcasts", "Options=urlcolumn=Media");
			Assert.Contains("<embed height='20' src='http://media.example/three.wma' ", html);
			Assert.DoesNotContain(", Episode", html);

			// A Number column whose name contains "Rating" is drawn as stars: here four filled and
			// one empty for the value 4.
			string stars = "<img src='/_layouts/15/images/RatingsSmallStarFilled.png' />";
			html = Site.Render("", Site.Chrome, "FeedURL=Podcasts", "Template=<p>{Title}: {Rating (0-5)}</p>");
			Assert.Contains("<p>Episode three: " + stars + stars + stars + stars + "<img src='/_layouts/15/images/RatingsSmallStarEmpty.png' /></p>", html);

			// The query string's "feed" reaches the part through the filter connection and
			// replaces the FeedURL property.
			html = Site.Render("feed=Podcasts", Site.Chrome, "FeedURL=" + Site.FeedUrl);
			Assert.Contains(Content, html);
			Assert.DoesNotContain("Kick-off", html);
		}
	}
}
