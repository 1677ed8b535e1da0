/*
 * Checks switching between the two radio streams from the streams tab. The constructor seeds a
 * history row for the default stream and a songs_hardstyle row for the dance stream, then starts
 * the app, so each test begins on the default stream with a song to show for either. Tests compare
 * the media queue's addresses with the two constants and read the stored stream choice from
 * Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaManager;
using MediaManager.Playback;
using MediaManager.Player;
using PrivaLor.Services;
using PrivaLor.ViewModels;
using Xunit;

namespace PrivaLor.Tests
{
    public class StreamsTests : AppTest
    {
        const string Melrorel = "http://203.0.113.10:8040/melrorel?type=http&nocache=1";
        const string Dance = "http://203.0.113.10:8000/dance";

        MainViewModel Player => ViewModel<MainViewModel>();

        public StreamsTests()
        {
            History(5, "Toto", "Africa", DateTime.Now.AddMinutes(-1), 300);
            Sql("INSERT INTO songs_hardstyle (artist, title, date_start, duration) VALUES (@p0, @p1, @p2, @p3)", "Headhunterz", "Dragonborn", DateTime.Now.AddMinutes(-1), 240);
            StartApp();
        }

        [Fact]
        public void HardstyleStopsTheStreamStoresTheChoiceAndPlaysTheDanceStream()
        {
            Tap("btnPushPlay");
            WaitFor(() => Player.lblSongInfo == "Toto - Africa", "the PrivaLor stream's song");
            List<MediaPlayerState> states = new List<MediaPlayerState>();
            // Recording starts only now, so it captures the switch alone: stopped, then buffering,
            // then playing.
            EventHandler<StateChangedEventArgs> record = (sender, e) => states.Add(e.State);
            CrossMediaManager.Current.StateChanged += record;

            Tap("Streams");
            Tap("Melrorel Hardstyle");
            WaitFor(() => Player.lblSongInfo == "Headhunterz - Dragonborn", "the dance stream's song");
            CrossMediaManager.Current.StateChanged -= record;
            Assert.Equal(new[] { MediaPlayerState.Stopped, MediaPlayerState.Buffering, MediaPlayerState.Playing }, states);
            // The stored setting reads false once the dance stream is chosen and true again after
            // switching back.
            Assert.False(Run(() => Settings.MelrorelStream()));
            Assert.Equal(new[] { Dance }, CrossMediaManager.Current.Queue.MediaItems.Select(item => item.MediaUri));
        }

        [Fact]
        public void PrivaLorSwitchesBackFromTheDanceStream()
        {
            // This test starts playback through the stream choice itself, without pressing play
            // first.
            Tap("Streams");
            Tap("Melrorel Hardstyle");
            WaitFor(() => Player.lblSongInfo == "Headhunterz - Dragonborn", "the dance stream's song");

            Tap("PrivaLor");
            WaitFor(() => Player.lblSongInfo == "Toto - Africa", "the PrivaLor stream's song");
            Assert.True(Run(() => Settings.MelrorelStream()));
            Assert.Equal(new[] { Melrorel }, CrossMediaManager.Current.Queue.MediaItems.Select(item => item.MediaUri));
        }
    }
}
