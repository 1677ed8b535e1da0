using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using MediaManager;
using MySqlConnector;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivaLor.Tests
{
    /// <summary>
    /// Runs the app as the start does: the web API stand-in (stubs/Server) on the test database, and a
    /// new App on the platform stand-in (stubs/Host) for each test, after the test has put its rows in.
    /// </summary>
    public abstract class AppTest
    {
        const string Database = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=privalor;Password=privalor;Database=privalor_test";
        /// <summary>
        /// Port 0 lets the system pick a free port, and Urls then gives the bound address.
        /// </summary>
        static readonly Uri ApiUrl = new Uri(StationServer.StartApi("http://127.0.0.1:0", Database).Urls.First());

        protected App App;

        protected AppTest()
        {
            // ApiProxy is a single static instance that the host made HttpClient's default proxy,
            // so changing its Address sends the app's API requests to this test's server.
            HostPlatform.ApiProxy.Address = ApiUrl;
            Sql("DELETE FROM songs; DELETE FROM history; DELETE FROM songs_hardstyle; DELETE FROM queuelist; DELETE FROM requests; DELETE FROM programma; DELETE FROM nieuws;");
            // Current is null until the first StartApp; later tests reuse that platform, so the
            // previous test's player queue and alerts are cleared here.
            if (HostPlatform.Current != null)
            {
                Run(() => CrossMediaManager.Current.Stop());
                Run(() => CrossMediaManager.Current.Queue.MediaItems.Clear());
                lock (HostPlatform.Current.Alerts)
                {
                    HostPlatform.Current.Alerts.Clear();
                }
            }
        }

        /// <summary>Runs a statement on the test database, values bound to @p0, @p1 and so on.</summary>
        protected static void Sql(string sql, params object[] values)
        {
            using MySqlConnection connection = new MySqlConnection(Database);
            connection.Open();
            using MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Values bind by position, e.g. Song(5, ...) binds 5 to @p0, the ID.
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            command.ExecuteNonQuery();
        }

        protected static T Scalar<T>(string sql)
        {
            using MySqlConnection connection = new MySqlConnection(Database);
            connection.Open();
            // ChangeType turns the provider's type into T, e.g. a COUNT(*) long into int; no row
            // or NULL throws instead of giving a default.
            return (T)Convert.ChangeType(new MySqlCommand(sql, connection).ExecuteScalar(), typeof(T));
        }

        protected static void Song(int id, string artist, string title, string year = "1982", decimal duration = 240) =>
            Sql("INSERT INTO songs (ID, artist, title, year, duration) VALUES (@p0, @p1, @p2, @p3, @p4)", id, artist, title, year, duration);

        protected static void History(int trackId, string artist, string title, DateTime played, decimal duration, int songType = 0) =>
            Sql("INSERT INTO history (trackID, artist, title, date_played, duration, song_type) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                trackId, artist, title, played, duration, songType);

        protected static void Queue(int songId, string artist, string title) =>
            Sql("INSERT INTO queuelist (songID, artist, title) VALUES (@p0, @p1, @p2)", songId, artist, title);

        /// <summary>
        /// Start reuses the platform and builds a fresh App on the main thread, so call it after
        /// inserting the test's rows.
        /// </summary>
        protected void StartApp() => App = HostPlatform.Start();

        protected static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port was free when asked, but nothing holds it once the listener stops.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The binding context of type T on the main page, the tab's content views included.</summary>
        protected T ViewModel<T>() => Run(() => Descendants(App.MainPage).Select(element => element.BindingContext).OfType<T>().First());

        /// <summary>
        /// Depth-first, each child before its descendants, hidden views included.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

        /// <summary>
        /// Invoke blocks until the function has run on the main thread and rethrows its exception.
        /// </summary>
        protected static T Run<T>(Func<T> function) => HostPlatform.Current.Invoke(function);

        protected static void Run(Action action) => HostPlatform.Current.Invoke(action);

        protected string ScreenText => Run(() => Screen.Show(App));

        protected string[] Alerts
        {
            get
            {
                // The alert handler adds entries under this same lock, so a copy is taken under
                // it.
                lock (HostPlatform.Current.Alerts)
                {
                    return HostPlatform.Current.Alerts.ToArray();
                }
            }
        }

        protected void Tap(string key) => Run(() => Screen.Tap(Find(key)));

        protected void Type(string name, string text) => Run(() => Screen.Type(Find(name), text));

        /// <summary>
        /// A missing key fails the test with the whole screen text in the message.
        /// </summary>
        Element Find(string key) => Screen.Find(App, key) ?? throw new Exception(key + " is not on the screen:\n" + Screen.Show(App));

        /// <summary>Waits until the condition, checked on the main thread, holds; fails after 15 s.</summary>
        protected void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Run(condition))
            {
                // The condition is checked every 100 ms, and after 15 s of false results this
                // fails with the screen text.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "Waited in vain for " + what + ". The screen:\n" + ScreenText);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Screen.Show lists every tab, selected or not, so text in a tab that is not selected also
        /// matches.
        /// </summary>
        protected void WaitForScreen(string text) => WaitFor(() => Screen.Show(App).Contains(text), text);
    }
}
