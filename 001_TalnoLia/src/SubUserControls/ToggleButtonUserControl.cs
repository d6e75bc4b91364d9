/*
 * A pill-shaped on/off switch: a knob, ToggleImage, slides along a canvas over a rounded track,
 * ToggleBackground, and brush dependency properties give the colours for the disabled, enabled
 * inactive and enabled active states. The state is the pair IsEnabled and IsActive. It starts
 * disabled and inactive and is changed through the Invoked methods, which hop to the dispatcher
 * thread when called from another thread. Activate, Deactivate and Disable move the knob with one
 * shared storyboard, then paint the colours either at once or in a Completed handler that rechecks
 * the state. Loaded sets the knob size and both end positions. A click changes nothing and only
 * raises ToggleSystemEvent with the current IsActive.
 */
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;

namespace TalnoLia.SubUserControls
{
    /// <summary>
    /// Interaction logic for ToggleButtonUserControl.xaml
    /// </summary>
    public partial class ToggleButtonUserControl : UserControl
    {
        #region Dependency properties
        /// <summary>
        /// Each brush is registered without metadata, so it defaults to null, and a null brush set
        /// as Fill or Stroke leaves that part undrawn. In each colour set, foreground is the knob
        /// fill, background is the track fill and border is the track stroke.
        /// </summary>
        public static readonly DependencyProperty ButtonForegroundColorProperty =
            DependencyProperty.Register("ButtonForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonBackgroundColorProperty =
            DependencyProperty.Register("ButtonBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonBorderColorProperty =
            DependencyProperty.Register("ButtonBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        public static readonly DependencyProperty ButtonDisableForegroundColorProperty =
            DependencyProperty.Register("ButtonDisableForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonDisableBackgroundColorProperty =
            DependencyProperty.Register("ButtonDisableBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonDisableBorderColorProperty =
            DependencyProperty.Register("ButtonDisableBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledInactiveForegroundColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledInactiveBackgroundColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledInactiveBorderColorProperty =
            DependencyProperty.Register("ButtonEnabledInactiveBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledActiveForegroundColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveForegroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledActiveBackgroundColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveBackgroundColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledActiveBorderColorProperty =
            DependencyProperty.Register("ButtonEnabledActiveBorderColor", typeof(SolidColorBrush), typeof(ToggleButtonUserControl));


        /// <summary>
        /// These CLR wrappers are bypassed by XAML and bindings, which call SetValue directly, so
        /// logic added to a setter here would not run for them.
        /// </summary>
        public SolidColorBrush ButtonForegroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonForegroundColorProperty); }
            set { SetValue(ButtonForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonBackgroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonBackgroundColorProperty); }
            set { SetValue(ButtonBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonBorderColor
        {
            get { return (SolidColorBrush)GetValue(ButtonBorderColorProperty); }
            set { SetValue(ButtonBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableForegroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonDisableForegroundColorProperty); }
            set { SetValue(ButtonDisableForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableBackgroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonDisableBackgroundColorProperty); }
            set { SetValue(ButtonDisableBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonDisableBorderColor
        {
            get { return (SolidColorBrush)GetValue(ButtonDisableBorderColorProperty); }
            set { SetValue(ButtonDisableBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveForegroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledInactiveForegroundColorProperty); }
            set { SetValue(ButtonEnabledInactiveForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveBackgroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledInactiveBackgroundColorProperty); }
            set { SetValue(ButtonEnabledInactiveBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledInactiveBorderColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledInactiveBorderColorProperty); }
            set { SetValue(ButtonEnabledInactiveBorderColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveForegroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledActiveForegroundColorProperty); }
            set { SetValue(ButtonEnabledActiveForegroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveBackgroundColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledActiveBackgroundColorProperty); }
            set { SetValue(ButtonEnabledActiveBackgroundColorProperty, value); }
        }

        public SolidColorBrush ButtonEnabledActiveBorderColor
        {
            get { return (SolidColorBrush)GetValue(ButtonEnabledActiveBorderColorProperty); }
            set { SetValue(ButtonEnabledActiveBorderColorProperty, value); }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// This is a plain field, not a dependency property, so it raises no change notice. Writing
        /// it from outside changes neither colour nor knob position.
        /// </summary>
        public bool IsActive;
        #endregion

        #region Private parameters
        /// <summary>
        /// Length of every slide, in either direction.
        /// </summary>
        private Duration _toggleButtonAnimationTime = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Static, so one lock object is shared by every instance of this control.
        /// </summary>
        private static readonly object _toggleButtonEventLock = new object();
        /// <summary>
        /// Canvas.Left of the knob at the off end. Loaded sets it to 0.
        /// </summary>
        private double _undisabledLeftPosition;
        /// <summary>
        /// Canvas.Left at the on end. Both positions stay 0 until Loaded runs, and they are not
        /// recomputed when the control is resized.
        /// </summary>
        private double _undisabledRightPosition;
        /// <summary>
        /// One storyboard is reused for all slides. Each slide attaches its Completed handler once,
        /// so every kind of handler attached so far runs on each completion. Each handler repaints
        /// only when IsEnabled and IsActive match its own state.
        /// </summary>
        private Storyboard _buttonStoryBoardDisable = new Storyboard();
        #endregion

        #region Inherited classes
        /// <summary>
        /// Starts disabled and inactive without assigning any brush, so the shapes keep the fills
        /// they were created with until a state change repaints them. Exceptions raised through
        /// ExceptionDetected go to the shared logging container.
        /// </summary>
        public ToggleButtonUserControl()
        {
            InitializeComponent();
            IsActive = false;
            this.IsEnabled = false;
            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
        }
        #endregion

        #region Event callbackers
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

        /// <summary>
        /// Raised only by the two click handlers, with Active set to IsActive as it was at the
        /// click. The knob moves only when ActivateInvoked or DeactivateInvoked is called
        /// afterwards.
        /// </summary>
        public event EventHandler<ToggleEventArgs> ToggleSystemEvent;
        private void OnToggleSystemEvent(bool e)
        {
            ToggleEventArgs args = new ToggleEventArgs()
            {
                Active = e
            };
            ToggleSystemEvent?.Invoke(this, args);
        }
        #endregion

        #region Exposable functions
        /// <summary>
        /// Set tool tip for button.
        /// </summary>
        /// <param name="toolTip"></param>
        public void SetToolTipInvoke(string toolTip)
        {
            // CheckAccess is false off the UI thread. BeginInvoke then queues the call and returns
            // at once, so the tooltip is not yet set when this method returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ToggleButtonUserControlDelegate(delegate
                    {
                        SetToolTip(toolTip);
                    }));
            }
            else
            {
                SetToolTip(toolTip);
            }
        }

        /// <summary>
        /// Turns slider to the right to activate the button
        /// </summary>
        public void ActivateInvoked(string toolTip)
        {
            // Calls queued from other threads at the same priority run in the order they were
            // posted, so an Activate posted before a Deactivate is applied first.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ToggleButtonUserControlDelegate(delegate
                    {
                        Activate(toolTip);
                    }));
            }
            else
            {
                Activate(toolTip);
            }
        }

        /// <summary>
        /// Turns slider to the left to deactivate the button 
        /// </summary>
        public void DeactivateInvoked(string toolTip)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ToggleButtonUserControlDelegate(delegate
                    {
                        Deactivate(toolTip);
                    }));
            }
            else
            {
                Deactivate(toolTip);
            }
        }

        /// <summary>
        /// Disables the control making any interaction impossible. If button is activated it will move the slider to deactivate state and disable the button. 
        /// </summary>
        public void DisableInvoked(string toolTip)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ToggleButtonUserControlDelegate(delegate
                    {
                        Disable(toolTip);
                    }));
            }
            else
            {
                Disable(toolTip);
            }
        }

