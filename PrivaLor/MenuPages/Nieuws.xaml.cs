/*
 * Shows a news list bound to a fresh NieuwsViewModel, and opens a tapped item's detail page
 * modally.
 */
using PrivaLor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Nieuws : ContentView
    {
        /// <summary>
        /// Set true on selection and reset only after the detail page has been pushed.
        /// </summary>
        bool isSelected;
        public Nieuws()
        {
            InitializeComponent();
            BindingContext = new NieuwsViewModel();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            isSelected = true;
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item must be a NieuwsViewModel.News, because the cast fails on any other
            // type.
            var detailPage = new NieuwsDetail(Convert.ToInt32(((NieuwsViewModel.News)e.Item).NewsId));
            // Wrapping it in a NavigationPage gives the modal page its own navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(detailPage));
            this.isSelected = false;

        }
    }
}
