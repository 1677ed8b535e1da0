/*
 * Drives a home screen that shows recently played tracks and the programme now on air, both read
 * as tables through RequestService. The constructor starts a one-second timer and calls
 * LoadProgram. Each time the timer fires it is stopped and loadSongHistory runs on the main
 * thread. The first run loads five tracks into ShowHome, and later runs poll the two newest
 * tracks. Each run re-arms the timer for the time left in the current track, or for ten seconds,
 * and unless it returns early it swaps a later programme into programData.
 */
using System;
using Xamarin.Forms;
using System.Data;
using System.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Timers;
using MediaManager;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Globalization;
using Xamarin.Forms.Xaml;

namespace PrivaLor.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HomeViewModel : ContentPage
    {
        private MenuPages.Home h;
        private int counter = 0;
        /// <summary>
        /// Starts at 1000 ms with AutoReset, but the Elapsed handler stops it and every branch of
        /// loadSongHistory after the query sets a new interval and re-enables it, so it acts as a
        /// one-shot timer re-armed after each fetch.
        /// </summary>
        private System.Timers.Timer songTimer;
        DateTime playedAt;
        DateTime dateNow;
        private bool isShown = false;
        private CultureInfo nfi;

        /// <summary>
        /// LoadProgram sets this false on tablets and true elsewhere; it notifies through the
        /// PropertyChanged event declared in this class.
        /// </summary>
        public bool isVisible
        {
            get
            {
                return this.isShown;
            }
            set
            {
                this.isShown = value;
                this.RaisePropertyChanged("isVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public HomeViewModel()
        {
            playedAt = DateTime.Now;
            dateNow = DateTime.Now;

            songTimer = new System.Timers.Timer();
            songTimer.AutoReset = true;
            songTimer.Elapsed += SongTimer_Elapsed;
            songTimer.Interval = 1000;
            songTimer.Enabled = true;
            ShowHome = new ObservableCollection<HomeList>();
            programData = new ObservableCollection<ProgramDatas>();

            LoadProgram();
        }

        public ObservableCollection<HomeList> showHome;
        public ObservableCollection<ProgramDatas> _programData;
        /// <summary>
        /// defaultSongs is the row count for the first load and maxSongs caps ShowHome; index lets
        /// only one cell animate per OnAppearing.
        /// </summary>
        private int defaultSongs = 5;
        private int maxSongs = 50;
        int index = 0;

        public ObservableCollection<ProgramDatas> programData
        {
            get => _programData;
            set
            {
                _programData = value;
                OnPropertyChanged("programData");
            }
        }

        public ObservableCollection<HomeList> ShowHome
        {
            get => showHome;
            set
            {
                showHome = value;
                OnPropertyChanged("ShowHome");
            }
        }

        public DateTime PlayedAt
        {
            get => playedAt;
            set
            {
                playedAt = value;
                OnPropertyChanged("PlayedAt");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            index = 0;
        }

        private async void SongTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Stopped so no second fetch can start while this one runs; loadSongHistory re-arms
            // it.
            songTimer.Stop();
            songTimer.Enabled = false;
            await Task.Run(() =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Elapsed is raised off the main thread, so the bound collection is changed on
                    // the main thread. An empty list asks for five rows (defaultSongs), and any
                    // other list asks for two: the current track and the one before it.
                    loadSongHistory(ShowHome.Count == 0 ? defaultSongs : 2);
                });
            });
        }

        private async void ViewCell_Appearing(object sender, EventArgs e)
        {
            counter++;
            if (index == 0)
            {
                index++;

                // With max at 1 the loop runs once with step 1, adding 500 to 1500, so the slide
                // lasts 2000 ms.
                int max = 1;
                int animation = 1500;
                for (int i = 0; i < max; i++)
                {
                    int step = i + 1;
                    animation += 500 / (step * step);
                }
                uint msAnimation = uint.Parse(animation.ToString());
                var viewCell = sender as ViewCell;
                // Places the cell one screen height below its spot, in device-independent units
                // (pixel height divided by density), then bounces it up into place.
                viewCell.View.TranslationY = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                await viewCell.View.TranslateTo(0, 0, msAnimation, Easing.BounceIn);
            }
        }

        public async void LoadProgram()
        {
            // On tablets the programme block is hidden and no query is made.
            if (Device.Idiom == TargetIdiom.Tablet)
                isVisible = false;
            else
            {
                isVisible = true;
                string preQry = "SELECT * FROM programma WHERE weekdag = (SELECT weekday(NOW()) + 1 AS weekdag) AND ((SELECT current_time()) BETWEEN start AND stop);";
                RequestService service = new RequestService();
                DataTable dataTable = await service.getDataWebsite(preQry);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    string fotoKlant = dataTable.Rows[0]["foto"].ToString() != "" ? dataTable.Rows[0]["foto"].ToString() : "unkown-person.gif";
                    string programmaNaam = dataTable.Rows[0]["programma"].ToString();
                    string DJName = dataTable.Rows[0]["dj"].ToString();
                    string vanTijd = dataTable.Rows[0]["start"].ToString();
                    string totTijd = dataTable.Rows[0]["stop"].ToString();
                    string programImage = "http://www.radiostation.example/media/images/" + fotoKlant;
                    // Only the first matching row is used. dateNow is not updated here, so the
                    // programme check in the first loadSongHistory run normally replaces this
                    // entry.
                    programData.Add(new ProgramDatas() { ProgramImage = programImage, ProgramTitle = programmaNaam, Dj = DJName, From = vanTijd, To = totTijd });
                }
            }
        }

        public async void loadSongHistory(int totalSongs = 0)
        {
            int timeForServerDelay = 10;
            // remaining is the number of seconds from now until the track's play time plus its
            // duration, plus timeForServerDelay, and only times of day are compared. Example: a
            // track played at 12:00:00 with duration 180, checked at 12:02:00, gives 60 + 10 = 70.
            // A totalSongs of 0 falls back to LIMIT 5.
            string preQry = "SELECT trackID, artist, title, ROUND(duration) AS duration, date_played, " +
            "(TIME_TO_SEC(DATE_FORMAT(DATE_ADD(date_played, INTERVAL (duration) SECOND), '%Y-%c-%d %H:%i:%s')) - TIME_TO_SEC(NOW()) + " + timeForServerDelay.ToString() + ") AS remaining " +
            "FROM history WHERE song_type = 0 ORDER BY date_played DESC " + (totalSongs == 0 ? "LIMIT 5;" : "LIMIT " + totalSongs.ToString() + ";");
            RequestService service = new RequestService();
            DataTable dataTable = await service.getDataMusic(preQry);
            if (dataTable != null)
            {
                songTimer.Stop();
                songTimer.Enabled = false;
                // More than two rows can only come from the five-row request made while ShowHome
                // is empty. All rows are appended newest first, the first one is marked as now
                // playing, and Index = i alternates the row colours.
                if (dataTable.Rows.Count > 2)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        int trackID = Convert.ToInt32(dataTable.Rows[i]["trackID"].ToString());
                        int remaining = Convert.ToInt32(dataTable.Rows[i]["remaining"]);
                        string artist = dataTable.Rows[i]["artist"].ToString();
                        string title = dataTable.Rows[i]["title"].ToString();

                        int duur = Convert.ToInt32(dataTable.Rows[i]["duration"]);
                        DateTime playedAt = Convert.ToDateTime(dataTable.Rows[i]["date_played"]);

                        TimeSpan t = TimeSpan.FromSeconds(duur);
                        string songLength = string.Format("{0:mm\\:ss}", t);
                        ShowHome.Add(new HomeList() { SongArtist = artist, SongTitle = title, SongLength = "Duur: " + songLength, SongPlayed = (i == 0 ? "Nu" : playedAt.ToString("HH:mm")), SongId = trackID, Index = i });

                        if (i == 0)
                        {
                            // The next poll comes when the newest track should have ended, and a
                            // zero or negative value falls back to ten seconds. Example: remaining
                            // 70 gives 70000 ms.
                            songTimer.Interval = remaining > 0 ? remaining * 1000 : 10000;
                            songTimer.Enabled = true;
                        }
                    }
                }
                else if (dataTable.Rows.Count == 2)
                {
                    // Exactly two rows is a poll: row 0 is the track now on air and row 1 is the
                    // track before it.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        int trackID = Convert.ToInt32(dataTable.Rows[i]["trackID"].ToString());
                        int remaining = Convert.ToInt32(dataTable.Rows[i]["remaining"]);
                        string artist = dataTable.Rows[i]["artist"].ToString();
                        string title = dataTable.Rows[i]["title"].ToString();

                        int duur = Convert.ToInt32(dataTable.Rows[i]["duration"]);
                        DateTime playedAt = Convert.ToDateTime(dataTable.Rows[i]["date_played"]);
                        TimeSpan t = TimeSpan.FromSeconds(duur);
                        string songLength = string.Format("{0:mm\\:ss}", t);
                        if (i == 0) //nu draaiend
                        {
                            // A negative remaining means the newest row's end time has already
                            // passed, so the code retries in ten seconds. Returning here skips the
                            // rest of the loop and the programme check below.
                            if (remaining < 0)
                            {
                                songTimer.Interval = 10000;
                                songTimer.Enabled = true;
                                return;
                            }

                            // The newest track is already listed, so nothing has changed since the
                            // last pass. The code retries in ten seconds and again skips the
                            // programme check.
                            foreach (var item in ShowHome)
                            {
                                if (item.SongId == trackID)
                                {
                                    songTimer.Interval = 10000;
                                    songTimer.Enabled = true;
                                    return;
                                }
                            }
                            // Picks an Index whose colour differs from the current top row. A top
                            // row with Index 0 (grey) gives 1 (black), and a black top row gives
                            // 0. Existing rows keep their Index, so the colours keep alternating.
                            int Index = ShowHome.Count > 0 && ShowHome[0].RowColor != Color.Black ? 1 : 0;
                            ShowHome.Insert(0, new HomeList() { SongArtist = artist, SongTitle = title, SongLength = "Duur: " + songLength, SongPlayed = "Nu", SongId = trackID, Index = Index });
                            // Only one row is added per pass, so the list normally reaches
                            // maxSongs + 1 (51) and the last row is dropped.
                            if (ShowHome.Count > maxSongs)
                            {
                                if (ShowHome.Count == maxSongs + 1)
                                    ShowHome.RemoveAt(maxSongs);
                                else if (ShowHome.Count > maxSongs + 2)
                                {
                                    // x starts at Count and drops by one as each RemoveAt shortens
                                    // the list, so the condition keeps holding and the last row is
                                    // removed until Count equals maxSongs.
                                    for (int x = ShowHome.Count; x >= ShowHome.Count; x--)
                                    {
                                        ShowHome.RemoveAt(x - 1);
                                        if (ShowHome.Count == maxSongs)
                                            break;
                                    }
                                }
                            }

                            songTimer.Interval = remaining > 0 ? remaining * 1000 : 10000;
                            songTimer.Enabled = true;
                        }
                        else
                        {
                            // Row 1 is the track that was marked "Nu". Its label is replaced with
                            // its play time, and the change notification on SongPlayed updates the
                            // cell.
                            foreach (var item in ShowHome)
                            {
                                if (item.SongId == trackID)
                                {
                                    item.SongPlayed = playedAt.ToString("HH:mm");
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Fewer than two songs yet: asked again later.
                    songTimer.Interval = 10000;
                    songTimer.Enabled = true;
                }
            }
            else
            {
                songTimer.Enabled = false;
                songTimer.Interval = 10000;
                songTimer.Enabled = true;
            }

            // The programme row is read only when exactly one row matches.
            preQry = "SELECT * FROM programma WHERE (weekdag = WEEKDAY(NOW()) + 1) AND (CURTIME() BETWEEN start AND stop);";
            dataTable = await service.getDataWebsite(preQry);
            if (dataTable?.Rows.Count == 1)
            {
                string vanTijd = dataTable.Rows[0]["start"].ToString();
                string totTijd = dataTable.Rows[0]["stop"].ToString();
                string fotoKlant = dataTable.Rows[0]["foto"].ToString() != "" ? dataTable.Rows[0]["foto"].ToString() : "unkown-person.gif";
                string programmaNaam = dataTable.Rows[0]["programma"].ToString();
                string[] stopParts = totTijd.Split(':');

                // Stop times may come as HH:mm or HH:mm:ss, and without seconds the last second of
                // that minute is used. Example: "14:00" gives 14:00:59 today, and dateNow then
                // becomes 14:01:59.
                int seconds = stopParts.Length == 2 ? 59 : Convert.ToInt32(stopParts[2]);
                DateTime stopDate = DateTime.Today.Add(new TimeSpan(Convert.ToInt32(stopParts[0]), Convert.ToInt32(stopParts[1]), seconds));

                // dateNow is a minute past the end of the programme last shown here (at first, the
                // start time), so a programme on air that ends later is a new one.
                TimeSpan verschil = (stopDate - dateNow);
                if (verschil.TotalSeconds > 0)
                {
                    dateNow = stopDate.AddMinutes(1);
                    programData.Clear();
                    programData.Add(new ProgramDatas() { Dj = dataTable.Rows[0]["dj"].ToString(), From = vanTijd, To = totTijd, ProgramImage = "http://www.radiostation.example/media/images/" + fotoKlant, ProgramTitle = programmaNaam });
                }
            }
        }

        /// <summary>
        /// One history row. Only SongPlayed raises change notification, because it is the only
        /// value changed after the row is added. RowColor is derived from Index: an even Index
        /// gives dark grey and an odd Index gives black.
        /// </summary>
        public class HomeList : BaseViewModel
        {
            public int Index { get; set; }
            public string? SongArtist { get; set; }
            public string? SongTitle { get; set; }
            public string? SongLength { get; set; }
            private string songPlayed;
            public string SongPlayed { get => songPlayed; set => SetProperty(ref songPlayed, value); }
            public int SongId { get; set; }

            public Color RowColor
            {
                get
                {
                    if (Index % 2 == 0)
                        return Color.FromHex("#1D1D1D");
                    else
                        return Color.Black;
                }
            }
        }

        /// <summary>
        /// Plain data for the programme block with no change notification, so updates are made by
        /// replacing the item in programData.
        /// </summary>
        public class ProgramDatas : BaseViewModel
        {
            public string? ProgramImage { get; set; }
            public string? ProgramTitle { get; set; }
            public string? Dj { get; set; }
            public string? From { get; set; }
            public string? To { get; set; }
        }
    }
}
