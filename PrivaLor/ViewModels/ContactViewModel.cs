/*
 * Sends the contact form by SMTP and shows an info alert after a run of taps. btnSend runs
 * SendEmail, which awaits SendMail; that builds a message from clientName, clientEmail and
 * clientMessage as they stand at that moment and sends it through the host and port in Settings.
 * TappedInfo counts taps and shows an alert on every fifth one.
 */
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

        public string clientName { get; set; }
        public string clientEmail { get; set; }
        public string clientMessage { get; set; }

        /// <summary>
        /// Declared async void so the command, which takes a plain Action, can start SendMail; the
        /// returned bool is discarded.
        /// </summary>
        public async void SendEmail()
        {
            await SendMail();
        }

        public async Task<bool> SendMail()
    {
            // Sets the TLS versions allowed for the whole process before the SSL connection below
            // is opened.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            MailMessage mail = new MailMessage();
            SmtpClient smtpClient = new SmtpClient(Settings.SmtpHost);
            mail.From = new MailAddress("app@sender.example");
            mail.To.Add("info@contact.example");
            mail.Subject = "Test email vanaf App";
            // Body layout is a name line, an email line, a blank line and then the message text.
            mail.Body = "Naam: " + clientName + Environment.NewLine + "Email: " + clientEmail + Environment.NewLine + Environment.NewLine + clientMessage;

            smtpClient.Port = Settings.SmtpPort;
            smtpClient.EnableSsl = true;
            smtpClient.Host = Settings.SmtpHost;
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new NetworkCredential("info@contact.example", "<SMTP_PASSWORD>");
            await smtpClient.SendMailAsync(mail);

            return true;
        }

        private async void onTapped()
        {
            taps++;
            // The counter goes back to zero only on the fifth tap, so the alert appears on taps 5,
            // 10, 15 and so on.
            if (taps == 5)
            {
                taps = 0;
                await Application.Current.MainPage.DisplayAlert("App version info", "Date: 08-10-2023", "OK");
            }
        }
    }
}
