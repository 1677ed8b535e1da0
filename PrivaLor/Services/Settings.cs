using System;
using Xamarin.Forms;

namespace PrivaLor.Services
{
    /// <summary>
    /// Persists the stream choice in Application.Current.Properties; every member needs a running
    /// Application.
    /// </summary>
    public class Settings
    {
		#region Properties
		public static string PrivaLorStreamUrl
		{
			get
			{
				if (!Application.Current.Properties.ContainsKey("PrivaLorStream"))
				{
					Application.Current.Properties.Add("PrivaLorStream", "");
					// Saves are started without awaiting, so a value may be lost if the app ends
					// before the write completes.
					Application.Current.SavePropertiesAsync();
				}

				return Application.Current.Properties["PrivaLorStream"].ToString();
			}
			set
			{
				if (Application.Current.Properties.ContainsKey("PrivaLorStream"))
				{
					Application.Current.Properties["PrivaLorStream"] = value;
					
				}
				else
				{
					Application.Current.Properties.Add("PrivaLorStream", value);
					
				}
				Application.Current.SavePropertiesAsync();
			}
		}

		/// <summary>
		/// With no stored value the melrorel stream is assumed and that default is stored.
		/// </summary>
		public static bool MelrorelStream()
		{			
			if (!Application.Current.Properties.ContainsKey("melrorelStream"))
			{
				Application.Current.Properties.Add("melrorelStream", true);
				Application.Current.SavePropertiesAsync();
				return true;
			}

			return Convert.ToBoolean(Application.Current.Properties["melrorelStream"]);
		}

		public static void setMelrorelStream(bool isMelrorel)
		{
			if (Application.Current.Properties.ContainsKey("melrorelStream"))
			{
				Application.Current.Properties["melrorelStream"] = isMelrorel;
				Application.Current.SavePropertiesAsync();
			}
			else
			{
				Application.Current.Properties.Add("melrorelStream", isMelrorel);
				Application.Current.SavePropertiesAsync();
			}
		}

		/// <summary>
		/// The mail server the contact form sends through: its own unless the host points it elsewhere.
		/// </summary>
		public static string SmtpHost { get; set; } = "smtp.mail.pcextreme.nl";
		public static int SmtpPort { get; set; } = 587;
		#endregion

		#region Variables
		private string privaLorStreamUrl = "";
        #endregion


    } // EOF Settings
}
