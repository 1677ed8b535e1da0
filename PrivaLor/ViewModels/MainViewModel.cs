/*
 * Drives the player page around the shared CrossMediaManager player. One command starts or stops a
 * fixed stream, and the player's state changes swap the button icon, switch a one-second countdown
 * timer on or off, and start song lookups. setSongTitle fetches the song history and the current
 * song from RequestService, fills the bound labels, works out when the song ends and arms a
 * one-shot timer for that moment; when that timer fires, the lookup runs again, so the loop
 * continues until playback stops. The countdown timer reads endTime, which setSongTitle writes,
 * and shows the time left in trackCounter. Both timers elapse on pool threads, so their label
 * updates are posted to the main thread.
 */
using MediaManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaLor.ViewModels
{
    public class MainViewModel : BindableObject
    {

        private string songInfo = "";
        private string trackTime = "";

        private string mediaStateImage = "";
        /// <summary>
        /// Expected end of the current song plus a 10-second margin. It starts as now, so the
        /// countdown shows 0:00 until a lookup sets it.
        /// </summary>
        private DateTime endTime = DateTime.Now;

        /// <summary>
        /// Replaced in setSongTitle by an nl-NL-based format with a comma as decimal separator and
        /// no group separator. It parses the duration when the thread culture is not nl-NL.
        /// </summary>
        private NumberFormatInfo nfi;
        private System.Timers.Timer timerSongInfo;
        private System.Timers.Timer timerCountdown;
        #region Methods
        public MainViewModel()
        {
            // Every play goes to the melrorel stream, so the stored choice is forced to match
            // before any song lookups read it.
            Services.Settings.setMelrorelStream(true);
            mediaStateImage = "media_play_green";
            playImage = mediaStateImage;

            btnPlay = new Command(btnPlay_CommandAsync);
            nfi = new CultureInfo("en-US", false).NumberFormat;
            timerSongInfo = new System.Timers.Timer();
            timerSongInfo.Elapsed += TimerSongInfo_Elapsed;
            // Fires once per arming; setSongTitle sets a new Interval and starts it again for each
            // song.
            timerSongInfo.AutoReset = false;

            MediaManager.CrossMediaManager.Current.StateChanged += Current_StateChanged;
            timerCountdown = new System.Timers.Timer();
            timerCountdown.Interval = 1000;
            timerCountdown.Elapsed += TimerCountdown_Elapsed;
            // Ticks every second while enabled. The Play command and the Playing state enable it;
            // Stop and the Stopped state disable it.
            timerCountdown.AutoReset = true;
            timerCountdown.Enabled = false;
        }

        /// <summary>
        /// Fires once at the expected end of the current song (or after a fallback delay) to fetch
        /// the next song's data. It runs on a thread-pool thread, so the lookup that sets the bound
        /// labels runs on the main thread.
        /// </summary>
        private void TimerSongInfo_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(setSongTitle);
            timerSongInfo.Enabled = false;
        }
        private void TimerCountdown_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: with endTime 3 min 5 s ahead, TotalMinutes is about 3.08 and Seconds is 5,
            // giving "3:05". Once endTime has passed, dt is negative, so the fixed "0:00" is shown
            // instead.
            var dt = endTime - DateTime.Now;

            if (endTime >= DateTime.Now)
            {
                countDownTimerLabel = string.Format("{0}:{1:00}", (int)dt.TotalMinutes, dt.Seconds);
            }
            else
            {
                countDownTimerLabel = "0:00";
            }

            // trackCounter raises PropertyChanged, so it is set on the main thread, while the
            // label text is computed on the timer's thread.
            Device.BeginInvokeOnMainThread
            (() =>
            {
                trackCounter = "- " + countDownTimerLabel;

            });
        }



        public ICommand btnPlay { get; }

        public string playImage
        {
            // The stored value is a base name; the getter appends the extension, so
            // "media_stop_red" binds as "media_stop_red.ico". Only the setter raises the change.
            get { return string.Format("{0}.ico", mediaStateImage); }
            set
            {
                mediaStateImage = value;
                OnPropertyChanged("playImage");
            }
        }
        private string countDownTimerLabel = "";

        /// <summary>
        /// Toggles playback: it plays the stream when nothing is playing and stops it otherwise.
        /// The icon, song lookups and label resets come from Current_StateChanged, not from here.
        /// </summary>
        private async void btnPlay_CommandAsync()
        {
            Services.Settings.setMelrorelStream(true);
            // The same address string is compared by StreamsViewModel to tell which stream is
            // queued, so both must match exactly.
            Uri uri = new Uri(@"http://203.0.113.10:8040/melrorel?type=http&nocache=1");
            if (!MediaManager.CrossMediaManager.Current.IsPlaying())
            {
                lblSongInfo = "Bezig met verbinden...";

                var item = await MediaManager.CrossMediaManager.Current.Play(uri.AbsoluteUri);
                if (item != null)
                {
                    // Each metadata change from the stream overwrites the summary label with
                    // "artist - title".
                    item.MetadataUpdated += MediaItem_MetadataUpdated;
                    item.MetadataUpdated += (sender, args) =>
                    {
                        string title = args.MediaItem.Title;
                        string artist = args.MediaItem.Artist;
                    };
                    // The countdown starts when Play returned an item (the Playing state starts it
                    // too, and Stopped stops it); a null item leaves the button and timer untouched.
                    timerCountdown.Enabled = true;
                }
            }
            else
            {
                await MediaManager.CrossMediaManager.Current.Stop();
                timerCountdown.Enabled = false;
            }
        }

        /// <summary>
        /// Only Playing, Buffering and Stopped are handled; any other state leaves the icon, timers
        /// and labels as they are.
        /// </summary>
        private void Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
        {
            if (e.State == MediaManager.Player.MediaPlayerState.Playing)
            {
                mediaStateImage = "media_stop_red";
                playImage = mediaStateImage;
                timerCountdown.Enabled = true;

                // Each entry into Playing runs a fresh lookup, which arms the song timer again.
                setSongTitle();
            }
            else if (e.State == MediaManager.Player.MediaPlayerState.Buffering)
            {
                lblSongInfo = "Buffering...";
            }
            else if (e.State == MediaManager.Player.MediaPlayerState.Stopped)
            {
                mediaStateImage = "media_play_green";
                playImage = mediaStateImage;
                lblSongInfo = "Stream gestopt";
                timerCountdown.Enabled = false;
                // Playback has ended, so this call only disables the song timer. ClearSongInfo
                // then blanks the song labels but leaves lblSongInfo showing the stopped message.
                setSongTitle();
                ClearSongInfo();
            }
        }
        private void ClearSongInfo()
        {            

            trackCounter = "";
            lblArtistNow = "";
            lblTitleNow = "";

            lblArtistPrevious = "";
            lblTitlePrevious = "";

            lblArtistNext = "";
            lblTitleNext = "";
        }
        /// <summary>
        /// Asks for the history of the stream selected in the stored setting. Each null field
        /// becomes an empty string, so no label binds to null.
        /// </summary>
        private async System.Threading.Tasks.Task SetSongHistory()
        {
            SongHistory songHistory = await RequestService.GetSongHistory(Services.Settings.MelrorelStream());

            lblArtistNow = songHistory.CurrentArtist != null ? songHistory.CurrentArtist : "";
            lblTitleNow = songHistory.CurrentTitle != null ? songHistory.CurrentTitle : "";

            lblArtistPrevious = songHistory.PreviousArtist != null ? songHistory.PreviousArtist : "";
            lblTitlePrevious = songHistory.PreviousTitle != null ? songHistory.PreviousTitle : "";

            lblArtistNext = songHistory.NextArtist != null ? songHistory.NextArtist : "";
            lblTitleNext = songHistory.NextTitle != null ? songHistory.NextTitle : "";
        }

        private string artistNow = "";
        public string lblArtistNow
        {
            get { return artistNow; }
            set
            {
                // Unchanged values raise no notification here. lblArtistNext, lblTitleNext and
                // trackCounter notify on every set.
                if (value != artistNow)
                {
                    artistNow = value;
                    OnPropertyChanged("lblArtistNow");
                }
            }
        }

        private string titleNow = "";
        public string lblTitleNow
        {
            get { return titleNow; }
            set
            {
                if (value != titleNow)
                {
                    titleNow = value;
                    OnPropertyChanged("lblTitleNow");
                }
            }
        }

        private string artistPrevious = "";
        public string lblArtistPrevious
        {
            get { return artistPrevious; }
            set
            {
                if (value != artistPrevious)
                {
                    artistPrevious = value;
                    OnPropertyChanged("lblArtistPrevious");
                }
            }
        }

        private string titlePrevious = "";
        public string lblTitlePrevious
        {
            get { return titlePrevious; }
            set
            {
                if (value != titlePrevious)
                {
                    titlePrevious = value;
                    OnPropertyChanged("lblTitlePrevious");
                }
            }
        }

        private string artistNext = "";
        public string lblArtistNext
        {
            get { return artistNext; }
            set
            {
                artistNext = value;
                OnPropertyChanged("lblArtistNext");
            }
        }

        private string titleNext = "";
        public string lblTitleNext
        {
            get { return titleNext; }
            set
            {
                titleNext = value;
                OnPropertyChanged("lblTitleNext");
            }
        }

        public string lblSongInfo
        {
            get { return songInfo; }
            set
            {
                if (value != songInfo)
                {
                    songInfo = value;
                    OnPropertyChanged("lblSongInfo");
                }
            }
        }
        public string trackCounter
        {
            get { return trackTime; }
            set
            {
                trackTime = value;
                OnPropertyChanged("trackCounter");
            }
        }

        /// <summary>
        /// Runs from the Playing state handler, from the Stopped handler and from the song timer,
        /// which posts it to the main thread. Because it is async void, callers do not wait for the
        /// lookups.
        /// </summary>
        private async void setSongTitle()
        {
            if (MediaManager.CrossMediaManager.Current.IsPlaying())
            {
                // Awaited, so the current song below is set last: for a commercial it blanks the
                // now-on-air labels that the history has just filled.
                await SetSongHistory();


                RequestService requestService = new RequestService();
                // The list holds artist, title, start time, duration in seconds and a commercial
                // flag at indices 0 to 4, as read below.
                List<string> currentSong = await requestService.GetCurrentSong(Services.Settings.MelrorelStream());
                DateTime dtToday = DateTime.Now;
                DateTime dtStartOfSong = DateTime.Now;

                // A null result arms no timer, so the next lookup waits for another Playing state.
                if (currentSong != null)
                {
                    // Index 0 is the artist and index 1 the title, as addMessage below receives them;
                    // any non-empty list must hold at least two entries or this throws.
                    MediaManager.CrossMediaManager.Current.Queue.Current.Title = currentSong.Count > 0 ? currentSong[1] : "Geen data";
                    MediaManager.CrossMediaManager.Current.Queue.Current.Artist = currentSong.Count > 0 ? currentSong[0] : "Geen data";

                    if (currentSong.Count > 0)
                    {
                        nfi = new CultureInfo("nl-nl", true).NumberFormat;
                        nfi.NumberGroupSeparator = "";
                        nfi.NumberDecimalSeparator = ",";


                        CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                        culture.NumberFormat.NumberDecimalSeparator = ",";
                        decimal duration;
                        // The flag is read as an integer string: "0" means a song, any other
                        // integer means a commercial, and text that is not an integer throws.
                        bool isCommercial = Convert.ToBoolean(Convert.ToInt32(currentSong[4]));
                        // addMessage posts the label changes to the main thread, so they may land
                        // after the ones set below.
                        addMessage(currentSong[0], currentSong[1], isCommercial);

                        // The start time is parsed with the thread culture.
                        dtStartOfSong = Convert.ToDateTime(currentSong[2]);
                        var secs = currentSong[3];
                        // The duration may use a dot as decimal separator; it is switched to a
                        // comma so nl-NL parsing, or nfi's elsewhere, reads "183.5" as 183.5, not 1835.
                        secs = secs.Replace(".", ",");
                        // On an nl-NL thread, the default conversion already reads a comma as the
                        // decimal mark; any other culture uses nfi, which was set up the same way
                        // above.
                        duration = (culture.Name == "nl-NL") ? Convert.ToDecimal(secs) : Convert.ToDecimal(secs, nfi);
                        // From here on, dtStartOfSong holds the song's end time.
                        dtStartOfSong = dtStartOfSong.AddSeconds(Convert.ToDouble(duration));
                        // Example: start 12:00:00, duration 183.5 s, now 12:01:00 gives an end at
                        // 12:03:03.5, so 123,500 ms plus the 10,000 ms margin makes 133,500 ms.
                        var diffInMilliseconds = (dtStartOfSong - dtToday).TotalMilliseconds;
                        diffInMilliseconds += 10000;
                        // Get time when song ends


                        endTime = DateTime.Now;
                        // Same moment in seconds, so the countdown reaches 0:00 when the next
                        // lookup fires, margin included.
                        var diffInSeconds = (dtStartOfSong - dtToday).TotalSeconds;
                        diffInSeconds += 10;
                        endTime = endTime.AddSeconds(diffInSeconds);


                        // If the song has already ended, for example when the data is stale, the
                        // next lookup runs after 6 seconds.
                        if (diffInMilliseconds < 0) diffInMilliseconds = 6000;

                        timerSongInfo.Interval = diffInMilliseconds;
                        timerSongInfo.Enabled = true;
                        timerSongInfo.Start();
                    }
                    else
                    {
                        // An empty list means no song data, so the lookup is tried again in 15
                        // seconds.
                        timerSongInfo.Interval = 15000;
                        timerSongInfo.Enabled = true;
                        timerSongInfo.Start();
                    }
                }
            }
            else
            {
                // Not playing ends the lookup loop: the timer is disabled and is only armed again
                // by a later lookup during playback.
                timerSongInfo.Enabled = false;
                timerSongInfo.Stop();
            }
        }

        private void addMessage(string artistName, string songTitle, bool isCommercial)
        {

            Device.BeginInvokeOnMainThread
            (() =>
            {
                // During a commercial the summary shows a fixed text and the now-on-air labels are
                // blanked; otherwise it shows "artist - title".
                lblSongInfo = isCommercial ? "Commercial break" : artistName + " - " + songTitle;
                lblArtistNow = isCommercial ? "" : artistName;
                lblTitleNow = isCommercial ? "" : songTitle;
            });
        }

        private void MediaItem_MetadataUpdated(object sender, MediaManager.Media.MetadataChangedEventArgs e)
        {
            // Whichever runs last, this or addMessage, decides the summary text.
            lblSongInfo = e.MediaItem.Artist + " - " + e.MediaItem.Title;
        }
        #endregion
    } // EOF MainViewModel
}
