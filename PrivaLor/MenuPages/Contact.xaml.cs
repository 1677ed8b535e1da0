/*
 * Code-behind for a Xamarin.Forms view whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PrivaLor.MenuPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contact : ContentView
    {
        public Contact()
        {
            // Loads the XAML-declared elements; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
