/*
 * A caption bar control that shows the device's product type and class in ProductTypeLabel and
 * forwards its two button clicks to its host as events. The constructor routes the control's
 * exceptions to LoggingContainer.Instance.ExceptionCallback and subscribes to device-information
 * changes from SystemContainer.Instance. The change handler checks dispatcher access and re-posts
 * itself to the UI thread before touching the label. The label text is chosen by the event's tag,
 * and unknown tags or thrown exceptions become ExceptionEventArgs sent to the logging callback
 * instead of propagating.
 */
using TalnoLia.DataContainer;
using TalnoLia.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TalnoLia.SubUserControls
{
    /// <summary>
    /// Interaction logic for CaptionUserControl.xaml
    /// </summary>
    public partial class CaptionUserControl : UserControl
    {
        /// <summary>
        /// A parameterless delegate type whose only role is to give the anonymous method passed to
        /// Dispatcher.BeginInvoke a concrete type, because BeginInvoke accepts a Delegate.
        /// </summary>
        private delegate void SystemContainer_DeviceInformationChangeDispatcherDelegate();

        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }
        private void OnExceptionDetected(Exception e)
        {
            ExceptionEventArgs oArgs = new ExceptionEventArgs()
            {
                Exc = e,
                Method = Helper.HelperFunctions.GetMethodName()
            };

            ExceptionDetected?.Invoke(this, oArgs);
        }
        /// <summary>
        /// Private here, so the subscription made in this class's constructor is its only handler.
        /// </summary>
        private event EventHandler<ExceptionEventArgs> ExceptionDetected;
        /// <summary>
        /// Uses the same registered name as AssetButtonUserControl's caption property but is owned
        /// by this type; it is exposed through Description, not through a CaptionContent wrapper.
        /// </summary>
        public static readonly DependencyProperty CaptionContentProperty =
        DependencyProperty.Register(a.es.awf(), typeof(string), typeof(CaptionUserControl),
        new FrameworkPropertyMetadata(
            null));

        public CaptionUserControl()
        {
            InitializeComponent();
            // Logging
            this.ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
            // Events
            // Device Information
            SystemContainer.Instance.DeviceInformationChangeDetected += SystemContainer_DeviceInformationChangeDetected;
        }
        public string Description
        {
            get { return (string)this.GetValue(CaptionUserControl.CaptionContentProperty); }
            set { this.SetValue(CaptionUserControl.CaptionContentProperty, value); }
        }
        private void SystemContainer_DeviceInformationChangeDetected(object sender, DeviceInformationEventArgs e)
        {
            this.OnSystemContainer_DeviceInformationChange(e);
        }
        private void OnSystemContainer_DeviceInformationChange(DeviceInformationEventArgs e)
        {
            try
            {
                // When called from another thread, BeginInvoke queues a call to this same method
                // on the UI thread and returns at once. The captured e is reused, and the
                // re-entered call takes the else branch because CheckAccess is then true.
                if (false == this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (SystemContainer_DeviceInformationChangeDispatcherDelegate)delegate { this.OnSystemContainer_DeviceInformationChange(e); });
                }
                else
                {
                    switch (e.Tag)
                    {
                        case DeviceInformationEventTag.Init:
                            // Init is the only tag that puts a.es.avp() between ProductType and
                            // ProductClass; the other Init variants join them directly. Example:
                            // FirmwareRevision 3 with AvailableFirmwareRevision 4 appends the
                            // a.es.awv() suffix, and if IsDemoDevice is also 1, the a.es.aww()
                            // suffix follows it.
                            this.ProductTypeLabel.Content = e.ProductType + a.es.avp() + e.ProductClass;
                            if (e.FirmwareRevision < e.AvailableFirmwareRevision)
                            {
                                this.ProductTypeLabel.Content += a.es.awv();
                            }
                            // Only the value 1 counts; any other value, such as 0 or 2, adds
                            // nothing.
                            if (1 == e.IsDemoDevice)
                            {
                                this.ProductTypeLabel.Content += a.es.aww();
                            }
                            break;
                        case DeviceInformationEventTag.Deinit:
                            // Replaces the whole text, dropping any suffixes added by an earlier
                            // Init.
                            this.ProductTypeLabel.Content = a.es.arc();
                            break;
                        case DeviceInformationEventTag.InitExpired:
                            this.ProductTypeLabel.Content = e.ProductType + e.ProductClass + a.es.awx();
                            break;
                        case DeviceInformationEventTag.InitUnlicensed:
                            this.ProductTypeLabel.Content = e.ProductType + e.ProductClass + a.es.awy();

                            break;
                        case DeviceInformationEventTag.InitLimitedBandwidth:
                            this.ProductTypeLabel.Content = e.ProductType + e.ProductClass + a.es.awz();
                            break;
                        case DeviceInformationEventTag.InitServerOutdated:
                            this.ProductTypeLabel.Content = e.ProductType + e.ProductClass + a.es.axa();
                            break;
                        // An unexpected tag is not thrown but reported through ExceptionDetected,
                        // with the tag's name appended to the a.es.atm() message. The label keeps
                        // its previous text.
                        default:
                            ExceptionEventArgs oArgs = new ExceptionEventArgs()
                            {
                                Exc = new Exception(a.es.atm() + e.Tag.ToString()),
                                Method = Helper.HelperFunctions.GetMethodName()
                            };
                            this.OnExceptionDetected(oArgs);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions from the label updates or from BeginInvoke itself go to the logging
                // callback and never reach the event source.
                this.OnExceptionDetected(exc);
            }
        }

        /// <summary>
        /// The Close button raises ClickNativeEvent, while the Abort button raises
        /// CloseClickNativeEvent, so hosts must subscribe by these event names, not by the button
        /// names.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.OnButtonClose_Click(e);
        }
        private void OnButtonClose_Click(RoutedEventArgs e)
        {
            ClickNativeEvent?.Invoke(this, e);
        }
        public event EventHandler<RoutedEventArgs> ClickNativeEvent;

        private void ButtonAbort_Click(object sender, RoutedEventArgs e)
        {
            this.OnButtonAbort_Click(e);
        }
        private void OnButtonAbort_Click(RoutedEventArgs e)
        {
            CloseClickNativeEvent?.Invoke(this, e);
        }
        public event EventHandler<RoutedEventArgs> CloseClickNativeEvent;
        /// <summary>
        /// Hides Close and shows Abort, so later clicks arrive through CloseClickNativeEvent.
        /// Hidden keeps Close's layout space, so the caption does not reflow.
        /// </summary>
        public void EnableClosing()
        {
            this.ButtonClose.Visibility = Visibility.Hidden;
            this.ButtonAbort.Visibility = Visibility.Visible;
        }
    }
}
