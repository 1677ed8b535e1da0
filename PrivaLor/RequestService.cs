/*
 * Sends SQL text to a remote HTTP endpoint and turns the JSON replies into DataTables, insert
 * counts and song details for the app. Each request uses one static HttpClient, which
 * InitializeHttpClient creates on first use. Each request posts form fields holding credentials, a
 * per-purpose key, and the query as Base64 of its UTF-8 bytes. getDataMusic is the read path for
 * the search, now-playing, history and request-check methods, and InsertDataMusic is the write
 * path behind requestSong. Search text is passed through Mysql_real_escape_string before being
 * spliced into the query, while song IDs are inserted through ToString.
 */
namespace PrivaLor
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net.Http;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Xamarin.Forms;

    public class RequestService
    {
        private List<string> results;
        /// <summary>
        /// Shared by every RequestService instance, so all of them post through the same client
        /// once it exists.
        /// </summary>
        static HttpClient client;

        /// <summary>
        /// Creates the shared client only on the first call, with a 10-second timeout; later calls
        /// leave it as it is, so the timeout and base address are set just once.
        /// </summary>
        private void InitializeHttpClient()
        {
            if (client == null)
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(10);
                var baseAddress = new Uri("http://www.music-api.example/inc/apiMusic.php");
                client.BaseAddress = baseAddress;
            }
        }

        /// <summary>
        /// Posts a query with the website key and deserializes the JSON reply into a DataTable.
        /// Returns null for a blank query, a non-success status or any exception. Only failures
        /// during the post or parsing show the alert; earlier failures return null silently.
        /// </summary>
        public async Task<DataTable> getDataWebsite(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            try
            {
                InitializeHttpClient();

                // The query goes out in the data field as Base64 of its UTF-8 bytes, next to the
                // credential fields.
                string base64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(query));
                var content = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("user", "<api-user>"),
                new KeyValuePair<string, string>("password", "<api-password>"),
                new KeyValuePair<string, string>("key", "<api-key-website>"),
                new KeyValuePair<string, string>("data", base64)
                  });
                try
                {
                    HttpResponseMessage hrm = await client.PostAsync("http://www.music-api.example/inc/apiMusic.php", content);

                    DataTable table = new DataTable();
                    if (hrm.IsSuccessStatusCode)
                    {
                        var json = await hrm.Content.ReadAsStringAsync();
                        table = (DataTable)JsonConvert.DeserializeObject(json, (typeof(DataTable)));

                        return table;
                    }
                    else { return null; }
                }
                catch (Exception ex)
                {
                    // The exception text only decides whether the alert appears; the alert itself
                    // shows a fixed message.
                    await showMessage(ex.Message);
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        #region "MUSIC-Query"
        /// <summary>
        /// Read path used by every query method below. Unlike getDataWebsite, it returns an empty
        /// DataTable rather than null on a non-success status or an exception, so callers can read
        /// Rows.Count directly. Only a blank query returns null.
        /// </summary>
        public async Task<DataTable> getDataMusic(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            // Created before the try so that the failure branches can return it empty.
            DataTable table = new DataTable();

            string base64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(query));

            try
            {

                InitializeHttpClient();

                //SEND
                var content = new FormUrlEncodedContent(new[]{
                 new KeyValuePair<string, string>("user", "<api-user>"),
                new KeyValuePair<string, string>("password", "<api-password>"),
                new KeyValuePair<string, string>("key", "<api-key-music>"),
	            new KeyValuePair<string, string>("data", base64)
                  });

                HttpResponseMessage hrm = await client.PostAsync("http://www.music-api.example/inc/apiMusic.php", content);

                //CONTINUE...
                if (hrm.IsSuccessStatusCode)
                {
                    var json = await hrm.Content.ReadAsStringAsync();
                    // The reply must be a JSON array of row objects; the property names become
                    // column names, which callers then read by name, such as "artist".
                    table = (DataTable)JsonConvert.DeserializeObject(json, (typeof(DataTable)));

                    return table;
                }
                else
                {
                    return table;
                }
            }
            catch (Exception ex)
            {
                return table;
            }

        }

        /// <summary>
        /// Searches enabled songs of type 0. A single word matches when it occurs in the artist or
        /// title or equals the year; with several words, each must match one of those fields. An
        /// empty or all-space search returns an empty table, and a null search throws at Trim.
        /// </summary>
        public async Task<DataTable> SearchSong(string search)
        {


            DataTable table = new DataTable();

            string query = "SELECT ID, artist, title, year, duration FROM songs ";

            search = search.Trim();

            if (search == "")
            {
                return table;
            }

            // Splitting comes before escaping so that each word is escaped on its own below.
            // Consecutive spaces produce empty words, and their LIKE '%%' clause matches any row
            // with a non-null artist or title.
            string[] zoekwoorden = search.Split(' ');

            // Only the one-word branch uses this escaped whole string.
            search = Mysql_real_escape_string(search);



            if (zoekwoorden.Length == 1)
            {
                query += "WHERE (artist LIKE '%" + search + "%' OR title LIKE '%" + search + "%' OR year = '" + search + "') AND (enabled = 1) AND (song_type = 0);";

                table = await this.getDataMusic(query);
            }
            else
            {
                // Each word must match the artist, the title or the year.
                string woorden = "";
                foreach (string zoekwoord in zoekwoorden)
                {
                    string woord = Mysql_real_escape_string(zoekwoord);
                    woorden += "(artist LIKE '%" + woord + "%' OR title LIKE '%" + woord + "%' OR year = '" + woord + "') AND ";
                }
                // Example: "daft punk" yields two bracketed clauses, each ending in AND. The
                // trailing AND is closed by the enabled and song_type filters, and the whole
                // condition is wrapped in an ID IN subquery.
                query += "WHERE ID IN (SELECT DISTINCT ID FROM songs WHERE " + woorden + "(enabled = 1) AND (song_type = 0));";

                table = await this.getDataMusic(query);

            }



            return table;
        }



        public struct songName
        {
            public string Artist;
            public string Title;
            public DateTime Duration;
        }

        #endregion

        #region "OTH. GET-Methods"
        /// <summary>
        /// Returns the newest played song as five strings: artist, title, start time, duration and
        /// type. With privalor false, it reads the other table and aliases its columns so that the
        /// same names and order apply, with type fixed at 0.
        /// </summary>
        public async Task<List<string>> GetCurrentSong(bool privalor = true)
        {
            List<string> songInfo = new List<string>();

            try
            {
                string query = "SELECT artist, title, date_played, duration, song_type FROM history ORDER BY id DESC LIMIT 1;";
                if (!privalor) { query = "SELECT artist, title, date_start AS date_played, duration, 0 AS song_type FROM songs_hardstyle ORDER BY id DESC LIMIT 1;"; }
                DataTable dtInfo = await this.getDataMusic(query);
                // The query has LIMIT 1, so any other row count means no data. An empty table from
                // a failed request also ends here and yields an empty list.
                if (dtInfo.Rows.Count == 1)
                {
                    songInfo.Add(dtInfo.Rows[0]["artist"].ToString()); //Artist name
                    songInfo.Add(dtInfo.Rows[0]["title"].ToString()); //Title
                    songInfo.Add(dtInfo.Rows[0]["date_played"].ToString()); //Start date
                    songInfo.Add(dtInfo.Rows[0]["duration"].ToString()); //Duration
                    songInfo.Add(dtInfo.Rows[0]["song_type"].ToString()); //Type
                }
                else
                {
                    return songInfo;
                }
                return songInfo;
            }
            catch
            {
                return songInfo;
            }
        }

        public struct DatabaseName
        {
            public DbNames DataBase;
        }

        public struct DbNames
        {
            public string Name;
        }

        public class InsertDetail
        {
            public string rowName { get; set; }
            public int rows { get; set; }
        }

        /// <summary>
        /// Fills a SongHistory from the two newest history rows and, for the privaLor source, the
        /// first queued song. Being static, it creates its own RequestService. Properties stay null
        /// when fewer rows come back, and an exception returns the partly filled object.
        /// </summary>
        public static async Task<SongHistory> GetSongHistory(bool privaLor = true)
        {
            SongHistory songHistory = new SongHistory();
            try
            {
                RequestService rs = new RequestService();

                string strQuery = "SELECT artist, title, date_played, duration, song_type FROM history WHERE song_type = 0 ORDER BY id DESC LIMIT 2;";
                if (!privaLor) { strQuery = "SELECT artist, title FROM songs_hardstyle ORDER BY id DESC LIMIT 2;"; }
                DataTable dtInfo = await rs.getDataMusic(strQuery);
                // Rows arrive newest first: row 0 becomes the current song and row 1 the previous
                // one.
                for (int i = 0; i < dtInfo.Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        songHistory.CurrentArtist = dtInfo.Rows[i]["artist"].ToString();
                        songHistory.CurrentTitle = dtInfo.Rows[i]["title"].ToString();
                    }
                    else
                    {
                        songHistory.PreviousArtist = dtInfo.Rows[i]["artist"].ToString();
                        songHistory.PreviousTitle = dtInfo.Rows[i]["title"].ToString();
                    }
                }
                // Only the privaLor source has a queue lookup, so NextArtist and NextTitle stay
                // null otherwise.
                if (privaLor)
                {
                    // The lowest queue ID comes first, limited to enabled songs of type 0.
                    strQuery = "SELECT q.title, q.artist FROM queuelist q INNER JOIN songs s ON q.songID = s.ID WHERE s.enabled = 1 AND s.song_type = 0 ORDER BY q.ID LIMIT 1;";
                    dtInfo = await rs.getDataMusic(strQuery);
                    if (dtInfo.Rows.Count == 1)
                    {
                        songHistory.NextArtist = dtInfo.Rows[0]["artist"].ToString();
                        songHistory.NextTitle = dtInfo.Rows[0]["title"].ToString();
                    }
                }

                return songHistory;
            }
            catch (Exception ex)
            {
                return songHistory;
            }
        }
        #endregion


        #region "REQUEST-Methods"

        /// <summary>
        /// Write path: posts a statement with the insert key and returns the affected-row count
        /// from the reply's rows field. Returns 0 for a blank query, a failed post or a non-success
        /// status. Errors while reading or parsing the reply are not caught here.
        /// </summary>
        public async Task<int> InsertDataMusic(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return 0;
            }
            InitializeHttpClient();

            string base64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(query));

            //SEND
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("user", "<api-user>"),
                new KeyValuePair<string, string>("password", "<api-password>"),
                new KeyValuePair<string, string>("key", "<api-key-insert>"),
                new KeyValuePair<string, string>("data", base64)
              });

            HttpResponseMessage hrm;
            try
            {
                hrm = await client.PostAsync("http://www.music-api.example/inc/apiMusic.php", content);
            }
            catch (Exception)
            {
                //Not sent: nothing stored
                return 0;
            }

            //CONTINUE...
            if (hrm.IsSuccessStatusCode)
            {
                var json = await hrm.Content.ReadAsStringAsync();
                // Expects a single JSON object such as {"rows": 1}, which maps onto
                // InsertDetail.rows.
                var detail = JsonConvert.DeserializeObject<InsertDetail>(json);

                return detail.rows;
            }

            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Checks whether the song is among the 30 most recent queue entries. The inner query takes
        /// those entries by descending ID, and the outer filter looks for this song ID.
        /// </summary>
        public async Task<bool> isPlayed(int id_song)
        {
            string query = "SELECT songID FROM (SELECT songID FROM queuelist ORDER BY ID DESC LIMIT 0, 30) TEMP WHERE songID = '" + id_song.ToString() + "' LIMIT 35;";
            DataTable table = await this.getDataMusic(query);
            if (table.Rows.Count > 0)
            {
                return true; //ingequeued
            }

            return false; //aanvraag kan
        }

        /// <summary>
        /// True when the song's latest request is under 55 whole minutes old, compared against
        /// local time. Example: a request 54.9 minutes ago floors to 54 and counts as recent, while
        /// one 55.2 minutes ago floors to 55 and does not.
        /// </summary>
        public async Task<bool> isRequested(int id_song)
        {
            string query = "SELECT * FROM requests WHERE songID = " + id_song.ToString() + " ORDER BY id DESC LIMIT 1;";
            DataTable table = await this.getDataMusic(query);

            if (table.Rows.Count > 0)
            {
                DateTime datum = System.Convert.ToDateTime(table.Rows[0]["requested"]);
                double verschil = Math.Floor((System.DateTime.Now - datum).TotalMinutes);
                if (System.Convert.ToInt32(verschil) < 55)
                {
                    //Requested less then 55 min ago
                    return true;
                }

            }

            //if not, he may request
            return false;
        }

        /// <summary>
        /// Runs two checks with the same 55-minute rule. The first looks at the newest request for
        /// any song whose artist contains this song's artist, and the second at the newest history
        /// entry with such an artist. Returns true on the first recent hit and false when neither
        /// check finds one.
        /// </summary>
        public async Task<bool> isArtistPlayed(int id_song) //Methode om te kijken of de artiest meer dan 1 uur geleden gespeeld is.
        {
            string query = "SELECT r.songID, r.requested FROM `requests` r INNER JOIN songs s ON r.songID = s.ID WHERE artist LIKE CONCAT('%', (SELECT artist FROM songs WHERE ID = "
                        + id_song.ToString() + "), '%') ORDER BY requested DESC LIMIT 1;";

            DataTable table = await this.getDataMusic(query);

            // One timestamp serves both checks, so both measure from the same moment.
            DateTime dateNow = System.DateTime.Now;
            if (table.Rows.Count > 0)
            {
                DateTime datum = System.Convert.ToDateTime(table.Rows[0]["requested"]);
                double verschil = Math.Floor((dateNow - datum).TotalMinutes);
                if (System.Convert.ToInt32(verschil) < 55)
                {
                    //artiest gespeeld
                    return true;
                }
            }

            //als laatste aanvraag meer dan 1 uur geleden, of nooit aangevraagd:
            query = "SELECT h.ID, h.date_played FROM `history` h WHERE artist LIKE CONCAT('%', (SELECT artist FROM songs WHERE ID = "
                        + id_song.ToString() + "), '%') ORDER BY date_played DESC LIMIT 1;";

            table = await this.getDataMusic(query);

            if (table.Rows.Count > 0)
            {
                DateTime datum = System.Convert.ToDateTime(table.Rows[0]["date_played"]);
                double verschil = Math.Floor((dateNow - datum).TotalMinutes);
                if (System.Convert.ToInt32(verschil) < 55)
                {
                    //songspeelt
                    return true;
                }
                else
                {
                    //mag nummer aanvragen, nothing to do here
                    return false;
                }
            }

            //nooit gespeeld: mag nummer aanvragen
            return false;

        }

        /// <summary>
        /// Inserts one request row with a fixed username and a server-side NOW() time. Returns true
        /// only when exactly one row is reported inserted, so a failed post, which gives 0, returns
        /// false.
        /// </summary>
        public async Task<bool> requestSong(int id_song)
        {
            string query = "INSERT INTO requests (songID, username, userIP, message, requested, played) VALUES ('" + id_song.ToString() + "', 'Melrorel request', '{ipaddress}', '', NOW(), 0);";

            int aantal = await this.InsertDataMusic(query);
            if (aantal == 1)
            {
                return true;
            }

            return false;
        }


        #region "DUTCHCORE-Methods"

        /// <summary>
        /// Escapes text for a single-quoted SQL string. Curly single quotes and backticks become
        /// plain apostrophes, and repeated backslashes are collapsed in passes of four, three and
        /// two. Every backslash is then doubled and every apostrophe gets a backslash. Example:
        /// O’Neil becomes O'Neil, then O\'Neil. A null Value throws at the first IndexOf.
        /// </summary>
        public static string Mysql_real_escape_string(string Value)
        {
            //http://www.codingforums.com/asp-net/74338-mysql_escape_string-asp-net.html#.U6LM_PmSwmg

            if (Value.IndexOf("’") != -1)
            {
                Value = Value.Replace("’", "'");
            }
            if (Value.IndexOf("‘") != -1)
            {
                Value = Value.Replace("‘", "'");
            }
            if (Value.IndexOf("`") != -1)
            {
                Value = Value.Replace("`", "'");
            }
            if (Value.IndexOf("‘") > -1)
            {
                Value = Value.Replace("‘", "'");
            }
            if (Value.Contains("\\\\\\\\"))
            {
                Value = Value.Replace("\\\\\\\\", "\\");
            }
            if (Value.Contains("\\\\\\"))
            {
                Value = Value.Replace("\\\\\\", "\\");
            }
            if (Value.Contains("\\\\"))
            {
                Value = Value.Replace("\\\\", "\\");
            }
            // Backslashes are doubled before apostrophes are escaped, so the backslash added next
            // is not doubled again. Example: a\b becomes a\\b.
            Value = Value.Replace("\\", "\\\\");
            if (Value.IndexOf("'") != -1)
            {
                Value = Value.Replace("'", "\\'");
            }

            return Value;
        }


        #endregion

        #region "OWN-Methods"

        /// <summary>
        /// Shows a fixed alert on Application.Current.MainPage, which must be set. The passed text
        /// only decides whether the alert appears, and the result says whether it did.
        /// </summary>
        public async Task<bool> showMessage(string errorMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await Application.Current.MainPage.DisplayAlert("Foutje", "Oeps, kon geen data ophalen. Probeer het zometeen nog eens...", "OK");
                return true;
            }
            else { return false; }
        }
        #endregion

        #endregion




    }
}
