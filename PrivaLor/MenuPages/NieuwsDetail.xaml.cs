namespace PrivaLor.MenuPages
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using System.Net.Http;
    using System.Data;

    using static Newtonsoft.Json.JsonConvert;
    using static RequestService;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NieuwsDetail : ContentPage
    {

        private int newsID;                 //Id of the news item selected in the list
        public IList<newsDetails> newsDetail { get; set; }       //List of news items, downloaded from the server
        public class newsDetails
        {
            /*News detail class */
            public string newsImage { get; set; }
            public string newsHeader { get; set; }
            public string newsDetail { get; set; }
            public string newsText { get; set; }
        }  

        public int getNewsId        //Declaration to let a external class read out the newsId
        {
            get { return newsID; }
            set { newsID = value; }
        }

        /// <summary>
        /// loadNews is async void, so the constructor returns before any data arrives.
        /// BindingContext is set only once the load has finished or failed.
        /// </summary>
        public NieuwsDetail(int itemId)
        {
            InitializeComponent();
            
            newsDetail = new List<newsDetails>();
            loadNews(itemId);           //Read out the news. The Id is passed from the NewsPage class
        }

        /// <summary>
        /// Builds one newsDetails per returned row. BindingContext is set after the list is filled,
        /// or left empty on failure, so the bindings read a complete list. Exceptions here are not
        /// seen by the constructor.
        /// </summary>
        private async void loadNews(int newsId)
        {
            /* The function to load the news */

            //Declaration of the SQL Query 
            string query = "SELECT * FROM nieuws WHERE id_news = " + (newsId).ToString() + ";";        //The SQL query

            RequestService requestService = new RequestService();       //Instance of the Class request to communicate with the database

            //Declaration of the data table
            DataTable requestedData = await requestService.getDataWebsite(query);             //Perform the request, and await the result
            
            // getDataWebsite returns null on failure, and a null table or null Rows compares as
            // false here, so it falls through to the alert.
            if (requestedData?.Rows?.Count > 0)             //Check if the request has a result
            {
                for (int i = 0; i < requestedData.Rows.Count; i++)
                {
                    string defaultImage = requestedData.Rows[i]["foto"].ToString();                  //Read out the picture
                    string newsTitle = requestedData.Rows[i]["title"].ToString();                    //Read out the Header
                    string newsDescription = requestedData.Rows[i]["entry"].ToString();              //Read out the body text
                    // The foto column holds only a file name, which is appended to the media
                    // folder path.
                    string newsImage = "http://www.stationsite.example/media/images/" + defaultImage;   //Complete the path to the news picture
                    // The date is shown as dd-MM-yyyy, day first with two digits each for day and
                    // month.
                    DateTime newsDate = Convert.ToDateTime(requestedData.Rows[i]["date_entered"]);  //Convert the date
                    //Add the news item
                    newsDetail.Add(new newsDetails()
                    {
                        newsHeader = newsTitle,
                        newsImage = newsImage,
                        newsText = newsDescription,
                        newsDetail = newsDate.ToString("dd-MM-yyyy")
                    });
                }
            }
            else
            {
                // The page stays open with an empty list after the alert.
                await DisplayAlert("Oeps!", "Kon het geselecteerde nieuwsitem niet laden. Probeer het later nog eens!", "OK");
            }
            //End of if statement
        
            BindingContext = this;           //This Class
        }

        /// <summary>
        /// The page is shown modally, so it is closed by popping the modal stack.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            //Close the page
            await Navigation.PopModalAsync(); //Close the current screen
        }
    }
}
