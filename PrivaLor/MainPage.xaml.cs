/*
 * A content page compiled from XAML, with a constructor that only loads its markup.
 */
using Xamarin.Forms;
using PrivaLor.ViewModels;
using Xamarin.Forms.Xaml;

namespace PrivaLor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Named XAML elements stay null until this call has run.
            InitializeComponent();
        }
    }
}
