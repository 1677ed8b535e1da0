/*
 * Exercises the player view model against song history and queue rows. Tapping play fills the now,
 * previous and next labels and a countdown, and a second tap stops playback and clears them. A
 * commercial blanks the now-on-air labels. The countdown holds at zero until a later lookup finds
 * the next song, and the test checks that the change notifications from that lookup arrive on the
 * main thread.
 */
using System;
using System.Collections.Generic;
using Host;
using MediaManager;
using MediaManager.Library;
using PrivaLor.ViewModels;
using Xunit;

namespace PrivaLor.Tests
{
    public class PlayerTests : AppTest
    {
        MainViewModel Player => ViewModel<MainViewModel>();

        [Fact]
        public void PlayShowsTheSongsOnAirWithACountdownAndPressingAgainStops()
        {
            Song(7, "Toto", "Africa");
            History(6, "Queen", "Under Pressure", DateTime.Now.AddMinutes(-5), 240);
            History(5, "Guns N' Roses", "Sweet Child O' Mine", DateTime.Now.AddSeconds(-60), 300);
            // The queued song supplies the next labels; the history rows supply now and previous.
            Queue(7, "Toto", "Africa");
            StartApp();

            Tap("btnPushPlay");
            WaitFor(() => Player.lblSongInfo == "Guns N' Roses - Sweet Child O' Mine" && Player.lblArtistNext == "Toto" && Player.trackCounter != "", "the songs on air");
            MainViewModel player = Player;
            Assert.Equal(new[] { "Guns N' Roses", "Sweet Child O' Mine", "Queen", "Under Pressure", "Africa" },
                new[] { player.lblArtistNow, player.lblTitleNow, player.lblArtistPrevious, player.lblTitlePrevious, player.lblTitleNext });
            // 300 s from a minute ago, plus the 10 s margin, leaves about 4:10.
            Assert.Matches(@"^- 4:(0\d|1[01])$", player.trackCounter);
            Assert.Equal("media_stop_red.ico", player.playImage);
            // The media queue's current item must carry the same artist and title as the labels.
            IMediaItem item = CrossMediaManager.Current.Queue.Current;
            Assert.Equal(("Guns N' Roses", "Sweet Child O' Mine"), (item.Artist, item.Title));

            Tap("btnPushPlay");
            WaitFor(() => Player.lblSongInfo == "Stream gestopt" && Player.trackCounter == "", "the stream to stop");
            Assert.Equal("media_play_green.ico", player.playImage);
            Assert.All(new[] { player.lblArtistNow, player.lblTitleNow, player.lblArtistPrevious, player.lblTitlePrevious, player.lblArtistNext, player.lblTitleNext }, Assert.Empty);
        }

        [Fact]
        public void ACommercialShowsCommercialBreakAndBlanksNowOnAir()
        {
            History(5, "Toto", "Africa", DateTime.Now.AddMinutes(-4), 200);
            // SongType 1 marks this row as a commercial; it started 10 s ago, so it is the newest
            // history entry.
            History(9, "Jingle", "Reclame", DateTime.Now.AddSeconds(-10), 60, songType: 1);
            StartApp();

            Tap("btnPushPlay");
            WaitFor(() => Player.lblSongInfo == "Commercial break" && Player.trackCounter != "", "the commercial break");
            Assert.Equal(("", ""), (Player.lblArtistNow, Player.lblTitleNow));
        }

        [Fact]
        public void TheCountdownHoldsAtZeroOnceTheSongShouldHaveEndedAndTheNextLookupSetsTheLabelsOnTheMainThread()
        {
            // A 60 s song that started 10 minutes ago has long ended, so the countdown has nothing
            // left to count.
            History(5, "Toto", "Africa", DateTime.Now.AddMinutes(-10), 60);
            StartApp();

            Tap("btnPushPlay");
            WaitFor(() => Player.trackCounter == "- 0:00", "the countdown at 0:00");
            Assert.Equal("Toto - Africa", Player.lblSongInfo);

            // The song has ended, so the song-info timer looks again 6 s later.
            List<string> offMainThread = new List<string>();
            Player.PropertyChanged += (sender, e) =>
            {
                // A notification raised while invoke is required came from a background thread;
                // the list is locked because the handler may run on several threads.
                if (HostPlatform.Current.IsInvokeRequired)
                {
                    lock (offMainThread)
                    {
                        offMainThread.Add(e.PropertyName);
                    }
                }
            };
            // Inserted only after the handler is attached, so the label updates that follow are
            // recorded.
            History(6, "Queen", "Under Pressure", DateTime.Now, 248);
            WaitFor(() => Player.lblSongInfo == "Queen - Under Pressure" && Player.lblTitlePrevious == "Africa", "the next song");
            lock (offMainThread)
            {
                Assert.Empty(offMainThread);
            }
        }
    }
}
