/*
 * Seeds the nieuws table and checks the news tab: which items load and in what order, how the
 * image address and wrapped text come out, and how tapping an item opens a modal page. When the
 * tapped item's row has gone, an alert shows instead. The News helper inserts one row with
 * parameters.
 */
using System;
using System.Linq;
using PrivaLor.ViewModels;
using Xunit;

namespace PrivaLor.Tests
{
    public class NieuwsTests : AppTest
    {
        static void News(string foto, string title, string entry, DateTime entered) =>
            Sql("INSERT INTO nieuws (foto, title, entry, date_entered) VALUES (@p0, @p1, @p2, @p3)", foto, title, entry, entered);

        [Fact]
        public void NieuwsShowsTheTwentyNewestItemsNewestFirstWithTheirTextWrapped()
        {
            for (int i = 1; i <= 21; i++)
            {
                // Item i is dated i minus 30 hours from now, so item 21 is the newest of these,
                // and items 1 and 2 fall outside the twenty once the newer item below is added.
                News("foto" + i + ".jpg", "Bericht " + i, "Kort bericht", DateTime.Now.AddHours(i - 30));
            }
            News("verjaardag.jpg", "Verjaardag", "Het station viert dit weekend zijn verjaardag met een lange uitzending vol verzoeknummers", DateTime.Now);
            StartApp();

            NieuwsViewModel nieuws = ViewModel<NieuwsViewModel>();
            WaitFor(() => nieuws.showNews.Count == 20, "twenty news items");
            // Range(3, 19) yields items 3 to 21, reversed so they come newest first after the
            // newest item.
            Assert.Equal(new[] { "Verjaardag" }.Concat(Enumerable.Range(3, 19).Reverse().Select(i => "Bericht " + i)), nieuws.showNews.Select(item => item.NewsHeader));
            Assert.Equal("http://www.station.example/media/images/verjaardag.jpg", nieuws.showNews[0].NewsImageUrl);
            // The line breaks at a word boundary: adding " uitzending" would take the first line
            // from 59 to 70 characters.
            Assert.Equal("Het station viert dit weekend zijn verjaardag met een lange" + Environment.NewLine + "uitzending vol verzoeknummers", nieuws.showNews[0].NewsText);
        }

        [Fact]
        public void TappingANewsItemOpensItAndSluitenClosesIt()
        {
            News("album.jpg", "Nieuw album", "Deze week uit.", new DateTime(2026, 12, 1, 10, 30, 0));
            StartApp();
            Tap("Nieuws");
            WaitFor(() => ViewModel<NieuwsViewModel>().showNews.Count == 1, "the news item");

            Tap("Nieuw album");
            WaitForScreen("== Modal page ==" + Environment.NewLine + "[Sluiten]" + Environment.NewLine
                + "  (http://www.stationsite.example/media/images/album.jpg) | Nieuw album | 01-12-2026 | Deze week uit.");

            Tap("Sluiten");
            WaitFor(() => App.MainPage.Navigation.ModalStack.Count == 0, "the news item to close");
        }

        [Fact]
        public void ANewsItemThatCannotBeLoadedShowsAnAlert()
        {
            News("album.jpg", "Nieuw album", "Deze week uit.", DateTime.Now);
            StartApp();
            Tap("Nieuws");
            WaitFor(() => ViewModel<NieuwsViewModel>().showNews.Count == 1, "the news item");
            // Deleting the row after the list has loaded makes the later load of the tapped item
            // fail.
            Sql("DELETE FROM nieuws");

            Tap("Nieuw album");
            WaitFor(() => Alerts.Contains("Oeps!: Kon het geselecteerde nieuwsitem niet laden. Probeer het later nog eens!"), "the alert");
        }
    }
}
