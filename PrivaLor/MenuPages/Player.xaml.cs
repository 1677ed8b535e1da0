/*
 * Modal page with a toolbar button that closes it, returning to the page underneath.
 */
using MediaManager;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Player : ContentPage
    {
        public Player()
        {
            InitializeComponent();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost modal page, which is this one while it is shown modally.
            await Navigation.PopModalAsync();
        }
    }
}
