/*
 * Shows a view whose first appearing list cell slides up into place, and whose button starts or
 * stops an audio stream through the shared MediaManager player.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentView
    {
        /// <summary>
        /// Set to 1 after the first cell animates and never reset, so later cells appear without
        /// sliding.
        /// </summary>
        int index = 0;
        int counter = 0;
        public Boolean streamVisible;
        public Home()
        {
            InitializeComponent();
        }

        async void ViewCell_Appearing(object sender, EventArgs e)
        {
            counter++;
            if(index == 0)
            {
                index++;
                // With power 1 the loop runs once: 1500 + 500/(1*1) gives 2000 ms.
                int power = 1;
                int formula = 1500;
                for (int i = 0; i < power; i++)
                {
                    int number = i + 1;
                    formula += (500) / (number * number);
                }
                uint msFormula = uint.Parse(formula.ToString());
                var viewCell = sender as ViewCell;
                // Rows start one display height (pixels over density) below their place.
                viewCell.View.TranslationY = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                // Slides the row back to its place over 2000 ms with a bounce easing.
                await viewCell.View.TranslateTo(0, 0, msFormula, Easing.BounceIn);
            }
        }

        private void songList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

        }

        void showStream()
        {

        }

        private async void Button_Clicked(object sender, System.EventArgs e)
        {
            // Plays the stream when the player is idle, otherwise stops it.
            if (!MediaManager.CrossMediaManager.Current.IsPlaying())
                await MediaManager.CrossMediaManager.Current.Play("http://203.0.113.10:8000/dance");
            else
                await MediaManager.CrossMediaManager.Current.Stop();
        }
    }
}