        /// <summary>
        /// Enables the control making it ready for the user interaction
        /// </summary>
        public void EnableInvoked()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // This path goes through SetButtonActiveDelegate, which only calls Enable, so both
                // branches end in the same method.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ToggleButtonUserControlDelegate(SetButtonActiveDelegate));
            }
            else
            { 
                Enable(); 
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// A non-empty text is put on both knob and track and stays visible while disabled. An
        /// empty string only turns off show-on-disabled: the earlier text remains and still shows
        /// while enabled. Null is not equal to string.Empty, so it takes the first branch and sets
        /// ToolTip to null.
        /// </summary>
        private void SetToolTip(string toolTip)
        {
            if (toolTip != string.Empty)
            {
                ToolTipService.SetShowOnDisabled(ToggleImage, true);
                ToolTipService.SetShowOnDisabled(ToggleBackground, true);
                ToggleImage.ToolTip = toolTip;
                ToggleBackground.ToolTip = toolTip;
            }
            else // If its empty disables it
            {
                ToolTipService.SetShowOnDisabled(ToggleImage, false);
                ToolTipService.SetShowOnDisabled(ToggleBackground, false);
            }
        }

        /// <summary>
        /// Always enables the control first, even when it then returns because IsActive is already
        /// true. In that case colours and position are left unchanged.
        /// </summary>
        private void Activate(string toolTip)
        {
            SetToolTip(toolTip);
            // Restore button to be enabled
            this.IsEnabled = true;
            // Check if its active
            if (IsActive)
            {
                return;
            }
            // Set button active status to be true
            IsActive = true;

            // Stop and clear current storyboard
            _buttonStoryBoardDisable.Stop(this);
            // The storyboard object and its attached Completed handlers are kept. Only the
            // animations are cleared, so the next slide holds just the animation added below.
            _buttonStoryBoardDisable.Children.Clear();
            // Perform storyboard animation only if the slider is actually moving
            double leftPos = (double)ToggleImage.GetValue(Canvas.LeftProperty);
            // Read after Stop, so this is the value without this storyboard's hold. When it equals
            // the on position, no slide starts and the active colours are not painted here.
            if (leftPos == _undisabledRightPosition)
            {
                return;
            }

            // Animate
            DoubleAnimation anim = new DoubleAnimation(_undisabledLeftPosition, _undisabledRightPosition, _toggleButtonAnimationTime);
            // From is fixed at the off position, so the slide always starts at the off end. With
            // the Loaded example sizes it runs from 0 to 30 over 100 ms.
            _buttonStoryBoardDisable.Children.Add(anim);
            Storyboard.SetTargetProperty(anim, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetName(anim, ToggleImage.Name);
            // Removing before adding keeps this handler attached at most once, however often
            // Activate runs. It paints the active colours when the slide completes.
            _buttonStoryBoardDisable.Completed -= buttonStoryBoardDisabled;
            _buttonStoryBoardDisable.Completed += buttonStoryBoardDisabled;
            // Passing true for isControllable lets the later Stop and SkipToFill calls, which use
            // this same containing object, act on the running slide.
            _buttonStoryBoardDisable.Begin(this, true);
        }

        /// <summary>
        /// Returns early only when the control is enabled and already inactive. On a disabled
        /// control it goes on, enables the control and shows it inactive, so Deactivate also undoes
        /// a Disable.
        /// </summary>
        private void Deactivate(string toolTip)
        {
            SetToolTip(toolTip);
            // If button is enabled and button status is not active
            if (this.IsEnabled)
            {
                // If button is already deactivated return control to main function
                if (!IsActive)
                {
                    return;
                }
            }
            // Restore button to be enabled
            this.IsEnabled = true;
            // Set button active status to be false
            IsActive = false;

            // NaN means no slide has set Canvas.Left, and the canvas draws the ellipse at the left
            // edge. The inactive colours are applied at once, with no slide. The position is read
            // before Stop, which drops the position a finished slide holds.
            double leftPos = (double)ToggleImage.GetValue(Canvas.LeftProperty);
            // Stop and clear current storyboard
            _buttonStoryBoardDisable.Stop(this);
            _buttonStoryBoardDisable.Children.Clear();

            // Perform storyboard animation only if the slider is actually moving
            if (double.IsNaN(leftPos))
            {
                // Store current left position as a variable so it wont change 
                leftPos = _undisabledLeftPosition;
                // Both flags were set just above, so this check passes and the inactive colours
                // apply at once.
                lock (_toggleButtonEventLock)
                {
                    if (IsEnabled && !IsActive)
                    {
                        ToggleImage.Fill = ButtonEnabledInactiveForegroundColor;
                        ToggleBackground.Fill = ButtonEnabledInactiveBackgroundColor;
                        ToggleBackground.Stroke = ButtonEnabledInactiveBorderColor;
                    }
                }
            }
            else if (leftPos != _undisabledLeftPosition)
            {

                // Animate
                DoubleAnimation anim = new DoubleAnimation(_undisabledRightPosition, _undisabledLeftPosition, _toggleButtonAnimationTime);
                // Starts at the on position whatever leftPos was, so a knob read partway along
                // jumps to the on end before sliding. buttonStoryBoardEnabled paints the inactive
                // colours on completion.
                _buttonStoryBoardDisable.Children.Add(anim);
                Storyboard.SetTargetProperty(anim, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTargetName(anim, ToggleImage.Name);
                _buttonStoryBoardDisable.Completed -= buttonStoryBoardEnabled;
                _buttonStoryBoardDisable.Completed += buttonStoryBoardEnabled;
                _buttonStoryBoardDisable.Begin(this, true);
            }
            else
            {
                // The knob is already at the off end, so no slide is needed and the inactive
                // colours are painted immediately.
                lock (_toggleButtonEventLock)
                {
                    if (IsEnabled && !IsActive)
                    {
                        ToggleImage.Fill = ButtonEnabledInactiveForegroundColor;
                        ToggleBackground.Fill = ButtonEnabledInactiveBackgroundColor;
                        ToggleBackground.Stroke = ButtonEnabledInactiveBorderColor;
                    }
                }
            }
        }
        /// <summary>
        /// Returns early when already disabled. That is the case right after construction, so a
        /// first Disable call sets neither colours nor position.
        /// </summary>
        private void Disable(string toolTip)
        {
            SetToolTip(toolTip);

            if (!this.IsEnabled)
            {
                return;
            }
            // Disable button
            this.IsEnabled = false;

            // Stop and clear current storyboard
            _buttonStoryBoardDisable.SkipToFill(this);
            // SkipToFill, used above instead of Stop, moves a running slide to its end value
            // rather than dropping it back to the base position.
            _buttonStoryBoardDisable.Children.Clear();

            // Perform storyboard animation to set button to disable only if the button is active
            if (IsActive)
            {
                // Animate
                DoubleAnimation anim = new DoubleAnimation(_undisabledRightPosition, _undisabledLeftPosition, _toggleButtonAnimationTime);
                // Runs only when the control was active, sliding the knob from the on end to the
                // off end.
                _buttonStoryBoardDisable.Children.Add(anim);
                Storyboard.SetTargetProperty(anim, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTargetName(anim, ToggleImage.Name);
                // On completion this handler paints the disabled colours if the control is still
                // disabled and inactive. IsActive is cleared before Begin so that this check holds
                // when the handler fires.
                _buttonStoryBoardDisable.Completed -= buttonStoryBoardSetButtonDeactivated;
                _buttonStoryBoardDisable.Completed += buttonStoryBoardSetButtonDeactivated;
                // Update that the button is not active
                IsActive = false;
                _buttonStoryBoardDisable.Begin(this, true);
            }
            else
            {
                // If the current state is not active button event locked is needed
                lock (_toggleButtonEventLock)
                {
                    // The control was already inactive, so no slide is needed and the disabled
                    // colours apply at once.
                    if (!IsEnabled)
                    {
                        // Update that the button is not active
                        IsActive = false;
                        ToggleImage.Fill = ButtonDisableForegroundColor;
                        ToggleBackground.Fill = ButtonDisableBackgroundColor;
                        ToggleBackground.Stroke = ButtonDisableBorderColor;
                    }
                }
            }
        }
        /// <summary>
        /// Changes only IsEnabled and the colours, never IsActive or the knob position. Disable
        /// always leaves IsActive false, so the inactive colours match the state Disable leaves
        /// behind.
        /// </summary>
        private void Enable()
        {
            // If button is already activated return control to main
            if (this.IsEnabled)
            {
                return;
            }
            // Need to be locked due to storyboard delay and timing

            lock (_toggleButtonEventLock)
            {
                this.IsEnabled = true;
                ToggleImage.Fill = ButtonEnabledInactiveForegroundColor;
                ToggleBackground.Fill = ButtonEnabledInactiveBackgroundColor;
                ToggleBackground.Stroke = ButtonEnabledInactiveBorderColor;
            }

        }
        #endregion

        #region Animation targets
        // Storyboard for setting button as activated is completed
        void buttonStoryBoardDisabled(object sender, EventArgs e)
        {
            // Example: after an Activate and then a Disable, this handler and
            // buttonStoryBoardSetButtonDeactivated both run when the disable slide completes.
            // IsEnabled is then false, so only the latter repaints.
            lock (_toggleButtonEventLock)
            {
                if (IsEnabled && IsActive)
                {
                    ToggleImage.Fill = ButtonEnabledActiveForegroundColor;
                    ToggleBackground.Fill = ButtonEnabledActiveBackgroundColor;
                    ToggleBackground.Stroke = ButtonEnabledActiveBorderColor;
                }
            }
        }
        // Storyboard for setting button as deactivated is completed
        void buttonStoryBoardEnabled(object sender, EventArgs e)
        {
            lock (_toggleButtonEventLock)
            {
                // This handler also fires after later activate slides complete. IsActive is then
                // true, so it paints nothing.
                if (IsEnabled && !IsActive)
                {
                    ToggleImage.Fill = ButtonEnabledInactiveForegroundColor;
                    ToggleBackground.Fill = ButtonEnabledInactiveBackgroundColor;
                    ToggleBackground.Stroke = ButtonEnabledInactiveBorderColor;
                }
            }
        }

        // Storyboard for setting button as disabled is completed
        void buttonStoryBoardSetButtonDeactivated(object sender, EventArgs e)
        {
            lock (_toggleButtonEventLock)
            {
                // Rechecks both flags because an Enable or Activate may have run during the 100 ms
                // slide. In that case the disabled colours must not overwrite the newer state.
                if ((!IsEnabled)
                    && (!IsActive))
                {
                    ToggleImage.Fill = ButtonDisableForegroundColor;
                    ToggleBackground.Fill = ButtonDisableBackgroundColor;
                    ToggleBackground.Stroke = ButtonDisableBorderColor;
                }
            }
        }
        #endregion

        #region Delegated function
        private void SetButtonActiveDelegate()
        {
            Enable();
        }
        #endregion

        #region External callers
        /// <summary>
        /// Parameterless delegate type handed to Dispatcher.BeginInvoke, which takes a Delegate and
        /// so needs a concrete delegate type for the anonymous methods.
        /// </summary>
        private delegate void ToggleButtonUserControlDelegate();

        /// <summary>
        /// Sizes the knob inside the control's height minus its margins, and makes the track a pill
        /// filling the control. Example: ActualWidth 60, ActualHeight 30 and margin 3 give a 24 by
        /// 24 knob, corner radius 15, and an on position of 60 − 24 − 6 = 30.
        /// </summary>
        private void ToggleButtonUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ToggleImage.Width = this.ActualHeight - ToggleImage.Margin.Left * 2;
            ToggleImage.Height = this.ActualHeight - ToggleImage.Margin.Top * 2;
            ToggleBackground.Width = this.ActualWidth;
            ToggleBackground.Height = this.ActualHeight;
            ToggleBackground.RadiusX = this.ActualHeight / 2;
            ToggleBackground.RadiusY = this.ActualHeight / 2;
            _undisabledLeftPosition = 0;
            _undisabledRightPosition = this.ActualWidth - ToggleImage.Width - ToggleImage.Margin.Left * 2;
        }
        
        /// <summary>
        /// WPF routes no mouse input to elements of a disabled control, so this request is raised
        /// only while the control is enabled.
        /// </summary>
        private void ToggleImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnToggleSystemEvent(IsActive);
        }

        /// <summary>
        /// Clicking the track raises the same request as clicking the knob, so the whole control
        /// acts as one hit area.
        /// </summary>
        private void ToggleBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnToggleSystemEvent(IsActive);
        }

        #endregion
    }
}
