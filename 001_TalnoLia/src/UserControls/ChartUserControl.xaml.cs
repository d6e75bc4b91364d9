/*
 * Shows live stream statistics in five labels, refreshed every 100 ms from the shared
 * DataContainer singleton. The System.Timers.Timer fires on a pool thread, so each tick is passed
 * to the UI thread through the application Dispatcher before any label is touched. A failure there
 * is wrapped and raised through SystemExceptionEvent. The timer is stopped when the application
 * exits, and a checkbox turns head-sample dumping on or off in the runtime handler.
 */
using TalnoLia.API;
using TalnoLia.Events;
using TalnoLia.Analysis;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using TalnoLia.Helper;

namespace TalnoLia.UserControls
{
    public partial class ChartUserControl : UserControl
    {
        Timer _timer;
        public event EventHandler<ExceptionEventArgs> SystemExceptionEvent;
        delegate void TimerDispatch();
        public ChartUserControl()
        {
            this.InitializeComponent();

            lbl_fps.ToolTip = FindResource("Resources.TalnoLia.Chart_TT_FPS");
            lbl_cnt.ToolTip = FindResource("Resources.TalnoLia.Chart_TT_PktCnt");
            lbl_latency.ToolTip = FindResource("Resources.TalnoLia.Chart_TT_Latency");
            lbl_worldRatio.ToolTip = FindResource("Resources.TalnoLia.Chart_TT_TrackingEyeTrackingRatio");
            lbl_biothRatio.ToolTip = FindResource("Resources.TalnoLia.Chart_TT_TrackingEyeGetDataRatio");
            // The timer is enabled at once, so ticks begin during construction; only the Exit hook
            // below stops them.
            _timer = new Timer
            {
                Interval = 100
            };
            _timer.Elapsed += OnTimerEvent;
            _timer.Enabled = true;
            System.Windows.Application.Current.Exit += OnExiting;
        }

        private void OnTimerEvent(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Invoke blocks the pool thread until the labels are written; when Current is null
                // the whole call is skipped and the tick does nothing.
                System.Windows.Application.Current?.Dispatcher.Invoke(OnTimerEventDispatch);
            }
            catch (Exception exp)
            {
                OnSystemError(exp);
            }
        }

        void OnTimerEventDispatch()
        {
            lbl_fps.Content = string.Format(FindResource("Resources.TalnoLia.Chart_Framerate").ToString(), Analysis.DataContainer.Instance.GetFramerate());
            lbl_cnt.Content = Analysis.DataContainer.Instance.GetCount();
            // The raw difference is divided by 1000.0 before formatting, so a value of 2500 is
            // shown as 2.5.
            lbl_latency.Content = string.Format(FindResource("Resources.TalnoLia.Chart_Latency").ToString(), Analysis.DataContainer.Instance.GetLastDiff() / 1000.0);
            lbl_worldRatio.Content = string.Format(FindResource("Resources.TalnoLia.Chart_TrackingRatio").ToString(), Analysis.DataContainer.Instance.GetTrackingRatioAnyBase());
            lbl_biothRatio.Content = string.Format(FindResource("Resources.TalnoLia.Chart_TrackingRatio").ToString(), Analysis.DataContainer.Instance.GetTrackingRatioBothBase());
        }

        private void DumpHeadCheckbox_CheckedPortStatusHandler(object sender, RoutedEventArgs e)
        {
            // The same handler serves both transitions: checked starts dumping, unchecked stops
            // it.
            if (DumpHeadCheckbox.IsChecked.Value)
            {
                ELRuntimeApiHandler.Instance.StartDumpHeadSamples();
            }
            else
            {
                ELRuntimeApiHandler.Instance.StopDumpHeadSamples();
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

        private void OnExiting(object sender, ExitEventArgs e)
        {
            _timer.Stop();
        }
    }
}
