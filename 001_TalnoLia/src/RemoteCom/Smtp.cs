using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;

namespace TalnoLia.RemoteCom
{
    /// <summary>
    /// Sends notification mail with fixed sender, recipient and account; the account's password
    /// comes from the settings.
    /// </summary>
    public class Smtp
    {
        #region Private parameters
        private readonly string _smtpClient = "smtp.gmail.com";
        private readonly string _sender = "alerts@mail.example";
        private readonly string _recipient = "alerts@mail.example";
        private readonly int _port = 587;
        private readonly string _username = "alerts@mail.example";
        private readonly string _password = Properties.Settings.Default.SmtpPassword;
        #endregion

        #region Event callbacks
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;
        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }
        private void OnExceptionDetected(Exception e)
        {
            ExceptionEventArgs args = new ExceptionEventArgs()
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };
            ExceptionDetected?.Invoke(this, args);
        }
        #endregion

        #region Private functions
        /// <summary>
        /// SendAsync returns before the mail goes out. Errors during the send arrive in
        /// SendCompleted as e.Error, which reports them, and never reach this catch block, which
        /// sees only setup errors and those thrown when the send starts.
        /// </summary>
        private void SendEmail(string subject, string body)
        {
            try
            {
                MailMessage mmsg = new MailMessage();
                // A new client per call lets each call have its own pending send. One SmtpClient
                // allows only one pending SendAsync at a time.
                SmtpClient sc = new SmtpClient(_smtpClient);
                // set sender and recipient
                mmsg.From = new MailAddress(_sender);
                mmsg.To.Add(_recipient);
                // set subject and body
                mmsg.Subject = subject;
                mmsg.Body = body;
                // set port for gmail
                sc.Port = _port;
                // include username and password authentication
                sc.Credentials = new NetworkCredential(_username, _password);
                // use SSL
                sc.EnableSsl = true;
                // With EnableSsl, SmtpClient upgrades the connection through STARTTLS on the given
                // port.
                sc.SendCompleted += Sc_SendCompleted;
                // Passed back to the completion handler as e.UserState.
                string errorLog = "mail failed";
                sc.SendAsync(mmsg, errorLog);
            }
            catch (Exception ex)
            {
                OnExceptionDetected(ex);
            }
        }

        #endregion

        #region Event callbacks

        private void Sc_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OnExceptionDetected(e.Error);
            }
        }
        #endregion
    }
}
