/*
 * Loads the twenty newest news rows, ordered by date_entered descending, into an observable
 * collection when the view is constructed. The constructor creates showNews first and then starts
 * an asynchronous load that is not awaited. showNews therefore starts empty and fills as results
 * arrive. Each row becomes a News item with a full image URL and word-wrapped text.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Data;

namespace PrivaLor.ViewModels
{
    public class NieuwsViewModel : ContentView, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<News> showNews { get; set; }

        public NieuwsViewModel()
        {
            showNews = new ObservableCollection<News>();
            loadNews();
        }

        private async void loadNews()
        {
            string query = "SELECT * FROM nieuws ORDER BY date_entered DESC LIMIT 20;";

            RequestService rs = new RequestService();
            DataTable dt = await rs.getDataWebsite(query);

            // A null table, null Rows or zero rows all make this comparison false, which leaves
            // the collection empty.
            if(dt?.Rows?.Count > 0)
            {
                for(int i = 0; i < dt.Rows.Count; i++)
                {
                    int newsId = Convert.ToInt32(dt.Rows[i]["id_news"]);
                    string foto = dt.Rows[i]["foto"].ToString();
                    string titel = dt.Rows[i]["title"].ToString();
                    string entry = dt.Rows[i]["entry"].ToString();

                    string urlFoto = "http://www.station.example/media/images/" + foto;


                    entry = Functions.WordWrap(entry, 60, false);


                    showNews.Add(new News { NewsId = newsId, NewsHeader = titel, NewsImageUrl = urlFoto, NewsText = entry });
                }
            }
        }

        public class News
        {
            public int NewsId { get; set; }
            public string NewsImageUrl { get; set; }
            public string NewsHeader { get; set; }
            public string NewsText { get; set; }
        }
    }
}
