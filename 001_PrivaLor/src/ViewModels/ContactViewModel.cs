using PrivaLor.Services;
using Xamarin.Forms;
using System;
using System.Net.Mail;
using System.Net;
using System.Timers;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MediaManager.Library;

namespace PrivaLor.ViewModels
{
    public class ContactViewModel : ContentPage, INotifyPropertyChanged
    {
        int taps;
        public ICommand btnSend { get; }
        ICommand tapCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        public ContactViewModel()
        {
            tapCommand = new Command(onTapped);

            btnSend = new Command(SendEmail);

        }

        public ICommand TappedInfo => tapCommand;

        public async void SendEmail()
        {
            await SendMail();
        }

        public async Task<bool> SendMail()
    {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            MailMessage mail = new MailMessage();
            SmtpClient SmtpServer = new SmtpClient("smtp.mail.pcextreme.nl");
            mail.From = new MailAddress("app@sender.example");
            mail.To.Add("info@contact.example");
            mail.Subject = "Test email vanaf App";
            mail.Body = "Een test email vanaf de app...";

            SmtpServer.Port = 587;
            SmtpServer.EnableSsl = true;
            SmtpServer.Host = "smtp.mail.pcextreme.nl";
            SmtpServer.UseDefaultCredentials = false;
            SmtpServer.Credentials = new NetworkCredential("info@contact.example", "<SMTP_PASSWORD>");

            return true;
        }

        private async void onTapped()
        {
            taps++;
            if (taps == 5)
            {
                taps = 0;
                await Application.Current.MainPage.DisplayAlert("App version info", "Date: 08-10-2023", "OK");
            }
        }
    }
}
