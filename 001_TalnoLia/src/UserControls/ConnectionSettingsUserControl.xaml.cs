/*
 * Edits the UDP listen and send endpoints and submits them to SystemContainer. The fields start
 * from stored application settings and are overwritten whenever SystemContainer announces Init or
 * Loaded settings. On Apply the parsed values are compared with a baseline, so only a real change
 * is raised through SystemNativeUDPEvent, tagged Change. The constructor wires exceptions to
 * LoggingContainer and UDP changes to SystemContainer, and the save button restores the stored
 * settings into the fields before applying them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalnoLia.Events;
using System.Windows.Threading;
using TalnoLia.Helper;
using TalnoLia.DataContainer;

namespace TalnoLia.UserControls
{
    using Settings = Properties.Settings;
    public partial class ConnectionSettingsUserControl : UserControl
    {
        /// <summary>
        /// Baseline for ApplyChanges. Set by LoadASettings(e) on Init or Reset, and updated after
        /// each submitted change, which creates it when neither came first.
        /// </summary>
        private UDPConnectionNativeUserEvent ConnectionSettingsAtStart = null;
        public event EventHandler<ExceptionEventArgs> SystemExceptionEvent;
        public event EventHandler<UDPConnectionNativeUserEvent> SystemNativeUDPEvent;
        delegate void SystemDispatch();

        public ConnectionSettingsUserControl()
        {
            InitializeComponent();
            // Fills only the fields from stored settings. The baseline stays null, so an Apply
            // before any Init or Loaded event always submits.
            ReloadASettings();
            SystemExceptionEvent += new EventHandler<ExceptionEventArgs>(LoggingContainer.Instance.ExceptionCallback);
            SystemNativeUDPEvent += new EventHandler<UDPConnectionNativeUserEvent>(SystemContainer.Instance.UDPConnectionNativeUserEventCallback);
            SystemContainer.Instance.UDPConnectionSettingsChangeEvent += ConnectionSettingsChanged;
        }

        void ConnectionSettingsChanged(object sender, UDPConnectionNativeUserEvent e)
        {
            // Only Init and Loaded tags refresh the fields and the baseline; a Change tag, the
            // kind this control raises, leaves unsaved edits in place.
            switch (e.Tag)
            {
                case UDPCommunicationEventTag.Init:
                case UDPCommunicationEventTag.Loaded:
                    ConnectionSettingsChangedHandler(e);
                    break;
                default:
                    return;
            }
        }

        private void ConnectionSettingsChangedHandler(UDPConnectionNativeUserEvent e)
        {
            void callback()
            {
                LoadASettings(e);
            }
            try
            {
                // The event may arrive on any thread. Off the UI thread the load is queued
                // asynchronously; otherwise it runs at once.
                if (!(this.Dispatcher.CheckAccess()))
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SystemDispatch(callback));
                else
                    callback();
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        void LoadASettings(UDPConnectionNativeUserEvent e)
        {
            ListenIP.Address = e.ListenIP;
            ListenPort.Text = e.ListenPort.ToString();
            SendIP.Address = e.SendIP;
            SendPort.Text = e.SendPort.ToString();
            // The baseline is a separate copy, so ApplyChanges can later overwrite it without
            // altering the event object e.
            ConnectionSettingsAtStart = new UDPConnectionNativeUserEvent()
            {
                ListenIP = e.ListenIP,
                ListenPort = e.ListenPort,
                SendIP = e.SendIP,
                SendPort = e.SendPort
            };
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void PortTextbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(FindResource("Resources.TalnoLia.RegPorts").ToString());
            // Setting Handled to true cancels the typed text, so input that fails the resource
            // pattern never reaches the box.
            e.Handled = !regex.IsMatch(e.Text);
        }
        private void PortTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked by key here, separately from the text pattern check above.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// no argument check handled inside 
        /// </summary>
        private void ApplyButton_Clicked(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void ApplyChanges()
        {
            try
            {
                var connectionSettings = new UDPConnectionNativeUserEvent()
                {
                    Tag = UDPCommunicationEventTag.Change,
                    ListenIP = ListenIP.Address,
                    ListenPort = Int32.Parse(ListenPort.Text),
                    SendIP = SendIP.Address,
                    SendPort = Int32.Parse(SendPort.Text)
                };

                
                // check if settings have changed; with no baseline yet, they count as changed
                if (ConnectionSettingsAtStart != null &&
                   ConnectionSettingsAtStart.ListenIP == connectionSettings.ListenIP &&
                   ConnectionSettingsAtStart.ListenPort == connectionSettings.ListenPort &&
                   ConnectionSettingsAtStart.SendIP == connectionSettings.SendIP &&
                   ConnectionSettingsAtStart.SendPort == connectionSettings.SendPort) { return; }

                
                // The baseline is updated before the event is raised, so a second Apply with the
                // same fields returns early even if the listener failed. Example: with baseline
                // ListenPort 5000 and box 5001, the check fails, the baseline becomes 5001, and
                // the change is sent once.
                ConnectionSettingsAtStart = ConnectionSettingsAtStart ?? new UDPConnectionNativeUserEvent();
                ConnectionSettingsAtStart.ListenIP = connectionSettings.ListenIP;
                ConnectionSettingsAtStart.ListenPort = connectionSettings.ListenPort;
                ConnectionSettingsAtStart.SendIP = connectionSettings.SendIP;
                ConnectionSettingsAtStart.SendPort = connectionSettings.SendPort;
                OnNativeUDPconnectionChange(connectionSettings);
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        private void SaveConnsettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads stored settings into the fields, discarding unsaved edits, and waits for
            // that to finish so ApplyChanges reads the reloaded values.
            LoadASettings();
            ApplyChanges();
        }

        protected virtual void OnSystemException(ExceptionEventArgs e)
        {
            SystemExceptionEvent?.Invoke(this, e);
        }
        protected virtual void OnSystemError(Exception e)
        {
            var args = new ExceptionEventArgs()
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };
            SystemExceptionEvent?.Invoke(this, args);
        }
        protected virtual void OnNativeUDPconnectionChange(UDPConnectionNativeUserEvent e)
        {
            SystemNativeUDPEvent?.Invoke(this, e);
        }

        private void LoadASettings()
        {
            try
            {
                if (!(this.Dispatcher.CheckAccess()))
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new SystemDispatch(ReloadASettings));
                else
                    ReloadASettings();
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        void ReloadASettings()
        {
            ListenIP.Address = Settings.Default.ListenIPAddress;
            ListenPort.Text = Settings.Default.ListenPort.ToString();
            SendIP.Address = Settings.Default.SendIPAddress;
            SendPort.Text = Settings.Default.SendPort.ToString();
        }
    }
}
