/*
 * Checks the home tab against rows seeded in the programma and song history tables, before or
 * after the app starts. It covers the programme whose weekday and time window include now, the
 * recent songs newest first with the latest labelled as playing now, and how rows added later are
 * picked up by a later refresh. Each check polls with WaitFor because loading happens off the test
 * thread.
 */
using System;
using System.Linq;
using System.Threading;
using PrivaLor.ViewModels;
using Xunit;

namespace PrivaLor.Tests
{
    public class HomeTests : AppTest
    {
        HomeViewModel Home => ViewModel<HomeViewModel>();

        [Fact]
        public void HomeShowsTheProgrammeOnAirAndTheFiveSongsPlayedBefore()
        {
            // The first row covers all of today and the second all of tomorrow, so exactly one
            // programme should be on air.
            Sql("INSERT INTO programma (weekdag, start, stop, foto, programma, dj) VALUES (WEEKDAY(NOW()) + 1, '00:00:00', '23:59:59', @p0, @p1, @p2), "
                + "(WEEKDAY(NOW() + INTERVAL 1 DAY) + 1, '00:00:00', '23:59:59', @p3, @p4, @p5)", "jan.jpg", "Ochtendshow", "DJ Jan", "piet.jpg", "Morgen", "DJ Piet");
            DateTime start = DateTime.Now.AddMinutes(-30);
            for (int i = 1; i <= 6; i++)
            {
                // Songs start 4 minutes apart from 30 minutes ago, so song 6 began 6 minutes ago,
                // and the five newest are 6 down to 2.
                History(i, "Artist " + i, "Title " + i, start.AddMinutes(4 * i), 185);
            }
            // Although it is the newest row, a row with songType 1 must not appear among the five.
            History(99, "Jingle", "Reclame", DateTime.Now, 30, songType: 1);
            StartApp();

            WaitFor(() => Home.ShowHome.Count == 5 && Home.programData.Count == 1, "the programme and five songs");
            HomeViewModel.ProgramDatas programme = Home.programData[0];
            Assert.Equal(("http://www.radiostation.example/media/images/jan.jpg", "DJ Jan"), (programme.ProgramImage, programme.Dj));
            Assert.Equal(new[] { "Artist 6", "Artist 5", "Artist 4", "Artist 3", "Artist 2" }, Home.ShowHome.Select(song => song.SongArtist));
            // The newest entry shows Nu instead of a time; the others show their start time as
            // HH:mm.
            Assert.Equal(new[] { "Nu" }.Concat(new[] { 5, 4, 3, 2 }.Select(i => start.AddMinutes(4 * i).ToString("HH:mm"))), Home.ShowHome.Select(song => song.SongPlayed));
            Assert.All(Home.ShowHome, song => Assert.Equal("Duur: 03:05", song.SongLength));
            Assert.Contains("DJ Jan" + Environment.NewLine + "Eerder op jouw radio", ScreenText);
        }

        [Fact]
        public void SongsPlayedAfterAStartWithFewerThanTwoAreShown()
        {
            History(1, "Artist 1", "Title 1", DateTime.Now.AddMinutes(-10), 185);
            StartApp();
            // The pause lets the first load finish with only one song, so the later wait proves
            // that a refresh adds the newer rows.
            Thread.Sleep(2000);

            History(2, "Artist 2", "Title 2", DateTime.Now.AddMinutes(-6), 185);
            History(3, "Artist 3", "Title 3", DateTime.Now.AddMinutes(-3), 185);
            WaitFor(() => Home.ShowHome.Count == 3, "three songs");
        }

        [Fact]
        public void WhenTheSongIsUpANewerOneComesOnTopWithTheProgrammeThenOnAirAndOneShownIsNotRepeated()
        {
            Sql("INSERT INTO programma (weekdag, start, stop, foto, programma, dj) VALUES (WEEKDAY(NOW()) + 1, '00:00:00', ADDTIME(CURTIME(), '01:00:00'), @p0, @p1, @p2)",
                "jan.jpg", "Ochtendshow", "DJ Jan");
            DateTime start = DateTime.Now.AddMinutes(-20);
            for (int i = 1; i <= 3; i++)
            {
                History(i, "Artist " + i, "Title " + i, start.AddMinutes(4 * i), 185);
            }
            StartApp();
            WaitFor(() => Home.ShowHome.Count == 3 && Home.programData.Count == 1, "three songs");

            // The next programme comes on air, and with it a newer song.
            Sql("UPDATE programma SET stop = ADDTIME(stop, '01:00:00'), dj = @p0", "DJ Piet");
            History(4, "Artist 4", "Title 4", DateTime.Now, 200);
            WaitFor(() => Home.ShowHome.Count == 4, "the newer song");
            WaitFor(() => Home.programData.Count == 1 && Home.programData[0].Dj == "DJ Piet", "the next programme");
            Assert.Equal(new[] { "Artist 4", "Artist 3", "Artist 2", "Artist 1" }, Home.ShowHome.Select(song => song.SongArtist));
            // Song 3 started at start plus 12 minutes; once song 4 is newer, song 3 loses the Nu
            // label and shows that time.
            Assert.Equal(new[] { "Nu", start.AddMinutes(12).ToString("HH:mm") }, Home.ShowHome.Take(2).Select(song => song.SongPlayed));

            // Running the loader again by hand must not add the shown songs a second time; the
            // pause gives it time to finish.
            Run(() => Home.loadSongHistory(2));
            Thread.Sleep(1000);
            Assert.Equal(4, Run(() => Home.ShowHome.Count));
        }
    }
}
