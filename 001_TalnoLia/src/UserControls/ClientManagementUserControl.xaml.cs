/*
 * Keeps a panel of per-client rows in step with the client list from SystemContainer, and relays
 * disconnect requests back to it. When SystemContainer reports changed connection settings, the
 * whole panel is rebuilt on the UI thread from the event's client list. Each row's
 * DisconnectClientSystemEvent is routed through OnClientDisconnect to this control's
 * SystemDisconnectEvent, which the constructor wires to SystemContainer. A toggle button switches
 * remote access in the runtime handler and flips its own state to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalnoLia.Events;
using TalnoLia.SubUserControls;
using System.Windows.Threading;
using TalnoLia.DataContainer;
using TalnoLia.API;
using TalnoLia.Helper;

namespace TalnoLia.UserControls
{
    public partial class ClientManagementUserControl : UserControl
    {
       
        public event EventHandler<ExceptionEventArgs> SystemExceptionEvent;
        public event EventHandler<DisconnectClientEventArgs> SystemDisconnectEvent;
        delegate void SystemDispatch();

        public ClientManagementUserControl()
        {
            this.InitializeComponent();
            // subscribe 
            this.SystemDisconnectEvent += new EventHandler<DisconnectClientEventArgs>(SystemContainer.Instance.DisconnectClientNativeUserEventCallback);
            SystemContainer.Instance.ClientConnectionSettingsChangeDetected += OnClientSettingsChanged;
            this.EnableRemoteButton.ToggleSystemEvent += EnableRemoteButton_Clicked;
            // The button's active state, not a field here, is what the toggle handler reads later.
            EnableRemoteButton.EnableInvoked();
        }
        
        void OnClientSettingsChanged(object sender, ClientConnectionEventArgs e) =>
            OnClientSettingsChanged(e);
        void OnClientSettingsChanged(ClientConnectionEventArgs e)
        {
            void callback()
            {
                // The event carries a full list, so the old rows are dropped first; without Clear
                // every change would append duplicate rows.
                ClientStackPanel.Children.Clear();
                foreach (ELRuntimeAPI.ClientInfoExport c in e.ClientList)
                {
                    ClientUserControl cuctrl = new ClientUserControl(!c.isElet)
                    {
                        ClientID = c.id,
                        ClientName = c.name,
                        ClientTrackingStatus = c.trackingRequested
                    };
                    // The rows are new objects, so the disconnect subscription has to be made
                    // again on every rebuild.
                    cuctrl.DisconnectClientSystemEvent += OnClientDisconnect;
                    ClientStackPanel.Children.Add(cuctrl);
                }
            }
            try
            {
                // BeginInvoke only queues the rebuild. The try covers the queueing, while an
                // exception inside callback is raised on the UI thread, not through OnSystemError.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SystemDispatch(callback));
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        void OnClientsUpdate(ELRuntimeAPI.ClientInfoExport c)
        {
            void callback()
            {
                foreach (ClientUserControl cuctrl in ClientStackPanel.Children)
                {
                    if (cuctrl.ClientID == c.id)
                    {
                        cuctrl.ClientTrackingStatus = c.trackingRequested;
                        cuctrl.ClientName = FindResource("Resources.TalnoLia.Device") + c.id.ToString() + FindResource("Resources.TalnoLia.TB1") + c.name;
                        return;
                    }
                }
                ClientUserControl cuctrl2 = new ClientUserControl(!c.isElet)
                {
                    ClientID = c.id,
                    ClientTrackingStatus = c.trackingRequested,
                    ClientName = c.name
                };
                cuctrl2.DisconnectClientSystemEvent += OnClientDisconnect;
                ClientStackPanel.Children.Add(cuctrl2);
            }
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SystemDispatch(callback));
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        void OnClientDisconnect(object sender, DisconnectClientEventArgs e) =>
            OnClientDisconnect(e);
        void OnClientDisconnect(DisconnectClientEventArgs e)
        {
            // The sender passed on is this control, not the row that made the request, so the row
            // is known only from the event data.
            SystemDisconnectEvent?.Invoke(this, e);
        }

        public void EnableRemoteButton_Clicked(object sender, ToggleEventArgs e)
        {
            ELRuntimeApiHandler handler = ELRuntimeApiHandler.Instance;
            
            // Reads the state before changing it. An active button is deactivated and remote
            // access turned off; otherwise both are switched on, so each click inverts both.
            if (EnableRemoteButton.IsActive)
            {
                EnableRemoteButton.DeactivateInvoked(FindResource("Resources.TalnoLia.Client_Enable_Remote").ToString());
                handler.SetEnableRemote(false);
            }
            else
            {
                EnableRemoteButton.ActivateInvoked(FindResource("Resources.TalnoLia.Client_Enable_Remote").ToString());
                handler.SetEnableRemote(true);
            }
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
    }
}
