using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace TalnoLia.SubUserControls
{
    /// <summary>
    /// Interaction logic for CalibrationPointSuccess.xaml
    /// </summary>
    public partial class CalibrationPointSuccess : System.Windows.Controls.UserControl
    {
        // defines custom event handler -> enables to bubble events up in the event hierarchy
        public event EventHandler<System.EventArgs> AnimationCompletedSystemEvent;
        private Storyboard animationFadeIn = null;
        public CalibrationPointSuccess()
        {
            InitializeComponent();

            // set settings to prevent drawing over foreground_Static
            EllipseOuter.Visibility = Visibility.Hidden;
            EllipseInner.Visibility = Visibility.Hidden;

            // FindResource throws if the key is missing. The "as" cast yields null if the resource
            // is not a Storyboard, and the next line would then fail.
            animationFadeIn = FindResource(a.es.awt()) as Storyboard;
            animationFadeIn.AutoReverse = false; // entry animation shall only play forward
            // When the storyboard ends, the values it animates fall back to their non-animated
            // values, such as the Hidden set above.
            animationFadeIn.FillBehavior = FillBehavior.Stop; // takes effect at the end of the duration (https://msdn.microsoft.com/de-de/library/system.windows.media.animation.timeline.fillbehavior.aspx)
            animationFadeIn.Completed += animationFadeIn_Completed;
        }
        /// <summary>
        /// Passing true makes the storyboard controllable. Without that, Stop(this) has no effect.
        /// Calling this again restarts the storyboard from the beginning.
        /// </summary>
        public void StartAnimation()
        {
            // associates animation to provided control instance
            animationFadeIn.Begin(this, true);
        }
        public void StopAnimation()
        {
            animationFadeIn.Stop(this);
        }
        /// <summary>
        /// Stops the storyboard first and only then notifies listeners.
        /// </summary>
        void animationFadeIn_Completed(object sender, System.EventArgs e)
        {
            animationFadeIn.Stop(this); // stop animation
            this.OnAnimationCompletedSystemEvent(e);
        }
        private void OnAnimationCompletedSystemEvent(System.EventArgs e)
        {
            AnimationCompletedSystemEvent?.Invoke(this, e);
        }
    }
}
