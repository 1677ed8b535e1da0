using Xamarin.Forms;

namespace PrivaLor
{
    public class App : Application
    {
        public App()
        {
            // MainPage sets NavigationPage.TitleView, so it is shown inside a NavigationPage.
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
