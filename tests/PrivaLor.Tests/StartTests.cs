/*
 * Starts the app and checks its first screen: a navigation page hosting the main page, a header
 * for each of the five tabs in the screen text, and a collapsed mini-player that expands when its
 * song label is tapped.
 */
using Xamarin.Forms;
using Xunit;

namespace PrivaLor.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void StartShowsTheFiveTabsAndTheMiniPlayerInANavigationPage()
        {
            StartApp();

            NavigationPage navigation = Assert.IsType<NavigationPage>(App.MainPage);
            Assert.IsType<MainPage>(navigation.CurrentPage);
            string screen = ScreenText;
            foreach (string tab in new[] { "Home", "Nieuws", "Request", "Streams", "Contact" })
            {
                Assert.Contains("== " + tab + " ==", screen);
            }
            Assert.Contains("== Mini-player (collapsed) ==", screen);

            Tap("lblSong");
            Assert.Contains("== Mini-player ==" + System.Environment.NewLine + "Now on air:", ScreenText);
        }
    }
}
