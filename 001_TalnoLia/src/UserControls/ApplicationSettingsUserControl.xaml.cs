/*
 * Keeps a settings panel in step with the shared SystemContainer and sends the user's changes back
 * to it. Events about device information, the display list, tracking state and limited bandwidth
 * are moved onto the UI thread, where they rebuild the sampling-rate and display combo boxes and
 * fill the geometry text boxes. While the code changes a control itself, it detaches that
 * control's handler, so only real user input produces outgoing events. User input goes out through
 * private events that the constructor wires to SystemContainer callbacks, and exceptions go to the
 * LoggingContainer callback. The text and checkbox handlers read the display list stored by the
 * display-change handler, so a display event must arrive before they can build a geometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using static System.Math;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;

namespace TalnoLia.UserControls
{
    /// <summary>
    ///     Interaktionslogik für ApplicationSettingsUserControl.xaml
    /// </summary>
    public partial class ApplicationSettingsUserControl : UserControl
    {
        /// <summary>
        /// The most recent display list whose tag was accepted, set only by
        /// Instance_DisplayChangeDetectedCallback_NoCrossThreadCall. The text and checkbox handlers
        /// read DisplayIndex and the geometry entries from it. While it is still null they throw
        /// inside their try blocks, and the error is reported instead of sent.
        /// </summary>
        DisplayGeometryListEventArgs displayGeometryListEventArgs;
        /// <summary>
        /// Set from the device information event that carries the Init tag. The Deinit branch
        /// compares against its own parameter, not this field.
        /// </summary>
        DeviceInformationEventArgs deviceInformationListEventArgs;

        /// <summary>
        /// Each of these private events is subscribed once in the constructor, to the logging or
        /// system container, and is raised only through the small Raise and ExceptionCallback
        /// methods below, so every outgoing message from this control passes through them.
        /// </summary>
        private event EventHandler<ExceptionEventArgs> ExceptionEvent;
        private event EventHandler<SamplingRateEventArgs> SamplingRateNativeUserEvent;
        private event EventHandler<DisplayIndexEventArgs> DisplayCalibrationNativeUserEvent;
        private event EventHandler<DisplayCameraPositionGeometry> DisplayGeometryNativeUserEvent;

        /// <summary>
        /// These parameterless delegate types give Dispatcher.BeginInvoke a concrete delegate to
        /// wrap each lambda, because that overload takes a Delegate and a lambda alone has no type.
        /// </summary>
        private delegate void FuncArgIN();

        private delegate void ActionArgIn();

        private delegate void StateActionArgIn();

        /// <summary>
        /// InitializeComponent must run first so the named controls exist before any incoming event
        /// handler touches them. No subscription made here is ever removed, so the singletons keep
        /// referencing this control.
        /// </summary>
        public ApplicationSettingsUserControl()
        {
            InitializeComponent();

            ExceptionEvent += LoggingContainer.Instance.ExceptionCallback;
            DisplayCalibrationNativeUserEvent += SystemContainer.Instance.DisplayIndexNativeUserEventCallback;
            SamplingRateNativeUserEvent += SystemContainer.Instance.SamplingRateNativeUserEventCallback;
            DisplayGeometryNativeUserEvent += SystemContainer.Instance.DisplayGeometryNativeUserEventCallback;

            SystemContainer.Instance.DisplayChangeDetected += Instance_DisplayChangeDetected;
            SystemContainer.Instance.DeviceInformationChangeDetected += Instance_DeviceInformationChangeDetected;
            SystemContainer.Instance.TrackingStateChangeDetected += Instance_TrackingStateChangeDetected;
            SystemContainer.Instance.LimitedBandwidthDetected += Instance_LimitedBandwidthDetected;
        }

        private void ExceptionCallback(ExceptionEventArgs exceptionEventArgs)
        {
            ExceptionEvent?.Invoke(this, exceptionEventArgs);
        }

        /// <summary>
        /// Wraps a caught exception together with the name that HelperFunctions.GetMethodName
        /// supplies, then raises it like the overload above.
        /// </summary>
        private void ExceptionCallback(Exception exception)
        {
            ExceptionEventArgs exceptionEventArgs = new ExceptionEventArgs
            {
                Exc = exception,
                Method = HelperFunctions.GetMethodName()
            };
            ExceptionEvent?.Invoke(this, exceptionEventArgs);
        }

        private void RaiseSamplingRateNativeUserEvent(SamplingRateEventArgs samplingRateEventArgs)
        {
            SamplingRateNativeUserEvent?.Invoke(this, samplingRateEventArgs);
        }

        private void RaiseDisplayCalibrationNativeUserEvent(DisplayIndexEventArgs displayIndexEventArgs)
        {
            DisplayCalibrationNativeUserEvent?.Invoke(this, displayIndexEventArgs);
        }

        /// <summary>
        /// Despite its name, this method sends rather than receives: the text and checkbox handlers
        /// use it to pass a freshly built geometry out to SystemContainer.
        /// </summary>
        private void Instance_DisplayGeometryChanged(DisplayCameraPositionGeometry displayCameraPositionGeometry)
        {
            DisplayGeometryNativeUserEvent?.Invoke(this, displayCameraPositionGeometry);
        }

        #region Instance_DeviceInfoChangeDetected

        /// <summary>
        /// Raised by SystemContainer, possibly on a thread other than the UI thread. All UI work is
        /// passed to the cross-thread helper.
        /// </summary>
        private void Instance_DeviceInformationChangeDetected(object sender, DeviceInformationEventArgs e)
        {
            Instance_DeviceInfoChangeDetectedCallback_CrossThreadCall(e);
        }

        /// <summary>
        /// When this runs off the UI thread, the try covers only the queuing. An exception raised
        /// later by the queued call is thrown on the dispatcher, outside this catch.
        /// </summary>
        void Instance_DeviceInfoChangeDetectedCallback_CrossThreadCall(
            DeviceInformationEventArgs deviceInformationListEventArgs)
        {
            try
            {
                // Off the UI thread the update is queued and this method returns at once. On the
                // UI thread it runs synchronously.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FuncArgIN(() =>
                        Instance_DeviceInfoChangeDetectedCallback_NoCrossThreadCall(deviceInformationListEventArgs)));
                }
                else
                {
                    Instance_DeviceInfoChangeDetectedCallback_NoCrossThreadCall(deviceInformationListEventArgs);
                }
            }
            catch (Exception e)
            {
                ExceptionCallback(e);
            }
        }

        /// <summary>
        /// Applies device state to the sampling-rate box and to the three camera-position boxes
        /// (height, distance, angle). Every programmatic Text change is made with
        /// DisplayGeometry_TextChangedCallback detached, so filling in device values never sends a
        /// geometry back.
        /// </summary>
        void Instance_DeviceInfoChangeDetectedCallback_NoCrossThreadCall(
            DeviceInformationEventArgs deviceInformationListEventArgs)
        {
            switch (deviceInformationListEventArgs.Tag)
            {
                // Init rebuilds the rate list from the device. The selection handler stays
                // detached until the list and selection are in place, so rebuilding does not send
                // a sampling-rate change.
                case DeviceInformationEventTag.Init:
                    comboBoxSamplingRate.SelectionChangedSystemEvent -= ComboBoxSamplingRate_SelectionChangedCallback;
                    comboBoxSamplingRate.ItemsSource = null;
                    List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();

                    for (int i = 0; i < deviceInformationListEventArgs.SamplingRateList.Count; i++)
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        // For example, a rate of 60 becomes "60 Hz".
                        // ComboBoxSamplingRate_SelectionChangedCallback splits on the space to get
                        // 60 back, so this format and that parser must change together.
                        comboBoxItem.Content = deviceInformationListEventArgs.SamplingRateList[i] + " Hz";

                        // Only an entry equal to the planned rate (the user's choice, else the
                        // device default) gets selected. If none matches, nothing is selected,
                        // and if several match, the last one wins.
                        if (deviceInformationListEventArgs.SamplingRateList[i] ==
                            deviceInformationListEventArgs.SamplingRate)
                        {
                            comboBoxSamplingRate.SelectedItem = comboBoxItem;
                        }

                        comboBoxItems.Add(comboBoxItem);
                    }

                    comboBoxSamplingRate.ItemsSource = new List<ComboBoxItem>(comboBoxItems);
                    comboBoxSamplingRate.IsEnabled = true;
                    comboBoxSamplingRate.SelectionChangedSystemEvent += ComboBoxSamplingRate_SelectionChangedCallback;

                    // Stored only on Init, so it always holds the last set of device values that
                    // were applied.
                    this.deviceInformationListEventArgs = deviceInformationListEventArgs;
                    // IsChecked.Value expects the checkbox never to be in its indeterminate (null)
                    // state; a null would throw here.
                    if (checkBoxUseDefaultSetting.IsChecked.Value == true)
                    {
                        txtBxHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
                        txtBxDistance.TextChanged -= DisplayGeometry_TextChangedCallback;
                        txtBxAngle.TextChanged -= DisplayGeometry_TextChangedCallback;

                        txtBxHeight.Text = deviceInformationListEventArgs.mmBelowScreen.ToString();
                        txtBxDistance.Text = deviceInformationListEventArgs.mmInfrontScreen.ToString();
                        txtBxAngle.Text = deviceInformationListEventArgs.degAngle.ToString();

                        txtBxHeight.TextChanged += DisplayGeometry_TextChangedCallback;
                        txtBxDistance.TextChanged += DisplayGeometry_TextChangedCallback;
                        txtBxAngle.TextChanged += DisplayGeometry_TextChangedCallback;
                    }
                    else
                    {
                        // With custom settings, only boxes still showing the placeholder get the
                        // device values, so numbers the user has typed survive a device reconnect.
                        // All three boxes use the height placeholder string, both here and in the
                        // Deinit branch.
                        if (txtBxHeight.Text == Strings.txtbx_Height_preset)
                        {
                            txtBxHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxHeight.Text = deviceInformationListEventArgs.mmBelowScreen.ToString();
                            txtBxHeight.TextChanged += DisplayGeometry_TextChangedCallback;
                        }

                        if (txtBxDistance.Text == Strings.txtbx_Height_preset)
                        {
                            txtBxDistance.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxDistance.Text = deviceInformationListEventArgs.mmInfrontScreen.ToString();
                            txtBxDistance.TextChanged += DisplayGeometry_TextChangedCallback;
                        }

                        if (txtBxAngle.Text == Strings.txtbx_Height_preset)
                        {
                            txtBxAngle.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxAngle.Text = deviceInformationListEventArgs.degAngle.ToString();
                            txtBxAngle.TextChanged += DisplayGeometry_TextChangedCallback;
                        }
                    }

                    break;
                // Both tags leave the rate box disabled, greyed and empty. The handler is detached
                // while ItemsSource is cleared, so emptying the list does not send a rate change.
                case DeviceInformationEventTag.InitUnlicensed:
                case DeviceInformationEventTag.Deinit:
                    Brush brush =
                        Application.Current.Resources[Strings.res_ForegroundDisabledBrush] as Brush;

                    comboBoxSamplingRate.BorderBrush = brush;
                    comboBoxSamplingRate.BorderThickness = new Thickness(0);
                    comboBoxSamplingRate.IsEnabled = false;

                    comboBoxSamplingRate.SelectionChangedSystemEvent -= ComboBoxSamplingRate_SelectionChangedCallback;
                    comboBoxSamplingRate.ItemsSource = null;
                    comboBoxSamplingRate.SelectionChangedSystemEvent += ComboBoxSamplingRate_SelectionChangedCallback;

                    // With default settings, all three position boxes go back to the placeholder,
                    // which the Init branch later recognises and replaces.
                    if (checkBoxUseDefaultSetting.IsChecked.Value == true)
                    {
                        txtBxHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
                        txtBxDistance.TextChanged -= DisplayGeometry_TextChangedCallback;
                        txtBxAngle.TextChanged -= DisplayGeometry_TextChangedCallback;

                        txtBxHeight.Text = Strings.txtbx_Height_preset;
                        txtBxDistance.Text = Strings.txtbx_Height_preset;
                        txtBxAngle.Text = Strings.txtbx_Height_preset;

                        txtBxHeight.TextChanged += DisplayGeometry_TextChangedCallback;
                        txtBxDistance.TextChanged += DisplayGeometry_TextChangedCallback;
                        txtBxAngle.TextChanged += DisplayGeometry_TextChangedCallback;
                    }
                    else
                    {
                        // Only boxes still showing the device values take the placeholder, so numbers
                        // the user typed are kept.
                        if (txtBxHeight.Text == deviceInformationListEventArgs.mmBelowScreen?.ToString())
                        {
                            txtBxHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxHeight.Text = Strings.txtbx_Height_preset;
                            txtBxHeight.TextChanged += DisplayGeometry_TextChangedCallback;
                        }

                        if (txtBxDistance.Text == deviceInformationListEventArgs.mmInfrontScreen?.ToString())
                        {
                            txtBxDistance.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxDistance.Text = Strings.txtbx_Height_preset;
                            txtBxDistance.TextChanged += DisplayGeometry_TextChangedCallback;
                        }

                        if (txtBxAngle.Text == deviceInformationListEventArgs.degAngle?.ToString())
                        {
                            txtBxAngle.TextChanged -= DisplayGeometry_TextChangedCallback;
                            txtBxAngle.Text = Strings.txtbx_Height_preset;
                            txtBxAngle.TextChanged += DisplayGeometry_TextChangedCallback;
                        }
                    }

                    break;
                // An unknown tag changes nothing on screen and is reported through the exception
                // event, with the tag value appended to the message.
                default:
                    ExceptionEventArgs exceptionEventArgs = new ExceptionEventArgs
                    {
                        Exc = new Exception(Strings.exc_defaultSwitchCaseException +
                                            deviceInformationListEventArgs.Tag),
                        Method = HelperFunctions.GetMethodName()
                    };
                    ExceptionCallback(exceptionEventArgs);
                    break;
            }
        }

        #endregion

        #region Instance_LimitedBandwidthDetected

        /// <summary>
        /// Any limited-bandwidth event, whatever its contents, only highlights the sampling-rate
        /// box through EnableSamplingRate(true).
        /// </summary>
        void Instance_LimitedBandwidthDetected(object sender, LimitedBandwidthEventArgs e)
        {
            Instance_LimitedBandwidthDetectedCallback_CrossThreadCall(e);
        }

        private void Instance_LimitedBandwidthDetectedCallback_CrossThreadCall(
            LimitedBandwidthEventArgs limitedBandwidthEventArgs
        )
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new StateActionArgIn(() =>
                            Instance_LimitedBandwidthDetectedCallback_NoCrossThreadCall(limitedBandwidthEventArgs)));
                }
                else
                {
                    Instance_LimitedBandwidthDetectedCallback_NoCrossThreadCall(limitedBandwidthEventArgs);
                }
            }
            catch (Exception e)
            {
                ExceptionCallback(e);
            }
        }

        /// <summary>
        /// The event arguments are not read. Choosing a rate in the combo box later removes the
        /// border again in ComboBoxSamplingRate_SelectionChangedCallback.
        /// </summary>
        private void
            Instance_LimitedBandwidthDetectedCallback_NoCrossThreadCall(
                LimitedBandwidthEventArgs limitedBandwidthEventArgs)
        {
            EnableSamplingRate(true);
        }

        #endregion

        #region Instance_TrackingStateChangeDetected

        void Instance_TrackingStateChangeDetected(object sender, TrackingStateEventArgs e)
        {
            Instance_TrackingStateChangeDetectedCallback_CrossThreadCall(e);
        }

        private void Instance_TrackingStateChangeDetectedCallback_CrossThreadCall(
            TrackingStateEventArgs trackingStateEventArgs
        )
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new StateActionArgIn(() =>
                            Instance_TrackingStateChangeDetectedCallback_NoCrossThreadCall(trackingStateEventArgs)));
                }
                else
                {
                    Instance_TrackingStateChangeDetectedCallback_NoCrossThreadCall(trackingStateEventArgs);
                }
            }
            catch (Exception e)
            {
                ExceptionCallback(e);
            }
        }

        /// <summary>
        /// Locks or unlocks the settings depending on the tracking mode. A negative mode unlocks
        /// them; zero or above locks them.
        /// </summary>
        private void
            Instance_TrackingStateChangeDetectedCallback_NoCrossThreadCall(
                TrackingStateEventArgs trackingStateEventArgs)
        {
            // When unlocked, the geometry boxes are re-enabled only under custom settings. With
            // default settings they stay disabled, as UpdateDisplayGeometryTextContent left them.
            if (trackingStateEventArgs.Info.mode < 0)
            {
                comboBoxSamplingRate.IsEnabled = true;
                comboBoxSamplingRate.ToolTip = Strings.txt_current_samplingrate;
                comboBoxDisplayCalibrationIndex.IsEnabled = true;
                comboBoxDisplayCalibrationIndex.ToolTip = Strings.txt_display_preset;
                checkBoxUseDefaultSetting.IsEnabled = true;
                checkBoxUseDefaultSetting.ToolTip = Strings.txt_use_physical_settings;
                if (checkBoxUseDefaultSetting.IsChecked.Value == false)
                {
                    txtBxResolutionWidth.IsEnabled = true;
                    txtBxResolutionHeight.IsEnabled = true;
                    txtBxPhysicalSizeWidth.IsEnabled = true;
                    txtBxPhysicalSizeHeight.IsEnabled = true;
                    txtBxHeight.IsEnabled = true;
                    txtBxDistance.IsEnabled = true;
                }
            }
            else
            {
                // The mode value is used directly as a position in the rate list. For example,
                // mode 2 selects the third rate item.
                comboBoxSamplingRate.SelectedIndex = trackingStateEventArgs.Info.mode;

                comboBoxSamplingRate.IsEnabled = false;
                comboBoxSamplingRate.ToolTip = Strings.txt_locked_in_visualmode;

                comboBoxDisplayCalibrationIndex.IsEnabled = false;
                comboBoxDisplayCalibrationIndex.ToolTip = Strings.txt_locked_in_visualmode;
                checkBoxUseDefaultSetting.IsEnabled = false;
                checkBoxUseDefaultSetting.ToolTip = Strings.txt_locked_in_visualmode;


                // Only boxes still showing the placeholder are filled from the current geometry.
                // Their text handler stays attached, so each box filled here also raises
                // DisplayGeometry_TextChangedCallback and sends a geometry.
                DisplayCameraPositionGeometry geometryData =
                    SystemContainer.Instance.GetCurrentGeometry();

                if (txtBxHeight.Text == Strings.txtbx_Height_preset)
                {
                    txtBxHeight.Text = geometryData.Height.ToString();
                }

                if (txtBxDistance.Text == Strings.txtbx_Height_preset)
                {
                    txtBxDistance.Text = geometryData.Depth.ToString();
                }

                if (txtBxAngle.Text == Strings.txtbx_Height_preset)
                {
                    txtBxAngle.Text = geometryData.Angle.ToString();
                }

                // The angle box is not listed in either branch; UpdateDisplayGeometryTextContent
                // keeps it disabled whatever the checkbox state.
                txtBxResolutionWidth.IsEnabled = false;
                txtBxResolutionHeight.IsEnabled = false;
                txtBxPhysicalSizeWidth.IsEnabled = false;
                txtBxPhysicalSizeHeight.IsEnabled = false;
                txtBxHeight.IsEnabled = false;
                txtBxDistance.IsEnabled = false;
            }

            // Runs in both branches, so any bandwidth highlight is cleared whenever the tracking
            // state changes, even when the controls are being unlocked.
            EnableSamplingRate(false);
        }

        #endregion

        #region Instance_DisplayGeometryChangeDetected

        /// <summary>
        /// Unlike the other incoming handlers, this one always queues the work, even when already
        /// on the UI thread. The try/catch therefore sits inside the queued call and catches errors
        /// from the rebuild itself.
        /// </summary>
        void Instance_DisplayChangeDetected(object sender, DisplayGeometryListEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ActionArgIn(() => Instance_DisplayChangeDetectedCallback_CrossThreadCall(e)));
        }

        private void Instance_DisplayChangeDetectedCallback_CrossThreadCall(
            DisplayGeometryListEventArgs displayGeometryListEventArgs
        )
        {
            // Catches, for example, a DisplayIndex that is outside the display list, and reports
            // it instead of letting it reach the dispatcher.
            try
            {
                Instance_DisplayChangeDetectedCallback_NoCrossThreadCall(displayGeometryListEventArgs);
            }
            catch (Exception e)
            {
                ExceptionCallback(e);
            }
        }

        /// <summary>
        /// Rebuilds the display list and then brings the checkbox and all seven geometry boxes in
        /// line with the selected display.
        /// </summary>
        void Instance_DisplayChangeDetectedCallback_NoCrossThreadCall(DisplayGeometryListEventArgs e)
        {
            // Only these five tags rebuild the display list. Any other tag is reported through the
            // exception event and changes nothing.
            if (e.DisplayGeometryProperties.Tag == DisplayChangeEventTag.Init ||
                e.DisplayGeometryProperties.Tag == DisplayChangeEventTag.Display ||
                e.DisplayGeometryProperties.Tag == DisplayChangeEventTag.Reset ||
                e.DisplayGeometryProperties.Tag == DisplayChangeEventTag.Index ||
                e.DisplayGeometryProperties.Tag == DisplayChangeEventTag.Runtime)
            {
                // Stored before the rebuild, so the text and checkbox handlers read this list even
                // if a later step throws.
                displayGeometryListEventArgs = e;

                // Detached so that setting SelectedItem and ItemsSource does not send a display
                // index back to SystemContainer.
                comboBoxDisplayCalibrationIndex.SelectionChangedSystemEvent -= ComboBoxDisplayCalibrationIndex_SelectionChangedCallback;
                comboBoxDisplayCalibrationIndex.ItemsSource = null;
                List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();

                for (int i = 0; i < e.DisplayGeometryProperties.DisplaySettingsList.Count; i++)
                {
                    string displayName = e.DisplayGeometryProperties.DisplaySettingsList[i].DisplayProperties.Name;

                    // Only the first occurrence of the Strings.Display text is cut out of the
                    // name. IndexOf(string) compares using the current culture.
                    string searchteext = Strings.Display;
                    int index = displayName.IndexOf(searchteext);

                    if (index >= 0)
                    {
                        displayName = displayName.Remove(index, searchteext.Length);
                    }

                    ComboBoxItem comboBoxItem = new ComboBoxItem {Content = displayName};

                    // The entry at DisplayIndex is selected. If DisplayIndex is outside the list,
                    // nothing is selected here and the indexing below throws.
                    if (i == e.DisplayGeometryProperties.DisplayIndex)
                    {
                        comboBoxDisplayCalibrationIndex.SelectedItem = comboBoxItem;
                    }

                    comboBoxItems.Add(comboBoxItem);
                }

                comboBoxDisplayCalibrationIndex.ItemsSource = new List<ComboBoxItem>(comboBoxItems);

                comboBoxDisplayCalibrationIndex.SelectionChangedSystemEvent += ComboBoxDisplayCalibrationIndex_SelectionChangedCallback;

                DisplayGeometry displaySettings =
                    e.DisplayGeometryProperties.DisplaySettingsList[e.DisplayGeometryProperties.DisplayIndex];

                // The checkbox counts as "default" only if six values are equal: resolution width
                // and height, physical size width and height, camera height and depth. The angle
                // is not compared.
                bool isDefaultCalibration =
                    displaySettings.CustomGeometry.Resolution.Width == displaySettings.DefaultGeometry.Resolution.Width &&
                    displaySettings.CustomGeometry.Resolution.Height == displaySettings.DefaultGeometry.Resolution.Height &&
                    displaySettings.CustomGeometry.PhysicalSize.Width ==
                    displaySettings.DefaultGeometry.PhysicalSize.Width &&
                    displaySettings.CustomGeometry.PhysicalSize.Height ==
                    displaySettings.DefaultGeometry.PhysicalSize.Height &&
                    displaySettings.CustomGeometry.Height == displaySettings.DefaultGeometry.Height &&
                    displaySettings.CustomGeometry.Depth == displaySettings.DefaultGeometry.Depth;

                // Both handlers are detached so that setting the checkbox does not run
                // UseDefaultSetting_CheckedCallback, which would overwrite the custom geometry
                // with the defaults.
                checkBoxUseDefaultSetting.Checked -= UseDefaultSetting_CheckedCallback;
                checkBoxUseDefaultSetting.Unchecked -= UseDefaultSetting_CheckedCallback;
                checkBoxUseDefaultSetting.IsChecked = isDefaultCalibration;
                checkBoxUseDefaultSetting.Checked += UseDefaultSetting_CheckedCallback;
                checkBoxUseDefaultSetting.Unchecked += UseDefaultSetting_CheckedCallback;

                // Must run after IsChecked is set, because it reads the checkbox to decide which
                // boxes to enable.
                UpdateDisplayGeometryTextContent(displaySettings);
            }
            else
            {
                ExceptionEventArgs exceptionEventArgs = new ExceptionEventArgs
                {
                    Exc = new Exception(Strings.exc_defaultSwitchCaseException +
                                        e.DisplayGeometryProperties.Tag),
                    Method = HelperFunctions.GetMethodName()
                };
                ExceptionCallback(exceptionEventArgs);
            }
        }

        /// <summary>
        /// Writes one display's values into the seven boxes and sets which boxes are editable. The
        /// text handler is detached for the whole update, so filling all seven boxes raises no
        /// geometry events.
        /// </summary>
        private void UpdateDisplayGeometryTextContent(DisplayGeometry displaySettings)
        {
            txtBxResolutionWidth.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxResolutionHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxPhysicalSizeWidth.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxPhysicalSizeHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxHeight.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxDistance.TextChanged -= DisplayGeometry_TextChangedCallback;
            txtBxAngle.TextChanged -= DisplayGeometry_TextChangedCallback;

            // The resolution boxes show the display's reported resolution from DisplayProperties.
            // The other five boxes show the CustomGeometry values.
            txtBxResolutionWidth.Text = displaySettings.DisplayProperties.Resolution.Width.ToString();
            txtBxResolutionHeight.Text = displaySettings.DisplayProperties.Resolution.Height.ToString();
            txtBxPhysicalSizeWidth.Text = displaySettings.CustomGeometry.PhysicalSize.Width.ToString();
            txtBxPhysicalSizeHeight.Text = displaySettings.CustomGeometry.PhysicalSize.Height.ToString();
            txtBxHeight.Text = displaySettings.CustomGeometry.Height.ToString();
            txtBxDistance.Text = displaySettings.CustomGeometry.Depth.ToString();
            txtBxAngle.Text = displaySettings.CustomGeometry.Angle.ToString();

            // Default settings lock every box. Custom settings unlock all boxes except the angle,
            // which stays disabled in both cases.
            if (checkBoxUseDefaultSetting.IsChecked.Value)
            {
                txtBxResolutionWidth.IsEnabled = false;
                txtBxResolutionHeight.IsEnabled = false;
                txtBxPhysicalSizeWidth.IsEnabled = false;
                txtBxPhysicalSizeHeight.IsEnabled = false;
                txtBxHeight.IsEnabled = false;
                txtBxDistance.IsEnabled = false;
                txtBxAngle.IsEnabled = false;
            }
            else
            {
                txtBxResolutionWidth.IsEnabled = true;
                txtBxResolutionHeight.IsEnabled = true;
                txtBxPhysicalSizeWidth.IsEnabled = true;
                txtBxPhysicalSizeHeight.IsEnabled = true;
                txtBxHeight.IsEnabled = true;
                txtBxDistance.IsEnabled = true;
                txtBxAngle.IsEnabled = false;
            }


            txtBxResolutionWidth.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxResolutionHeight.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxPhysicalSizeWidth.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxPhysicalSizeHeight.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxHeight.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxDistance.TextChanged += DisplayGeometry_TextChangedCallback;
            txtBxAngle.TextChanged += DisplayGeometry_TextChangedCallback;
        }

        #endregion

        /// <summary>
        /// Switches the rate box between a highlighted look (true: enabled brush, 1-pixel border)
        /// and a greyed look (false: disabled brush, no border). Both brushes are looked up in the
        /// application resources by key.
        /// </summary>
        private void EnableSamplingRate(bool flag)
        {
            if (flag == true)
            {
                Brush brush = Application.Current.Resources[Strings.res_ForegroundEnabledBrush] as Brush;

                comboBoxSamplingRate.BorderThickness = new Thickness(1);
                comboBoxSamplingRate.BorderBrush = brush;
                // The highlighted look also disables the selected rate item itself. The greyed
                // look recolours that item but does not change whether it is enabled.
                if (comboBoxSamplingRate.SelectedItem is ComboBoxItem comboBoxItem)
                {
                    comboBoxItem.Foreground = brush;
                    comboBoxItem.IsEnabled = false;

                    comboBoxSamplingRate.SelectedItem = comboBoxItem;
                }

                comboBoxSamplingRate.Foreground = brush;
            }
            else
            {
                Brush brush =
                    Application.Current.Resources[Strings.res_ForegroundDisabledBrush] as Brush;

                comboBoxSamplingRate.BorderThickness = new Thickness(0);
                if (comboBoxSamplingRate.SelectedItem is ComboBoxItem comboBoxItem)
                {
                    comboBoxItem.Foreground = brush;
                    comboBoxSamplingRate.SelectedItem = comboBoxItem;
                }

                comboBoxSamplingRate.Foreground = brush;
            }
        }

        /// <summary>
        /// Runs on a text change in any of the seven geometry boxes and sends a complete geometry
        /// built from all of them, not just the box that changed.
        /// </summary>
        private void DisplayGeometry_TextChangedCallback(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Throws until a display event has stored the list. The catch below reports the
                // error and no geometry is sent.
                int index = displayGeometryListEventArgs.DisplayGeometryProperties.DisplayIndex;

                // Size and resolution use Convert.ToInt32, so an empty box, a non-number or a
                // value beyond the int range throws. In that case nothing is sent until all four
                // boxes hold valid integers.
                System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt32(txtBxPhysicalSizeWidth.Text),
                    Convert.ToInt32(txtBxPhysicalSizeHeight.Text));

                System.Drawing.Size resolution = new System.Drawing.Size(Convert.ToInt32(txtBxResolutionWidth.Text),
                    Convert.ToInt32(txtBxResolutionHeight.Text));

                // The camera position is parsed leniently: a box holding the placeholder or any
                // non-integer text becomes null in the geometry instead of stopping the update.
                bool isValidInputHeight = int.TryParse(txtBxHeight.Text, out var inputHeight);
                bool isValidInputDistance = int.TryParse(txtBxDistance.Text, out var inputDistance);
                bool isValidInputAngle = int.TryParse(txtBxAngle.Text, out var inputAngle);

                // Inch is the screen diagonal, with the physical size taken as millimetres (25.4
                // per inch). For example, 527 x 296 gives 20.75 and 11.65 inches, and the square
                // root of 430.5 + 135.8 is about 23.8. CalibrationArea always comes from the
                // default geometry, never from the boxes.
                DisplayCameraPositionGeometry displayCameraPositionGeometry = new DisplayCameraPositionGeometry()
                {
                    CalibrationArea = displayGeometryListEventArgs.DisplayGeometryProperties
                        .DisplaySettingsList[index].DefaultGeometry.CalibrationArea,
                    PhysicalSize = size,
                    Resolution = resolution,
                    Height = isValidInputHeight ? inputHeight : (int?) null,
                    Depth = isValidInputDistance ? inputDistance : (int?) null,
                    Angle = isValidInputAngle ? inputAngle : (int?) null,
                    Inch = Sqrt((size.Width / 25.4) * (size.Width / 25.4) + (size.Height / 25.4) * (size.Height / 25.4))
                };

                Instance_DisplayGeometryChanged(displayCameraPositionGeometry);
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }

        /// <summary>
        /// Marks the Space key as handled so it never reaches the box. ValidateInteger_CallBack
        /// checks the characters typed.
        /// </summary>
        private void ValidateSpace_CallBack(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        /// <summary>
        /// A new Regex is built on every keystroke. Only the newly typed text is matched, not the
        /// whole resulting box content.
        /// </summary>
        private void ValidateInteger_CallBack(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                Strings.regex_allow_integers_only);
            // Setting Handled to true rejects the typed text. Input that matches
            // Strings.regex_allow_integers_only passes through.
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Runs only on user changes, because every programmatic rebuild detaches it. It turns the
        /// item text back into a number and sends it as the new sampling rate.
        /// </summary>
        private void ComboBoxSamplingRate_SelectionChangedCallback(object sender,
            SelectionChangedEventArgs selectionChangedEventArgs)
        {
            try
            {
                // Removing the border undoes the highlight that EnableSamplingRate(true) applies
                // after a limited-bandwidth event.
                comboBoxSamplingRate.BorderThickness = new Thickness(0);

                ComboBoxItem comboBoxItem = comboBoxSamplingRate.SelectedItem as ComboBoxItem;
                // "60 Hz" splits to "60", which gives 60. With no selected item,
                // Convert.ToString(null) returns an empty string, Convert.ToInt32 then throws, and
                // the error is reported instead of a rate being sent.
                string sRate = Convert.ToString(comboBoxItem?.Content).Split(' ')[0];
                int samplingRate = Convert.ToInt32(sRate);

                SamplingRateEventArgs samplingRateEventArgs = new SamplingRateEventArgs
                {
                    SamplingRate = samplingRate
                };

                RaiseSamplingRateNativeUserEvent(samplingRateEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }

        /// <summary>
        /// Sends the chosen position in the display list. If there is no selection, SelectedIndex
        /// is -1 and that value is forwarded unchanged.
        /// </summary>
        private void ComboBoxDisplayCalibrationIndex_SelectionChangedCallback(object sender,
            SelectionChangedEventArgs selectionChangedEventArgs)
        {
            try
            {
                DisplayIndexEventArgs displayIndexEventArgs = new DisplayIndexEventArgs
                {
                    Index = comboBoxDisplayCalibrationIndex.SelectedIndex
                };

                RaiseDisplayCalibrationNativeUserEvent(displayIndexEventArgs);
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked. Checking copies seven default values (resolution,
        /// physical size, height, depth, angle) into the stored CustomGeometry. Unchecking leaves
        /// the custom values as they are. Both cases then refresh the boxes and send the resulting
        /// geometry.
        /// </summary>
        private void UseDefaultSetting_CheckedCallback(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = displayGeometryListEventArgs.DisplayGeometryProperties.DisplayIndex;

                // The copy writes into the entry held in displayGeometryListEventArgs, so later
                // reads of that entry, such as the next refresh, see the default values.
                if (checkBoxUseDefaultSetting.IsChecked.Value)
                {
                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .Resolution.Width =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .Resolution.Width;
                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .Resolution.Height =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .Resolution.Height;

                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .PhysicalSize.Width =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .PhysicalSize.Width;
                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .PhysicalSize.Height =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .PhysicalSize.Height;

                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .Height =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .Height;
                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .Depth =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .Depth;
                    displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].CustomGeometry
                        .Angle =
                        displayGeometryListEventArgs.DisplayGeometryProperties.DisplaySettingsList[index].DefaultGeometry
                            .Angle;
                }

                // Refreshes the boxes and their enabled state for the current checkbox value
                // before they are read back below. The resolution boxes show DisplayProperties
                // rather than the values just copied.
                UpdateDisplayGeometryTextContent(displayGeometryListEventArgs.DisplayGeometryProperties
                    .DisplaySettingsList[index]);

                // All seven boxes are read back with Convert.ToInt32, so a box holding the
                // placeholder or other non-integer text throws. The geometry is then not sent,
                // unlike the lenient parsing in DisplayGeometry_TextChangedCallback.
                System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt32(txtBxPhysicalSizeWidth.Text),
                    Convert.ToInt32(txtBxPhysicalSizeHeight.Text));

                System.Drawing.Size resolution = new System.Drawing.Size(Convert.ToInt32(txtBxResolutionWidth.Text),
                    Convert.ToInt32(txtBxResolutionHeight.Text));

                // Built the same way as in DisplayGeometry_TextChangedCallback, including the same
                // diagonal-in-inches formula and the default CalibrationArea. Height, depth and
                // angle here are always filled in, never null.
                DisplayCameraPositionGeometry displayCameraPositionGeometry = new DisplayCameraPositionGeometry()
                {
                    CalibrationArea = displayGeometryListEventArgs.DisplayGeometryProperties
                        .DisplaySettingsList[index].DefaultGeometry.CalibrationArea,
                    Resolution = resolution,
                    PhysicalSize = size,
                    Height = Convert.ToInt32(txtBxHeight.Text),
                    Depth = Convert.ToInt32(txtBxDistance.Text),
                    Angle = Convert.ToInt32(txtBxAngle.Text),
                    Inch = Sqrt((size.Width / 25.4) * (size.Width / 25.4) + (size.Height / 25.4) * (size.Height / 25.4))
                };

                Instance_DisplayGeometryChanged(displayCameraPositionGeometry);
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }
    }
}
