/*
 * A WPF user control whose XAML and host windows can bind a caption string, an asset string and
 * ten SolidColorBrush colour properties, all held as dependency properties. The brush names cover
 * a default, disabled, enabled, mouse-over and pressed foreground and background. Each CLR
 * property only forwards to GetValue or SetValue on its registered property, so values set through
 * XAML, styles or bindings share the same store. Errors can be reported to subscribers of
 * ExceptionDetected through two OnExceptionDetected overloads: one takes prepared arguments, the
 * other wraps a raw exception.
 */
using TalnoLia.Events;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TalnoLia.SubUserControls
{
    /// <summary>
    /// Interaction logic for AssetButtonUserControl.xaml
    /// </summary>
    public partial class AssetButtonUserControl : UserControl
    {
        /// <summary>
        /// Raises ExceptionDetected with arguments the caller has already built; the
        /// null-conditional invoke makes this a no-op when nobody has subscribed.
        /// </summary>
        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }
        /// <summary>
        /// Wraps a raw exception into ExceptionEventArgs, filling Method from
        /// Helper.HelperFunctions.GetMethodName(), then raises the same event as the other
        /// overload.
        /// </summary>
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
        /// Public, so an owner can subscribe directly; with no subscribers, reported exceptions are
        /// dropped without any effect.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        /// <summary>
        /// The name passed to Register comes from a.es.awf(), and XAML bindings must use exactly
        /// that name. CaptionUserControl registers its caption property with the same call, which
        /// works because registration is keyed by name and owner type together. The default value
        /// is null.
        /// </summary>
        public static readonly DependencyProperty CaptionContentProperty =
        DependencyProperty.Register(a.es.awf(), typeof(string), typeof(AssetButtonUserControl),
        new FrameworkPropertyMetadata(
            null));
        /// <summary>
        /// The explicit metadata sets a null default, so an unset AssetContent reads back as null,
        /// not as an empty string.
        /// </summary>
        public static readonly DependencyProperty AssetContentProperty =
        DependencyProperty.Register(a.es.awg(), typeof(string), typeof(AssetButtonUserControl),
        new FrameworkPropertyMetadata(
            null));
        /// <summary>
        /// Registered without metadata, so this and every brush property below defaults to null
        /// until XAML, a style or a binding sets it. The declared type is SolidColorBrush, so
        /// SetValue with any other Brush subclass throws ArgumentException.
        /// </summary>
        public static readonly DependencyProperty ForegroundColorProperty =
        DependencyProperty.Register(a.es.awh(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));
        public static readonly DependencyProperty BackgroundColorProperty =
        DependencyProperty.Register(a.es.awi(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));

        /// <summary>
        /// Each registered name comes from its own a.es call and must stay distinct within this
        /// owner type. A repeated name makes Register throw when the type is initialised, which
        /// breaks every use of the control.
        /// </summary>
        public static readonly DependencyProperty ButtonDisableForegroundColorProperty =
        DependencyProperty.Register(a.es.awj(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));
        public static readonly DependencyProperty ButtonDisableBackgroundColorProperty =
        DependencyProperty.Register(a.es.awk(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledForegroundColorProperty =
        DependencyProperty.Register(a.es.awl(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledBackgroundColorProperty =
        DependencyProperty.Register(a.es.awm(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledMouseOverForegroundColorProperty =
        DependencyProperty.Register(a.es.awn(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledMouseOverBackgroundColorProperty =
        DependencyProperty.Register(a.es.awo(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));

        public static readonly DependencyProperty ButtonEnabledPressedForegroundColorProperty =
        DependencyProperty.Register(a.es.awp(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));
        public static readonly DependencyProperty ButtonEnabledPressedBackgroundColorProperty =
        DependencyProperty.Register(a.es.awq(), typeof(System.Windows.Media.SolidColorBrush), typeof(AssetButtonUserControl));

        /// <summary>
        /// InitializeComponent loads the XAML half of this partial class; elements named in that
        /// markup are null before this call.
        /// </summary>
        public AssetButtonUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A plain wrapper around the dependency property. The XAML loader and bindings call
        /// GetValue and SetValue directly, so any logic added inside these accessors would be
        /// bypassed.
        /// </summary>
        public string CaptionContent
        {
            get { return (string)GetValue(AssetButtonUserControl.CaptionContentProperty); }
            set { SetValue(AssetButtonUserControl.CaptionContentProperty, value); }
        }
        public string AssetContent
        {
            get { return (string)GetValue(AssetButtonUserControl.AssetContentProperty); }
            set { SetValue(AssetButtonUserControl.AssetContentProperty, value); }
        }
        /// <summary>
        /// This getter can return null, since no default brush is registered for any of the colour
        /// properties.
        /// </summary>
        public System.Windows.Media.SolidColorBrush ForegroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ForegroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ForegroundColorProperty, value); }
        }
        public System.Windows.Media.SolidColorBrush BackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.BackgroundColorProperty); }
            set { SetValue(AssetButtonUserControl.BackgroundColorProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush ButtonDisableForegroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonDisableForegroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonDisableForegroundColorProperty, value); }
        }
        public System.Windows.Media.SolidColorBrush ButtonDisableBackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonDisableBackgroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonDisableBackgroundColorProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush ButtonEnabledForegroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledForegroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledForegroundColorProperty, value); }
        }
        public System.Windows.Media.SolidColorBrush ButtonEnabledBackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledBackgroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledBackgroundColorProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush ButtonEnabledMouseOverForegroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledMouseOverForegroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledMouseOverForegroundColorProperty, value); }
        }
        public System.Windows.Media.SolidColorBrush ButtonEnabledMouseOverBackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledMouseOverBackgroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledMouseOverBackgroundColorProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush ButtonEnabledPressedForegroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledPressedForegroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledPressedForegroundColorProperty, value); }
        }
        public System.Windows.Media.SolidColorBrush ButtonEnabledPressedBackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(AssetButtonUserControl.ButtonEnabledPressedBackgroundColorProperty); }
            set { SetValue(AssetButtonUserControl.ButtonEnabledPressedBackgroundColorProperty, value); }
        }

        private void AssetButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
