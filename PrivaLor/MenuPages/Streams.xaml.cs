/*
 * Xamarin.Forms view whose content comes from its compiled XAML; the constructor only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Streams : ContentView
    {
        public Streams()
        {
            InitializeComponent();
        }
    }
}
