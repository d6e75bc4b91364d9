using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;

namespace TalnoLia.SubUserControls
{
    public partial class ClientUserControl : UserControl
    {
        private event EventHandler<ExceptionEventArgs> ExceptionDetected;
        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }
        private void OnExceptionDetected(Exception e)
        {
            var arg = new ExceptionEventArgs
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };

            ExceptionDetected?.Invoke(this, arg);
        }

        public event EventHandler<DisconnectClientEventArgs> DisconnectClientSystemEvent;
        private void OnDisconnectClientSystemEvent(DisconnectClientEventArgs e)
        {
            DisconnectClientSystemEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's width in the Auto column, so the name
        /// column is the same width with or without the button.
        /// </summary>
        public ClientUserControl(bool showKickButton)
        {
            InitializeComponent();

            if (!showKickButton)
            {
                buttonDisconnectClient.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Not shown on screen; it is only passed on in the disconnect event, so it must be set
        /// before the button can be clicked.
        /// </summary>
        public int ClientID { get; set; }

        public string ClientName
        {
            // Throws if the name was never set, because Content is still null.
            get => labelClientName.Content.ToString();
            set => labelClientName.Content = value;
        }

        public bool ClientTrackingStatus
        {
            // Reads true for any fill other than the Brushes.Red instance; the setter only ever
            // assigns Red or Green.
            get => ellipseClientStatus.Fill != Brushes.Red;
            set => ellipseClientStatus.Fill = value ? Brushes.Green : Brushes.Red;
        }

        private void ButtonDisconnectClient_Click(object sender, RoutedEventArgs e)
        {
            var arg = new DisconnectClientEventArgs
            {
                ClientID = ClientID
            };

            OnDisconnectClientSystemEvent(arg);
        }
    }
}
