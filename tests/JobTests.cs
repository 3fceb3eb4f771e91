/*
 * Renders the part once or twice per test and checks that titles, dates, descriptions and players
 * appear in order. One test reads the feed served by Site, and the other reads the "Podcasts"
 * library of the shared host.
 */
using System;
using Xunit;

namespace RalleRix.Tests
{
	/// <summary>
	/// The part's two jobs: a podcast feed, and a SharePoint library, as a playlist with players
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void ShowsTheFirstEpisodesOfAFeedWithTheirPlayers()
		{
			// Only two items are asked for, so the third episode's title must be missing; the
			// header template takes the feed's title.
			string html = Site.Render("", Site.Chrome, "FeedURL=" + Site.FeedUrl, "NbrItems=2", "Header={title}");

			Site.AssertInOrder(html, "Team Talk",
				"<a class=AEPCtitle href='http://127.0.0.1/kick-off' target=_blank>Kick-off</a>", "Mon, 02 Nov 2026 09:00:00 GMT",
				"We meet the new colleagues, look back on the summer and plan the projects of the coming months together with&hellip;",
				"<audio controls><source src='/media/kick-off.mp3' type='audio/mpeg'>",
				"<strong>Site tour</strong>", "Mon, 09 Nov 2026 09:00:00 GMT", "A short video walk through the new office. Questions: &lt;podcast@team.example&gt;",
				"('/media/site-tour.mp4');");
			Assert.Contains("<video id='AEH5PodcastPlayer", html);
			Assert.DoesNotContain("Year in review", html);
		}

		[Fact]
		public void ShowsALibraryNewestFirstWithAPlayerByFileType()
		{
			// With no view given, the items come out newest first, and the file extension decides
			// which player each one gets.
			string html = Site.Render("", Site.Chrome, "FeedURL=Podcasts");

			Site.AssertInOrder(html,
				"<strong>Episode three</strong>", new DateTime(2026, 11, 3, 8, 30, 0).ToString("g"), "<embed height='20' src='/Podcasts/three.wma'",
				"<strong><a class=AEPCtitle href='http://127.0.0.1/episodes/two-o&#39;clock'>Episode two o&#39;clock</a></strong>",
				new DateTime(2026, 11, 2, 8, 30, 0).ToString("g"), "Questions: &lt;podcast@team.example&gt;", "('/Podcasts/two o\\&#39;clock.flv');",
				"<strong>Episode one</strong>", new DateTime(2026, 11, 1, 8, 30, 0).ToString("g"), "<audio controls><source src='/Podcasts/one.mp3'");

			// A Template property replaces the item layout; placeholders take column values, and
			// the apostrophe comes out HTML-encoded.
			html = Site.Render("", Site.Chrome, "FeedURL=Podcasts", "Template=<p>{Title} ({Name})</p>");

			Site.AssertInOrder(html, "<p>Episode three (three.wma)</p>", "<p>Episode two o&#39;clock (two o&#39;clock.flv)</p>", "<p>Episode one (one.mp3)</p>");
			Assert.Contains("file:'/Podcasts/two o\\u0027clock.flv'", Site.Render("", Site.Firefox, "FeedURL=Podcasts"));
		}
	}
}
