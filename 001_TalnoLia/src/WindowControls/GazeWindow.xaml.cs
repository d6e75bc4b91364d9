using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.WindowControls
{
    /// <summary>
    /// Interaction logic for GazeWindow.xaml. A transparent overlay over the calibration display
    /// that draws the gaze point of each head sample while it is active.
    /// </summary>
    public partial class GazeWindow : Window
    {
        #region events

        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void RaiseExceptionEvent(Exception e)
        {
            ExceptionEventArgs payload = new ExceptionEventArgs
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };
            ExceptionDetected?.Invoke(this, payload);
        }

        #endregion

        #region private properties

        /// <summary>
        /// Wraps the lambda for Dispatcher.BeginInvoke, which takes a Delegate.
        /// </summary>
        private delegate void HeadSampleDelegate();

        /// <summary>
        /// DPI scale of the calibration display at activation; gaze points are physical pixels.
        /// </summary>
        private double scaling = 1;

        #endregion

        #region constructor

        public GazeWindow()
        {
            InitializeComponent();

            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
        }

        #endregion

        #region public methods

        public void ActivateWindow()
        {
            try
            {
                // Samples arrive only after this subscription, so scaling is always set before the
                // first gaze point is drawn.
                System.Drawing.Rectangle bounds = SystemContainer.Instance.GetCurrentRealDisplay().Bounds;
                scaling = SystemContainer.Instance.GetCurrentRealDisplayDpi().DpiScale;
                Left = bounds.Left / scaling;
                Top = bounds.Top / scaling;
                Width = bounds.Width / scaling;
                Height = bounds.Height / scaling;

                // Removed first, so a second activation does not draw each sample twice.
                SystemContainer.Instance.LimitedHeadSampleEvent -= SystemContainer_LimitedHeadSampleEvent;
                SystemContainer.Instance.LimitedHeadSampleEvent += SystemContainer_LimitedHeadSampleEvent;
                Show();
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
            }
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, so this may be called before
        /// ActivateWindow.
        /// </summary>
        public void DeactivateWindow()
        {
            SystemContainer.Instance.LimitedHeadSampleEvent -= SystemContainer_LimitedHeadSampleEvent;
            // Hidden so that the next activation does not show the last point before a new sample
            // arrives.
            gazePoint.Visibility = Visibility.Hidden;
            Hide();
        }

        #endregion

        #region private callbacks

        private void SystemContainer_LimitedHeadSampleEvent(object sender, HeadSampleEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    // Samples may come off the UI thread. The queued update runs outside this try.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new HeadSampleDelegate(() => UpdateGazeUI(e)));
                }
                else
                {
                    UpdateGazeUI(e);
                }
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
            }
        }

        private void UpdateGazeUI(HeadSampleEventArgs e)
        {
            // Both flags must hold. Otherwise the point is hidden rather than left at a stale
            // position.
            if (e.ValidSample && e.Sample.porFilteredValid)
            {
                // Centres the dot. At x 1500, scale 1.5 and width 10, the left edge is 1000 - 5 =
                // 995.
                Canvas.SetLeft(gazePoint, e.Sample.porFiltered.x / scaling - gazePoint.Width / 2);
                Canvas.SetTop(gazePoint, e.Sample.porFiltered.y / scaling - gazePoint.Height / 2);
                gazePoint.Visibility = Visibility.Visible;
            }
            else
            {
                gazePoint.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}
