/*
 * Covers the request tab and RequestService: the top ten, search, sending a request and its
 * popups, and the time windows that decide whether a song or an artist counts as recent. Tests
 * seed songs, requests, history and queue rows and then read the tab as text. RequestTab cuts the
 * screen text from the request header up to the streams header.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Host;
using Xunit;

namespace PrivaLor.Tests
{
    public class RequestTests : AppTest
    {
        static void Requested(int songId, DateTime when) =>
            Sql("INSERT INTO requests (songID, message, requested) VALUES (@p0, '', @p1)", songId, when);

        string RequestTab
        {
            get
            {
                string screen = ScreenText;
                int start = screen.IndexOf("== Request ==");
                // IndexOf gives -1 for a missing header, and Substring then throws, so both
                // headers must be on screen with the streams one after the request one.
                return screen.Substring(start, screen.IndexOf("== Streams ==") - start);
            }
        }

        [Fact]
        public void TheTopTenListsTheMostRequestedSongsWithTheirCount()
        {
            for (int id = 1; id <= 12; id++)
            {
                Song(id, "Artist " + id, "Title " + id);
                // Song id is requested id times, so song 12 leads with 12 requests and songs 1 and
                // 2 fall out of the ten.
                for (int n = 0; n < id; n++)
                {
                    Requested(id, DateTime.Now.AddDays(-2));
                }
            }
            StartApp();

            WaitFor(() => RequestTab.Contains("Title 3"), "the top ten");
            string expected = "Top 10 requests" + Environment.NewLine;
            for (int id = 12; id >= 3; id--)
            {
                expected += "  Artist " + id + " | Title " + id + " | " + id + "x | [Request]" + Environment.NewLine;
            }
            Assert.Equal("== Request ==" + Environment.NewLine + expected, RequestTab);
        }

        [Fact]
        public void SearchListsEnabledSongsOneCharacterShowsTheTopTenAndSpacesChangeNothing()
        {
            Song(1, "Guns N' Roses", "Sweet Child O' Mine", "1987", 356);
            Song(2, "Gunshot", "Uitgeschakeld");
            // Songs 2 and 3 have names starting with Guns, but one is disabled and the other is
            // type 1, so neither may appear in results.
            Sql("UPDATE songs SET enabled = 0 WHERE ID = 2");
            Song(3, "Gunsmoke", "Jingle");
            Sql("UPDATE songs SET song_type = 1 WHERE ID = 3");
            Song(4, "Toto", "Africa");
            StartApp();
            Tap("Request");
            WaitFor(() => RequestTab.Contains("Top 10 requests"), "the top ten");
            // Song 1's 356 s is shown as 05: 56, with a space after the colon.
            string found = "== Request ==" + Environment.NewLine + "  Guns N' Roses | Sweet Child O' Mine | Tijd: 05: 56 | [Request]" + Environment.NewLine;

            Type("searchSong", "Guns");
            WaitFor(() => RequestTab == found, "the enabled song");
            Type("searchSong", "  ");
            Assert.Equal(found, RequestTab);
            // A single character brings back the top ten header instead of search results; with no
            // requests seeded, the list under it is empty.
            Type("searchSong", "G");
            Assert.Equal("== Request ==" + Environment.NewLine + "Top 10 requests" + Environment.NewLine, RequestTab);

            // A search overtaken by a newer one adds nothing to the newer list.
            string toto = "== Request ==" + Environment.NewLine + "  Toto | Africa | Tijd: 04: 00 | [Request]" + Environment.NewLine;
            Type("searchSong", "Guns");
            Type("searchSong", "Toto");
            WaitFor(() => RequestTab.Contains("Toto | Africa"), "the newer search");
            // The pause lets the overtaken Guns search finish, so the check proves its results are
            // dropped and not appended.
            Thread.Sleep(1000);
            Assert.Equal(new[] { "Toto" }, Run(() => ViewModel<MenuPages.Request>().searchSongs.Select(song => song.requestSongArtist)));
            Assert.Equal(toto, RequestTab);

            // Each word matches on its own, and only enabled songs are found.
            Type("searchSong", "Gun i");
            // Song 4 has an i but no Gun, and songs 2 and 3 match both words but are excluded, so
            // only song 1 remains.
            WaitFor(() => RequestTab == found, "the enabled song matching both words");
            Type("searchSong", "Toto");
            WaitFor(() => RequestTab == toto, "Toto again");
            // The apostrophes in the name must not break the search.
            Type("searchSong", "Guns N' Roses");
            WaitFor(() => RequestTab == found, "the song with quotes in its name");
        }

        [Fact]
        public void RequestingASongStoresItAndThePopupHidesAfterThreeSeconds()
        {
            Song(3, "Toto", "Africa");
            StartApp();
            Tap("Request");
            Type("searchSong", "Africa");
            WaitFor(() => RequestTab.Contains("Toto | Africa"), "the song");

            Tap("request_3");
            WaitFor(() => RequestTab.Contains("Nummer aangevraagd!" + Environment.NewLine + "Toto - Africa is aangevraagd!"), "the popup");
            Assert.Equal(1, Scalar<int>("SELECT COUNT(*) FROM requests WHERE songID = 3 AND username = 'Melrorel request' AND played = 0 AND requested > NOW() - INTERVAL 1 MINUTE"));

            // A second request while the popup shows shows its own popup, which hides in turn.
            Tap("request_3");
            WaitFor(() => RequestTab.Contains("Nummer onlangs aangevraagd"), "the second popup");
            WaitFor(() => !RequestTab.Contains("Nummer onlangs aangevraagd"), "the popup to hide");
        }

        [Fact]
        public void ARequestThatCannotBeSentShowsTheOepsPopup()
        {
            Song(3, "Toto", "Africa");
            StartApp();
            Tap("Request");
            Type("searchSong", "Africa");
            WaitFor(() => RequestTab.Contains("Toto | Africa"), "the song");
            // With the API proxy pointed at a free port that nothing listens on, the request
            // fails.
            HostPlatform.ApiProxy.Address = new Uri("http://127.0.0.1:" + FreePort());

            Tap("request_3");
            WaitFor(() => RequestTab.Contains("Oeps!" + Environment.NewLine + "Er is iets misgegaan"), "the popup");
        }

        [Fact]
        public void ASongRequestedFromTheTopTenAfterASearchIsConfirmedWithItsArtistAndTitle()
        {
            Song(1, "Queen", "Bohemian Rhapsody");
            Requested(1, DateTime.Now.AddDays(-2));
            History(1, "Queen", "Bohemian Rhapsody", DateTime.Now.AddHours(-2), 355);
            Song(2, "Toto", "Africa");
            StartApp();
            Tap("Request");
            Type("searchSong", "Africa");
            WaitFor(() => RequestTab.Contains("Toto | Africa"), "the search");
            // One character brings back the top ten, whose only entry is song 1, so the tap below
            // requests from that list and not from the search.
            Type("searchSong", "A");

            Tap("request_1");
            WaitFor(() => RequestTab.Contains("Nummer aangevraagd!" + Environment.NewLine + "Queen - Bohemian Rhapsody is aangevraagd!"), "the popup");
        }

        [Theory]
        [InlineData(54, true)]
        [InlineData(56, false)]
        public async Task ASongCountsAsRequestedLatelyForLessThan55Minutes(int minutesAgo, bool lately)
        {
            Song(1, "Toto", "Africa");
            // 54 and 56 minutes fall on either side of the 55-minute boundary.
            Requested(1, DateTime.Now.AddMinutes(-minutesAgo));
            StartApp();

            Assert.Equal(lately, await new RequestService().isRequested(1));
        }

        [Theory]
        [InlineData(30, true)]
        [InlineData(31, false)]
        public async Task ASongCountsAsPlayedLatelyAmongTheLast30OfTheQueue(int place, bool lately)
        {
            Queue(1, "Toto", "Africa");
            // Place minus one copies of song 2 are queued after song 1, so song 1 sits at the
            // given place counting back from the latest entry.
            for (int i = 1; i < place; i++)
            {
                Queue(2, "Queen", "Under Pressure");
            }
            StartApp();

            Assert.Equal(lately, await new RequestService().isPlayed(1));
        }

        [Theory]
        [InlineData(54, 120, true)]
        [InlineData(56, 120, false)]
        [InlineData(120, 54, true)]
        [InlineData(120, 56, false)]
        [InlineData(null, 54, true)]
        [InlineData(120, null, false)]
        public async Task AnArtistCountsAsPlayedLatelyWhenRequestedOrPlayedLessThan55MinutesAgo(int? requestedAgo, int? playedAgo, bool lately)
        {
            // Both songs share an artist, so requests or plays of song 2 count against song 1.
            Song(1, "Queen", "Bohemian Rhapsody");
            Song(2, "Queen", "Under Pressure");
            // A null age leaves that table without a row; a request or a play under 55 minutes is
            // enough on its own.
            if (requestedAgo != null)
            {
                Requested(2, DateTime.Now.AddMinutes(-requestedAgo.Value));
            }
            if (playedAgo != null)
            {
                History(2, "Queen", "Under Pressure", DateTime.Now.AddMinutes(-playedAgo.Value), 248);
            }
            StartApp();

            Assert.Equal(lately, await new RequestService().isArtistPlayed(1));
        }
    }
}
