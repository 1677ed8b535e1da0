/*
 * Switches the shared CrossMediaManager player between two fixed streams, a dance stream and the
 * melrorel stream, through two bound commands. Each command first stores the choice with
 * Settings.setMelrorelStream, which MainViewModel's song lookups read, and then plays the matching
 * address. When the other stream is first in the queue, playback is stopped and the queue cleared
 * before the new stream starts. On TV devices, each command keeps the screen on after playing.
 */
using MediaManager;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Player;
using MediaManager.Queue;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PrivaLor.ViewModels
{
    public class StreamsViewModel : ContentView
    {
        public ICommand btnStreamHardstyle { get; private set; }

        public ICommand btnStreamMelrorel { get; private set; }
        public StreamsViewModel()
        {
            btnStreamHardstyle = new Command(streamHardstyle);

            btnStreamMelrorel = new Command(streamPrivaLor);
        }

        private async void streamHardstyle()
        {
            IMediaQueue queue = MediaManager.CrossMediaManager.Current.Queue;

            // Only the first queued item is checked to decide whether a different stream must be
            // stopped first.
            if (queue.MediaItems.Count > 0)
            {
                if (queue.MediaItems[0].MediaUri == "http://203.0.113.10:8040/melrorel?type=http&nocache=1")
                {
                    await MediaManager.CrossMediaManager.Current.Stop();
                    queue.MediaItems.Clear();
                    Services.Settings.setMelrorelStream(false);
                    // The queue was cleared above, so the dance stream plays as the only item.
                    await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8000/dance");
                    await queue.MediaItems.UpdateMediaItems();
                }
                else
                {

                    // The dance stream is played again whatever the current state, even if it is
                    // already playing.
                    Services.Settings.setMelrorelStream(false);
                    await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8000/dance");
                }
            }
            else
            {
                Services.Settings.setMelrorelStream(false);
                await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8000/dance");
                await queue.MediaItems.UpdateMediaItems();
            }

            if (DeviceInfo.Idiom == DeviceIdiom.TV) DeviceDisplay.KeepScreenOn = true;

        }
        private async void streamPrivaLor()
        {
            IPlaybackManager mediaPlayer = MediaManager.CrossMediaManager.Current;
            // The state is read before any await, so the choice below reflects the player as the
            // command was pressed.
            var state = mediaPlayer.State;
            IMediaQueue queue = MediaManager.CrossMediaManager.Current.Queue;

            if (queue.MediaItems.Count > 0)
            {
                if (queue.MediaItems[0].MediaUri == "http://203.0.113.10:8000/dance")
                {
                    await MediaManager.CrossMediaManager.Current.Stop();
                    queue.MediaItems.Clear();
                    Services.Settings.setMelrorelStream(true);

                    await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8040/melrorel?type=http&nocache=1");
                }
                else if (state == MediaPlayerState.Stopped)
                {
                    Services.Settings.setMelrorelStream(true);
                    await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8040/melrorel?type=http&nocache=1");
                }
            }
            else
            {
                Services.Settings.setMelrorelStream(true);
                await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8040/melrorel?type=http&nocache=1");
            }

            if (DeviceInfo.Idiom == DeviceIdiom.TV) DeviceDisplay.KeepScreenOn = true;

        }
    } // EOF StreamsViewModel
}
