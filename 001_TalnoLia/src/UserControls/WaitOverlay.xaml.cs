/*
 * Runs a busy indicator over eight ellipses: while Animate(true) has the timer running, the
 * brightest ellipse moves one step every 100 ms, with a fading tail behind it.
 */
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;


namespace TalnoLia.UserControls
{
    /// <summary>
    /// Logika interakcji dla klasy WaitOverlay.xaml
    /// </summary>
    public partial class WaitOverlay : UserControl
    {
        #region Error-Handling

        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void HandleException(ExceptionEventArgs e)
        { this.ExceptionDetected?.Invoke(this, e); }

        private void HandleException(Exception e)
        {
            ExceptionEventArgs ex_args = new ExceptionEventArgs()
            { Exc = e, Method = HelperFunctions.GetMethodName() };
            this.ExceptionDetected?.Invoke(this, ex_args);
        }

        #endregion Error-Handling

        // Members
        private int count = 0;
        private DispatcherTimer updateTimer = new DispatcherTimer();

        Ellipse[] ellipses;

        // Constructor
        public WaitOverlay()
        {
            InitializeComponent();
            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;

            // The array order sets the order of the spin, and its length sets the cycle period (8
            // × 100 ms = 800 ms).
            ellipses = new Ellipse[]
            { C0L, C1L, C2L, C3L, C4L, C5L, C6L, C7L };

            updateTimer.Interval = TimeSpan.FromMilliseconds(100);
            updateTimer.Tick += HandleTimer;
        }

        // Setters / Getters
        public void Animate(bool enable)
        {
            if (enable)
            { updateTimer.Start(); }
            else
            { updateTimer.Stop(); }
        }

        // Private
        private void HandleTimer(object sender, EventArgs e)
        {
            for (int i = 0; i < ellipses.Length; i++)
            {
                // Ellipse count gets 1.0, and the next three get 0.8, 0.6 and 0.4, wrapping modulo
                // the length; all others get 0.2. For example, count 6 gives ellipses 6, 7, 0 and
                // 1 these values.
                double value = i == count ? 1e0 :
                    i == ((count + 1) % ellipses.Length) ? 8e-1 :
                    i == ((count + 2) % ellipses.Length) ? 6e-1 :
                    i == ((count + 3) % ellipses.Length) ? 4e-1 : 2e-1;

                ellipses[i].Opacity = value;
            }

            // Wraps to 0 after the last index, so the highlight cycles through the ellipses
            // without end.
            count = (count + 1) % ellipses.Length;
        }
    }
}
