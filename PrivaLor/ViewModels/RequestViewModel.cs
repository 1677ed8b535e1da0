/*
 * Backs a request view with two song lists, a search flag and a popup frame. PopupMessage toggles
 * the frame. If the frame is hidden, it is shown with the header and message and animated in; if
 * it is visible, it fades out and is hidden. A one-shot timer hides it by calling PopupMessage on
 * the main thread, and popupMessage must be assigned before either path runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace PrivaLor.ViewModels
{
    public class RequestViewModel : ContentView
    {

        private Timer timerPopup;

        private bool isShown;

        public event PropertyChangedEventHandler PropertyChanged;

        public class songView
        {
            public int Index { get; set; }
            public string requestId { get; set; }
            public string requestSongTitle { get; set; }
            public string requestSongArtist { get; set; }
            public string requestTime { get; set; }
            public string requestButton { get; set; }
            /// <summary>
            /// Stripes list rows by Index: 0 and 2 give the #1D1D1D colour, while 1 and 3 give
            /// black. A negative odd Index leaves remainder -1 and also gives black.
            /// </summary>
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

        /*
         * listview top ten
         * listview zoeken
         */

        public IList<songView> topTenSongs { get; set; }
        public IList<songView> searchSongs { get; set; }

        public Frame _popUpMessage { get; set; }
        public string _popupHeader { get; set; }
        public string _popupText { get; set; }
        public string popupText
        {
            get
            {
                return _popupText;
            }
            set
            {
                _popupText = value;
            }
        }
        public string popupHeader
        {
            get
            {
                return _popupHeader;
            }
            set
            {
                _popupHeader = value;
            }
        }
        public Frame popupMessage
        {
            get
            {
                return _popUpMessage;
            }
            set
            {
                _popUpMessage = value;
            }
        }

        public bool IsVisibleSearch
        {
            get
            {
                return isShown;
            }
            set
            {
                isShown = value;
            }
        }

        public RequestViewModel()
        {
            // timer voor popup-berichtjes
            // timer interval is in milliseconden; 3 seconden.
            timerPopup = new Timer();
            timerPopup.Interval = 3000;
            // AutoReset false makes each start fire Elapsed once, so one popup is hidden after a
            // single 3000 ms interval.
            timerPopup.AutoReset = false;
            timerPopup.Enabled = false;
            timerPopup.Elapsed += TimerPopup_Elapsed;

            IsVisibleSearch = false;
        }

        // toon bericht-timer voorbij: verberg berichtje
        private void TimerPopup_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so the frame change is moved
            // to the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Blank arguments suffice, because with the frame visible PopupMessage takes the
                // hide branch and ignores the header and message.
                PopupMessage("", "");
            });
        }


        /// <summary>
        /// Because this is async void, in the hide branch the call returns at the fade. IsVisible
        /// flips only after the 200 ms fade ends.
        /// </summary>
        private async void PopupMessage(string header, string message)
        {
            // toon een overlay-frame op de pagina
            if (!popupMessage.IsVisible)
            {
                // maak het zo onzichtbaar of zichtbaar
                popupMessage.IsVisible = !popupMessage.IsVisible;
                // Centred anchors make the scale animation grow from the frame's middle.
                popupMessage.AnchorX = 0.5;
                popupMessage.AnchorY = 0.5;

                popupHeader = header;
                popupText = message;

                // popup animaties
                Animation scaleAnimation = new Animation((d) => { popupMessage.Scale = d; }, 0.5, 1, Easing.SinInOut);
                Animation fadeAnimation = new Animation((d) => { popupMessage.Opacity = d; }, 0.2, 1, Easing.SinInOut);
                // Scale runs from 0.5 to 1 and opacity from 0.2 to 1 over 250 ms with rate 150.
                // Distinct names let both run at once instead of one cancelling the other.
                scaleAnimation.Commit(popupMessage, "popupScaleAnimation", 150, 250);
                fadeAnimation.Commit(popupMessage, "popupFadeAnimation", 150, 250);

            }
            else
            {
                // verberg het frame
                await popupMessage.FadeTo(0, 200, Easing.SinInOut);

                // maak het zo onzichtbaar of zichtbaar
                popupMessage.IsVisible = !popupMessage.IsVisible;
            }
        }
    }
}
