/*
 * Content page whose code only loads its compiled XAML layout.
 */
using PrivaLor.Models;
using PrivaLor.ViewModels;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Programma : ContentPage
    {
        public Programma()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
