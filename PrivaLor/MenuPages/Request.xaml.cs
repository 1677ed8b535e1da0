/*
 * A Xamarin.Forms view that lists the ten most requested songs, searches songs as the user types,
 * and sends a song request when a row's button is pressed. The constructor sets up a one-shot hide
 * timer and starts the top-ten load. Text changes switch between the top-ten container and the
 * search list, and searchResult fills searchSongs from RequestService. Button_Clicked maps the
 * pressed button to a song id, runs the request checks and shows a popup, then enables the timer,
 * whose Elapsed handler hides the popup on the main thread. The view state lives in searchSongs,
 * topTenSongs and the popup controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Request : ContentView
    {
        /// <summary>
        /// One-shot timer that hides the popup three seconds after a request result. Setting
        /// Enabled to true starts the countdown, and PopupMessage stops it whenever a new popup is
        /// shown.
        /// </summary>
        private Timer timerPopup;

        /// <summary>
        /// Filled by loadTopTenList and reached through BindingContext = this; Button_Clicked also
        /// searches it for artist and title.
        /// </summary>
        public IList<songView> topTenSongs { get; set; }
        /// <summary>
        /// Replaced by a new empty list on every search of two or more characters. searchResult
        /// compares this reference to spot results that arrive after a newer search has started.
        /// </summary>
        public IList<songView> searchSongs { get; set; }
        public Request()
        {
            InitializeComponent();

            timerPopup = new Timer();
            timerPopup.Interval = 3000;
            // With AutoReset off, Elapsed fires once per enabling, so the popup hides once instead
            // of repeatedly.
            timerPopup.AutoReset = false;
            timerPopup.Enabled = false;
            timerPopup.Elapsed += new ElapsedEventHandler(TimerPopup_Elapsed);

            musicList.IsVisible = false;
            // loadTopTenList is async void, so the constructor returns before the data arrives;
            // the list appears once the query finishes and binds the view.
            loadTopTenList();
        }
        private void TimerPopup_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Timer events run off the UI thread, so the popup change is marshalled back to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Empty texts fade the popup out.
                PopupMessage("", "");
            });
        }
        private void searchSong_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchResultString = searchSong.Text;
            searchResultString = searchResultString.Trim();
            // Whitespace-only input returns early and leaves both lists exactly as they were. An
            // empty box shows the top ten again.
            if (searchResultString == "" && searchSong.Text != "")
            {
                return;
            }

            // A single character shows the top ten again; for example, "a" shows the top ten and
            // "ab" searches.
            if (searchResultString.Length > 1)
            {
                // The fresh list must exist before searchResult runs, because searchResult
                // captures it to detect stale results.
                searchSongs = new List<songView>();
                topTenContainer.IsVisible = false;

                musicList.IsVisible = true;
                searchResult(searchResultString);

            } else {
                topTenContainer.IsVisible = true;
                musicList.IsVisible = false;

            }
        }

        private async void searchResult(string search)
        {
            RequestService service = new RequestService();
            // Keeps the list that belongs to this search for the staleness check after the await.
            IList<songView> songs = searchSongs;

            DataTable result = await service.SearchSong(search);
            // Index counts the rows as they are added, starting at zero, and drives
            // songView.RowColor.
            int index = 0;
            // A newer search has started a fresh list since, so this search's late results are dropped.
            if (result != null && songs == searchSongs)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    int songId = Convert.ToInt32(result.Rows[i]["ID"].ToString());
                    string artist = result.Rows[i]["artist"].ToString();
                    string title = result.Rows[i]["title"].ToString();
                    // Duration is in seconds. For example, 185 gives Floor(185/60) = 3 minutes and
                    // 185 % 60 = 5 seconds, and both are padded to "03" and "05".
                    decimal duration = Convert.ToDecimal(result.Rows[i]["duration"]);
                    int minutes = Convert.ToInt32(Math.Floor(duration / 60));
                    int seconds = Convert.ToInt32(duration % 60);
                    searchSongs.Add(new songView()
                    {
                        requestButton = "request_" + songId.ToString(),
                        requestId = songId.ToString(),
                        requestSongTitle = Functions.WordWrap(title, 48, true),
                        requestSongArtist = Functions.WordWrap(artist, 33, true),
                        requestTime = "Tijd: " + (minutes < 10 ? "0" + minutes.ToString() : minutes.ToString()) +  ": "  + (seconds < 10 ? "0" + seconds.ToString() : seconds.ToString()),
                        Index = index
                    });
                    index++;
                }


                // Assigning ItemsSource rebinds the list to the completed results.
                requestList.ItemsSource = searchSongs;
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {


        }


        private async void loadTopTenList()
        {
            topTenSongs = new List<songView>();

            // Counts the requests per song, sorts the songs by that count with the highest first,
            // and keeps at most ten rows from offset zero.
            string selectTopTenQuery = "SELECT s.id AS ID, s.title, s.artist, COUNT(s.ID) as cnt FROM songs s INNER JOIN requests r ON s.ID = r.songID GROUP BY s.ID, s.artist, s.title ORDER BY cnt DESC LIMIT 0, 10;";
            RequestService service = new RequestService();
            DataTable result = await service.getDataMusic(selectTopTenQuery);
            int index = 0;
            if (result != null)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    string songId = result.Rows[i]["ID"].ToString();
                    string songTitle = result.Rows[i]["title"].ToString();
                    string songArtist = result.Rows[i]["artist"].ToString();
                    // The request count takes the slot that search rows use for duration, and
                    // shows as, for example, "7x".
                    string songCount = result.Rows[i]["cnt"].ToString();

                    topTenSongs.Add(new songView()
                    {
                        requestId = songId,
                        requestSongTitle = Functions.WordWrap(songTitle, 48, true),
                        requestSongArtist = Functions.WordWrap(songArtist, 33, true),
                        requestTime = songCount + "x",
                        requestButton = "request_" + songId,
                        Index = index
                    });
                    index++;
                }
                // BindingContext is set only when the query returns a table; on null it is not set
                // here.
                BindingContext = this;
            }
        }

        /// <summary>
        /// Shows the popup with the given texts, also over one still shown, and stops the pending
        /// hide so that the caller starts it anew. Empty texts only fade it out.
        /// </summary>
        private async void PopupMessage(string header, string message)
        {
            if (header != "")
            {
                // Stopping the timer keeps an earlier pending hide from fading out this new popup.
                // The caller enables it again afterwards.
                timerPopup.Stop();
                popupMessage.IsVisible = true;  //Show popup message.
                // Centring the anchor makes the scale animation grow from the middle of the popup.
                popupMessage.AnchorX = 0.5;
                popupMessage.AnchorY = 0.5;

                popupHeader.Text = header;
                popupText.Text = message;

                // define animations
                
                var scaleAnimation = new Animation((f) => popupMessage.Scale = f, 0.5, 1, Easing.SinInOut);
                var fadeAnimation = new Animation((f) => popupMessage.Opacity = f, 0.2, 1, Easing.SinInOut);
                // Both named animations run for 250 ms, scaling from 0.5 and fading from 0.2 up to
                // 1. Committing under the same name again replaces an animation that is still
                // running.
                scaleAnimation.Commit(popupMessage, "popupScaleAnimation", 150, 250);
                fadeAnimation.Commit(popupMessage, "popupFadeAnimation", 150, 250);
                
            } else {



                // IsVisible is cleared only after the 200 ms fade completes.
                await Task.WhenAny(
                popupMessage.FadeTo(0, 200, Easing.SinInOut)
                );

                popupMessage.IsVisible = false;  //Hide popup message.
            }
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            string Artist = "";
            string Title = "";

            // ClassId carries the same "request_<id>" text that is stored in
            // songView.requestButton, which is what the lookups below match on.
            string requestSongId = ((Button)sender).ClassId;

            // Artist and title are looked up only for the confirmation text: in the search results,
            // then in the top ten when the search results don't hold the song.
            if (searchSongs != null)
            {
                foreach(var song in searchSongs)
                {
                    if(song.requestButton == requestSongId)
                    {
                        Artist = song.requestSongArtist;
                        Title = song.requestSongTitle;
                        break;
                    }
                }
            }
            if (Artist == "" && topTenSongs != null)
            {
                foreach (var song in topTenSongs)
                {
                    if (song.requestButton == requestSongId)
                    {
                        Artist = song.requestSongArtist;
                        Title = song.requestSongTitle;
                        break;
                    }
                }
            }
            
            
            // Takes the text after the last underscore. For example, "request_42" has its
            // underscore at index 7, giving "42" and songId 42. When parsing fails, nothing is
            // requested and no popup appears.
            int indexUnderscore = requestSongId.LastIndexOf("_");
            if (int.TryParse(requestSongId.Substring(indexUnderscore + 1, requestSongId.Length - indexUnderscore - 1), out int songId))
            {
                RequestService service = new RequestService();

                // The checks run in order and stop at the first one that is true. requestSong runs
                // only when the song is not recently requested, not recently played and its artist
                // is not recently played; a false result from it shows the error popup.
                if ( await service.isRequested(songId))
                {
                    PopupMessage("Nummer onlangs aangevraagd", "Dit nummer is onlangs al aangevraagd en zal snel te horen zijn!");
                    timerPopup.Enabled = true;
                } else if (await service.isPlayed(songId))
                {
                    PopupMessage("Nummer onlangs gedraaid", "Jouw aanvraag is onlangs gedraaid." + Environment.NewLine + "Probeer het later nog eens!");
                    timerPopup.Enabled = true;
                } else if (await service.isArtistPlayed(songId))
                {
                    PopupMessage("Artiest onlangs gedraaid", "Er is onlangs al een nummer van deze artiest gedraaid." + Environment.NewLine + "Probeer het later nog eens");
                    timerPopup.Enabled = true;
                } else if (await service.requestSong(songId))
                {
                    PopupMessage("Nummer aangevraagd!", Artist + " - " + Title + " is aangevraagd!");
                    timerPopup.Enabled = true;
                } else
                {
                    PopupMessage("Oeps!", "Er is iets misgegaan bij het aanvragen van jouw nummer." + Environment.NewLine + "Probeer het zometeen nog eens!");
                    timerPopup.Enabled = true;
                }
            }
        }

        private void requestList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Row model shared by the top-ten and search lists.
        /// </summary>
        public class songView
        {
            public int Index { get; set; }
            public string requestId { get; set; }
            public string requestSongTitle { get; set; }
            public string requestSongArtist { get; set; }
            public string requestTime { get; set; }
            public string requestButton { get; set; }
            /// <summary>
            /// Alternates the row colours by Index: rows 0, 2, 4 get dark grey and rows 1, 3, 5 get
            /// black.
            /// </summary>
            public Color RowColor
            {
                get
                {
                    if (this.Index % 2 == 0) //if even
                        return Color.FromHex("#1D1D1D");
                    else
                        return Color.Black;
                }
            }
        }
    }
}
