using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Win32;
using TalnoLia.API;
using TalnoLia.Events;
using TalnoLia.Helper;
using TalnoLia.OperationSystem;

namespace TalnoLia.DataContainer
{
    /// <summary>
    /// Singleton hub: the OS listeners, the pages and ELRuntimeApiHandler hand their data in
    /// through the callbacks, and the pages listen to its events. The user's choices are kept in
    /// the settings.
    /// </summary>
    public class SystemContainer
    {
        #region static members

        private static readonly object SystemContainerLock = new object();
        private static SystemContainer _instance = null;

        /// <summary>
        /// Searched under HKLM in both registry views.
        /// </summary>
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string InstallLocationValueName = "InstallLocation";
        private const string UpdaterFileName = "TeldeVo.Gui.exe";
        private const string UpdaterCheckArguments = "--check --app server";
        private const string InstalledVersionPrefix = "[INFO] Installed Version: ";
        private const string LatestVersionPrefix = "[INFO] Latest Version: ";
        private const string ExitCodePrefix = "[INFO] Exit Code: ";
        private const string ErrorPrefix = "[ERROR] ";
        /// <summary>
        /// Compared as a string with the parsed exit code, so "01" or " 1" would not count.
        /// </summary>
        private const string UpdateAvailableExitCode = "1";
        /// <summary>
        /// Matched anywhere in the product type, ignoring case.
        /// </summary>
        private const string LiteProductType = "Lite";

        #endregion

        #region events

        private event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void RaiseExceptionEvent(Exception e)
        {
            ExceptionEventArgs args = new ExceptionEventArgs { Exc = e, Method = HelperFunctions.GetMethodName() };
            ExceptionDetected?.Invoke(this, args);
        }

        public event EventHandler<DisplayGeometryListEventArgs> DisplayChangeDetected;
        public event EventHandler<DeviceInformationEventArgs> DeviceInformationChangeDetected;
        public event EventHandler<CalibrationStateEventArgs> CalibrationStateChangeDetected;
        public event EventHandler<CalibrationProcessEventArgs> CalibrationProcessChangeDetected;
        public event EventHandler<TrackingStateEventArgs> TrackingStateChangeDetected;
        public event EventHandler<LimitedBandwidthEventArgs> LimitedBandwidthDetected;
        public event EventHandler<SoftwareUpdateEventArgs> SoftwareUpdateAvailable;
        public event EventHandler<UDPConnectionNativeUserEvent> UDPConnectionSettingsChangeEvent;
        public event EventHandler<ClientConnectionEventArgs> ClientConnectionSettingsChangeDetected;
        public event EventHandler<RawKeyEventArgs> KeyDownESCEvent;
        public event EventHandler<HeadSampleEventArgs> LimitedHeadSampleEvent;
        public event EventHandler<EyeImageEventArgs> EyeImageChangeDetected;

        #endregion

        /// <summary>
        /// Guards the display lists, the device information and the sample throttle. Events are
        /// raised only after the lock is left, so a slow page handler never holds up the other
        /// threads' callbacks.
        /// </summary>
        private readonly object stateLock = new object();
        /// <summary>
        /// Null until DisplayListener's first report. Whether it is null tells Init from later
        /// display changes.
        /// </summary>
        private List<DisplayCore> displayList = null;
        /// <summary>
        /// The lists last built; every query reads from them. Null until the first build.
        /// </summary>
        private DisplayGeometryListEventArgs displayGeometry = null;
        private DeviceInformationEventArgs deviceInformation = null;
        private SoftwareUpdateEventArgs softwareUpdate = null;
        /// <summary>
        /// Stopwatch ticks of the last sample passed on. Starting at 0 lets the first sample
        /// through.
        /// </summary>
        private long lastLimitedHeadSample = 0;

        public static SystemContainer Instance
        {
            get
            {
                lock (SystemContainerLock)
                {
                    return _instance ?? (_instance = new SystemContainer());
                }
            }
        }

        public SystemContainer()
        {
            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
        }

        #region triggers

        /// <summary>
        /// Creates DisplayListener, whose first report raises Init. As the start's last trigger it
        /// also starts the updater's check, once every page listens.
        /// </summary>
        public void DisplayInformationTrigger()
        {
            DisplayListener.Instance.Create();
            // Run off the calling thread, since the registry search and the wait for the updater
            // can take long.
            Task.Run(new Action(CheckSoftwareUpdate));
        }

        public void UDPConnectionTrigger()
        {
            RaiseStoredUDPConnection(UDPCommunicationEventTag.Init);
        }

        public void DeviceInformationTrigger()
        {
            // The answer comes back later through DeviceEventCallback, not as this call's result.
            ELRuntimeApiHandler.Instance.RequestDeviceInformation();
        }

        private void RaiseStoredUDPConnection(UDPCommunicationEventTag tag)
        {
            UDPConnectionNativeUserEvent e = new UDPConnectionNativeUserEvent
            {
                Tag = tag,
                ListenIP = Properties.Settings.Default.ListenIPAddress,
                ListenPort = Properties.Settings.Default.ListenPort,
                SendIP = Properties.Settings.Default.SendIPAddress,
                SendPort = Properties.Settings.Default.SendPort
            };
            // The runtime gets the settings before the pages hear of them.
            ELRuntimeApiHandler.Instance.SetUDPConnection(e);
            UDPConnectionSettingsChangeEvent?.Invoke(this, e);
        }

        #endregion

        #region callbacks of the OS listeners and the pages

        public void DisplayNativEventCallback(object sender, DisplayNativeEventArgs e)
        {
            try
            {
                DisplayGeometryListEventArgs args;
                lock (stateLock)
                {
                    DisplayChangeEventTag tag = displayList == null ? DisplayChangeEventTag.Init : DisplayChangeEventTag.Display;
                    displayList = e.DisplayList;
                    args = BuildDisplayGeometry(tag);
                }
                DisplayChangeDetected?.Invoke(this, args);
                // Runs after the lock is left. It reads the lists just built.
                HandCurrentGeometryToRuntime();
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        public void USBNativeEventCallback(object sender, USBConnectionEventArgs e)
        {
            if (e.IsConnection)
            {
                ELRuntimeApiHandler.Instance.InitDevice(e.vendorId, e.productId);
            }
            else
            {
                ELRuntimeApiHandler.Instance.DeinitDevice();
            }
        }

        public void KeyESCNativeEventCallback(object sender, RawKeyEventArgs e)
        {
            KeyDownESCEvent?.Invoke(this, e);
        }

        /// <summary>
        /// An index outside the display list is ignored.
        /// </summary>
        public void DisplayIndexNativeUserEventCallback(object sender, DisplayIndexEventArgs e)
        {
            try
            {
                DisplayGeometryListEventArgs args;
                lock (stateLock)
                {
                    // An out-of-range index changes nothing: no save, no event, no runtime call.
                    if (displayList == null || e.Index < 0 || e.Index >= displayList.Count)
                    {
                        return;
                    }
                    // Stored by name, so the choice survives displays being reordered or added.
                    Properties.Settings.Default.DisplayName = displayList[e.Index].Name;
                    Properties.Settings.Default.Save();
                    args = BuildDisplayGeometry(DisplayChangeEventTag.Index);
                }
                DisplayChangeDetected?.Invoke(this, args);
                HandCurrentGeometryToRuntime();
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        public void SamplingRateNativeUserEventCallback(object sender, SamplingRateEventArgs e)
        {
            // Stored only. WriteEEPROM reads it later through GetCurrentSampingRate.
            Properties.Settings.Default.SamplingRate = e.SamplingRate;
            Properties.Settings.Default.Save();
        }

        public void CalibrationMethodNativeUserEventCallback(object sender, CalibrationMethodEventArgs e)
        {
            Properties.Settings.Default.CalibrationMethod = e.CalibrationMethod;
            Properties.Settings.Default.Save();
            // Unlike the sampling rate, the method goes to the runtime at once.
            ELRuntimeApiHandler.Instance.SetCalibrationMethod(e.CalibrationMethod);
        }

        /// <summary>
        /// The user's geometry for the calibration display: stored and handed to the runtime, not
        /// raised back.
        /// </summary>
        public void DisplayGeometryNativeUserEventCallback(object sender, DisplayCameraPositionGeometry e)
        {
            try
            {
                lock (stateLock)
                {
                    // Needs a built display list. Before the first display report displayGeometry
                    // is null, and the exception ends in RaiseExceptionEvent.
                    DisplayGeometry current = displayGeometry.DisplayGeometryProperties.DisplaySettingsList[displayGeometry.DisplayGeometryProperties.DisplayIndex];
                    StoreCustomGeometry(current.DisplayProperties, e, Owner.Local);
                    // Rebuilt so displayGeometry holds the new geometry for
                    // HandCurrentGeometryToRuntime. The result is not raised, since the change
                    // came from the pages.
                    BuildDisplayGeometry(DisplayChangeEventTag.Geometry);
                }
                HandCurrentGeometryToRuntime();
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        public void UDPConnectionNativeUserEventCallback(object sender, UDPConnectionNativeUserEvent e)
        {
            Properties.Settings.Default.ListenIPAddress = e.ListenIP;
            Properties.Settings.Default.ListenPort = e.ListenPort;
            Properties.Settings.Default.SendIPAddress = e.SendIP;
            Properties.Settings.Default.SendPort = e.SendPort;
            Properties.Settings.Default.Save();
            ELRuntimeApiHandler.Instance.SetUDPConnection(e);
            // Set after the runtime call, so the pages always see Change whatever tag came in.
            e.Tag = UDPCommunicationEventTag.Change;
            UDPConnectionSettingsChangeEvent?.Invoke(this, e);
        }

        public void DisconnectClientNativeUserEventCallback(object sender, DisconnectClientEventArgs e)
        {
            ELRuntimeApiHandler.Instance.DisconnectClient(e.ClientID);
        }

        #endregion

        #region callbacks of the runtime handler

        /// <summary>
        /// The user's stored calibration method and sampling rate become the planned ones where the
        /// device offers them; the method is handed to the runtime.
        /// </summary>
        public void DeviceInformationNativeEventCallback(object sender, DeviceInformationEventArgs e)
        {
            try
            {
                // -1 when the stored method is not offered; the device's default then stays the
                // planned one.
                int methodIndex = e.CalibrationMethodList.IndexOf(Properties.Settings.Default.CalibrationMethod);
                if (methodIndex >= 0)
                {
                    e.CalibrationMethod = e.CalibrationMethodList[methodIndex];
                    e.CalibrationMethodIndex = methodIndex;
                }
                int rateIndex = e.SamplingRateList.IndexOf(Properties.Settings.Default.SamplingRate);
                if (rateIndex >= 0)
                {
                    e.SamplingRate = e.SamplingRateList[rateIndex];
                    e.SamplingRateIndex = rateIndex;
                }
                DisplayGeometryListEventArgs args = null;
                lock (stateLock)
                {
                    // Stored before the rebuild, because GetDefaultGeometry reads
                    // deviceInformation for the tracker placement.
                    deviceInformation = e;
                    if (displayList != null)
                    {
                        args = BuildDisplayGeometry(DisplayChangeEventTag.Runtime);
                    }
                }
                // Device information is raised before the display change that depends on it.
                DeviceInformationChangeDetected?.Invoke(this, e);
                if (args != null)
                {
                    // The pages get the device's default geometry.
                    DisplayChangeDetected?.Invoke(this, args);
                    if (e.InitializedDevice)
                    {
                        // The device's placement changes the default geometry the runtime works with.
                        HandCurrentGeometryToRuntime();
                    }
                }
                // Sent only when the stored method is offered and a device is up; otherwise the
                // runtime keeps its own default.
                if (methodIndex >= 0 && e.InitializedDevice)
                {
                    ELRuntimeApiHandler.Instance.SetCalibrationMethod(e.CalibrationMethod);
                }
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        /// <summary>
        /// The runtime's setup of a display (found by name, else the calibration display) becomes
        /// that display's stored geometry; raised with Runtime.
        /// </summary>
        public void ScreenConfigNativeEventCallback(object sender, DisplaySetupEventArgs e)
        {
            try
            {
                DisplayGeometryListEventArgs args;
                lock (stateLock)
                {
                    // Runtime setups that come before the first display report are dropped.
                    if (displayGeometry == null)
                    {
                        return;
                    }
                    DisplayGeometryProperties properties = displayGeometry.DisplayGeometryProperties;
                    // A name the display list doesn't know falls back to the calibration display.
                    DisplayGeometry display = properties.DisplaySettingsList.Find(d => d.DisplayProperties.Name == e.Name) ?? properties.DisplaySettingsList[properties.DisplayIndex];
                    DisplayCameraPositionGeometry geometry = new DisplayCameraPositionGeometry
                    {
                        CalibrationArea = display.DefaultGeometry.CalibrationArea,
                        Resolution = e.Resolution,
                        PhysicalSize = e.PhysicalSize,
                        Height = ELRuntimeApiHandler.ValidOrNull(e.mmTrackerBelowScreen),
                        Depth = ELRuntimeApiHandler.ValidOrNull(e.mmTrackerInFrontOfScreen),
                        Angle = display.CustomGeometry.Angle,
                        Inch = Math.Sqrt(e.PhysicalSize.Width * e.PhysicalSize.Width + e.PhysicalSize.Height * e.PhysicalSize.Height) / 25.4
                    };
                    // The remote flag becomes the owner; SetScreenConfig turns Owner.Remote back
                    // into isRemote.
                    StoreCustomGeometry(display.DisplayProperties, geometry, e.isRemote ? Owner.Remote : Owner.Local);
                    // Not handed back to the runtime, which sent this setup.
                    args = BuildDisplayGeometry(e.Tag);
                }
                DisplayChangeDetected?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        public void TrackingStateNativeEventCallback(object sender, TrackingStateEventArgs e)
        {
            TrackingStateChangeDetected?.Invoke(this, e);
        }

        public void CalibrationStateNativeEventCallback(object sender, CalibrationStateEventArgs e)
        {
            CalibrationStateChangeDetected?.Invoke(this, e);
        }

        public void CalibrationProcessNativeEventCallback(object sender, CalibrationProcessEventArgs e)
        {
            CalibrationProcessChangeDetected?.Invoke(this, e);
        }

        public void ClientConnectionNativeEventCallback(object sender, ClientConnectionEventArgs e)
        {
            ClientConnectionSettingsChangeDetected?.Invoke(this, e);
        }

        public void LimitedBandwidthNativeEventCallback(object sender, LimitedBandwidthEventArgs e)
        {
            LimitedBandwidthDetected?.Invoke(this, e);
        }

        public void EyeImageNativeEventCallback(object sender, EyeImageEventArgs e)
        {
            EyeImageChangeDetected?.Invoke(this, e);
        }

        /// <summary>
        /// Passes on at most 30 samples a second, a rate the pages can draw.
        /// </summary>
        public void HeadSampleNativeEventCallback(object sender, HeadSampleEventArgs e)
        {
            // Timestamp taken before the lock, so waiting for the lock does not count toward the
            // interval.
            long now = Stopwatch.GetTimestamp();
            lock (stateLock)
            {
                // Frequency / 30 is about 33.3 ms of ticks. At 250 samples a second, about one in
                // nine passes.
                if (now - lastLimitedHeadSample < Stopwatch.Frequency / 30)
                {
                    return;
                }
                lastLimitedHeadSample = now;
            }
            LimitedHeadSampleEvent?.Invoke(this, e);
        }

        #endregion

        #region queries

        /// <summary>
        /// Null until the first build; every query below then gives default values.
        /// </summary>
        private DisplayGeometryProperties Displays => displayGeometry?.DisplayGeometryProperties;

        public Display GetPrimaryRealDisplay() => Displays == null ? default : Displays.DisplaySettingsList[Displays.DisplayPrimaryIndex].DisplayProperties;

        /// <summary>
        /// The calibration display.
        /// </summary>
        public Display GetCurrentRealDisplay() => Displays == null ? default : Displays.DisplaySettingsList[Displays.DisplayIndex].DisplayProperties;

        public DisplayDpi GetPrimaryRealDisplayDpi()
        {
            DisplayDpiGeometryProperties dpi = displayGeometry?.DisplayDpiGeometryProperties;
            return dpi == null ? default : dpi.DisplayDpiSettingsList[dpi.DisplayPrimaryIndex].DisplayProperties;
        }

        public DisplayDpi GetCurrentRealDisplayDpi()
        {
            DisplayDpiGeometryProperties dpi = displayGeometry?.DisplayDpiGeometryProperties;
            return dpi == null ? default : dpi.DisplayDpiSettingsList[dpi.DisplayIndex].DisplayProperties;
        }

        /// <summary>
        /// The camera geometry in use on the calibration display; unset values while no display or
        /// device is known.
        /// </summary>
        public DisplayCameraPositionGeometry GetCurrentGeometry() => Displays == null ? new DisplayCameraPositionGeometry() : Displays.DisplaySettingsList[Displays.DisplayIndex].CustomGeometry;

        /// <summary>
        /// The rate the user chose if the device offers it, else the device's default (0 while no
        /// device is known).
        /// </summary>
        public int GetCurrentSampingRate()
        {
            // Read once into a local, so a concurrent update can't change it between the check and
            // the use. It is read without the lock.
            DeviceInformationEventArgs device = deviceInformation;
            if (device == null)
            {
                return 0;
            }
            // The stored rate counts only if it is offered. Stored 500 with a list of 60, 120, 250
            // gives the device's default.
            return device.SamplingRateList.Contains(Properties.Settings.Default.SamplingRate) ? Properties.Settings.Default.SamplingRate : device.SamplingRateDefault;
        }

        public string GetSystemInfo() => Environment.OSVersion.VersionString;

        public string GetSoftwareVersionInfo() => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string GetCopyrightInfo() => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

        public List<ELRuntimeAPIDataStructures.UnlockedFeature> GetUnlockedFeatures() => ELRuntimeApiHandler.Instance.GetUnlockedFeatures();

        /// <summary>
        /// The last SoftwareUpdateAvailable payload, null if none.
        /// </summary>
        public SoftwareUpdateEventArgs GetSoftwareUpdateInfo() => softwareUpdate;

        /// <summary>
        /// Stored settings back to their defaults, handed to the runtime, then Reset and Loaded
        /// raised and the device information asked again, so the pages reload.
        /// </summary>
        public void ResetSettings()
        {
            try
            {
                // With the stored display name and geometries gone, the rebuild uses the primary
                // display and the default geometries.
                Properties.Settings.Default.Reset();
                DisplayGeometryListEventArgs args = null;
                lock (stateLock)
                {
                    if (displayList != null)
                    {
                        args = BuildDisplayGeometry(DisplayChangeEventTag.Reset);
                    }
                }
                if (args != null)
                {
                    DisplayChangeDetected?.Invoke(this, args);
                    HandCurrentGeometryToRuntime();
                }
                // Loaded tells the pages that the stored values were reloaded, not changed by the
                // user.
                RaiseStoredUDPConnection(UDPCommunicationEventTag.Loaded);
                DeviceInformationEventArgs device = deviceInformation;
                if (device != null && device.InitializedDevice)
                {
                    // The stored method was reset too, so the runtime gets the device's default.
                    ELRuntimeApiHandler.Instance.SetCalibrationMethod(device.CalibrationMethodDefault);
                }
                // Asks again, so DeviceInformationChangeDetected fires with the reset planned
                // values.
                ELRuntimeApiHandler.Instance.RequestDeviceInformation();
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        #endregion

        #region display geometry

        /// <summary>
        /// Rebuilds the display lists from the screens, the device and the stored choices. Called
        /// under stateLock.
        /// </summary>
        private DisplayGeometryListEventArgs BuildDisplayGeometry(DisplayChangeEventTag tag)
        {
            DisplayGeometryProperties properties = new DisplayGeometryProperties { Tag = tag };
            DisplayDpiGeometryProperties dpi = new DisplayDpiGeometryProperties { Tag = tag };
            // Read once per build; stored geometries are matched to displays by name.
            List<DisplayGeometry> stored = LoadCustomGeometries();
            for (int i = 0; i < displayList.Count; i++)
            {
                DisplayCore d = displayList[i];
                DisplayGeometry custom = stored.Find(g => g.DisplayProperties.Name == d.Name);
                properties.DisplaySettingsList.Add(new DisplayGeometry
                {
                    DisplayProperties = new Display { Bpp = d.Bpp, Bounds = d.Bounds, Name = d.Name, Primary = d.Primary, WorkingArea = d.WorkingArea, PhysicalSize = d.PhysicalSize, DiagonalInch = d.DiagonalInch, Resolution = d.Resolution },
                    DefaultGeometry = GetDefaultGeometry(d),
                    CustomGeometry = custom?.CustomGeometry ?? GetDefaultGeometry(d),
                    Tag = custom?.Tag ?? Owner.Local
                });
                dpi.DisplayDpiSettingsList.Add(new DisplayDpiGeometry { DisplayName = d.Name, DisplayProperties = new DisplayDpi { Dpi = d.Dpi, DpiScale = d.DpiScale } });
                if (d.Primary)
                {
                    // If more than one display is marked primary, the last one wins.
                    properties.DisplayPrimaryIndex = dpi.DisplayPrimaryIndex = i;
                }
            }
            int index = displayList.FindIndex(d => d.Name == Properties.Settings.Default.DisplayName);
            // A stored name that no current display has falls back to the primary display.
            properties.DisplayIndex = dpi.DisplayIndex = index >= 0 ? index : properties.DisplayPrimaryIndex;
            // Replaces the current lists; readers outside the lock see either the old lists or the
            // new ones.
            displayGeometry = new DisplayGeometryListEventArgs { DisplayGeometryProperties = properties, DisplayDpiGeometryProperties = dpi };
            return displayGeometry;
        }

        /// <summary>
        /// The display with the device's own tracker placement, else the tracker model's default
        /// (Lite if the product type names it); unset while no device is known.
        /// </summary>
        private DisplayCameraPositionGeometry GetDefaultGeometry(DisplayCore d)
        {
            DeviceInformationEventArgs device = deviceInformation;
            DisplayCameraPositionGeometry geometry = new DisplayCameraPositionGeometry
            {
                CalibrationArea = new Rectangle(Point.Empty, d.Resolution),
                Resolution = d.Resolution,
                PhysicalSize = d.PhysicalSize,
                Inch = d.DiagonalInch
            };
            if (device != null && device.InitializedDevice)
            {
                // A null product type counts as not Lite.
                bool lite = device.ProductType != null && device.ProductType.IndexOf(LiteProductType, StringComparison.OrdinalIgnoreCase) >= 0;
                // Each value of the device's own placement wins, field by field, over the model's
                // default.
                geometry.Height = device.mmBelowScreen ?? (lite ? Settings.DefaultGeometrySettingsLite.mmBelowScreen : Settings.DefaultGeometrySettingsLogicOne.mmBelowScreen);
                geometry.Depth = device.mmInfrontScreen ?? (lite ? Settings.DefaultGeometrySettingsLite.mmInfrontScreen : Settings.DefaultGeometrySettingsLogicOne.mmInfrontScreen);
                geometry.Angle = device.degAngle ?? (lite ? Settings.DefaultGeometrySettingsLite.degAngle : Settings.DefaultGeometrySettingsLogicOne.degAngle);
            }
            return geometry;
        }

        private static List<DisplayGeometry> LoadCustomGeometries()
        {
            string xml = Properties.Settings.Default.CustomGeometries;
            // An empty setting gives an empty list. Malformed XML throws from Deserialize to the
            // caller's catch.
            return string.IsNullOrEmpty(xml) ? new List<DisplayGeometry>() : (List<DisplayGeometry>)new XmlSerializer(typeof(List<DisplayGeometry>)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Stores a display's own geometry in the settings, in place of the one stored before.
        /// </summary>
        private static void StoreCustomGeometry(Display display, DisplayCameraPositionGeometry geometry, Owner owner)
        {
            List<DisplayGeometry> stored = LoadCustomGeometries();
            // Removing by name first keeps one stored entry per display.
            stored.RemoveAll(g => g.DisplayProperties.Name == display.Name);
            stored.Add(new DisplayGeometry { DisplayProperties = display, CustomGeometry = geometry, Tag = owner });
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(List<DisplayGeometry>)).Serialize(writer, stored);
            Properties.Settings.Default.CustomGeometries = writer.ToString();
            Properties.Settings.Default.Save();
        }

        private void HandCurrentGeometryToRuntime()
        {
            DisplayGeometryProperties properties = Displays;
            // Callers run this only after a build, so Displays is set. It targets the calibration
            // display.
            ELRuntimeApiHandler.Instance.SetScreenConfig(properties.DisplaySettingsList[properties.DisplayIndex]);
        }

        #endregion

        #region software update

        /// <summary>
        /// The updater's exe, found under the Uninstall keys by its install location; null when
        /// not found or the registry cannot be read.
        /// </summary>
        public static string FindUpdaterInUninstall()
        {
            try
            {
                // The 64-bit view is searched first, then the 32-bit one.
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey uninstallKey = baseKey.OpenSubKey(UninstallKeyPath))
                    {
                        // A missing Uninstall key yields no names rather than throwing.
                        foreach (string name in uninstallKey?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey appKey = uninstallKey.OpenSubKey(name))
                            {
                                string location = appKey?.GetValue(InstallLocationValueName) as string;
                                // The first entry whose install location holds the updater's exe
                                // wins.
                                if (!string.IsNullOrEmpty(location) && File.Exists(Path.Combine(location, UpdaterFileName)))
                                {
                                    return Path.Combine(location, UpdaterFileName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // no readable registry (e.g. not on Windows): no updater
            }
            return null;
        }

        /// <summary>
        /// Turns the lines the updater's check mode prints into a SoftwareUpdateEventArgs;
        /// updateFlag holds the exit code.
        /// </summary>
        public static SoftwareUpdateEventArgs ParseUpdaterCheck(IEnumerable<string> lines)
        {
            SoftwareUpdateEventArgs args = new SoftwareUpdateEventArgs();
            foreach (string line in lines)
            {
                // Prefixes are matched case-sensitively at the line's start. Other lines are
                // ignored, and a repeated prefix keeps its last value.
                if (line.StartsWith(InstalledVersionPrefix))
                    args.installedVersion = line.Substring(InstalledVersionPrefix.Length).Trim();
                else if (line.StartsWith(LatestVersionPrefix))
                    args.latestVersion = line.Substring(LatestVersionPrefix.Length).Trim();
                else if (line.StartsWith(ExitCodePrefix))
                    args.updateFlag = line.Substring(ExitCodePrefix.Length).Trim();
                else if (line.StartsWith(ErrorPrefix))
                    args.errorString = line.Substring(ErrorPrefix.Length).Trim();
            }
            return args;
        }

        /// <summary>
        /// Runs the updater's check mode and raises SoftwareUpdateAvailable when a newer release
        /// exists. No updater found: nothing is raised.
        /// </summary>
        private void CheckSoftwareUpdate()
        {
            try
            {
                string updater = FindUpdaterInUninstall();
                if (updater == null)
                {
                    return;
                }
                ProcessStartInfo psi = new ProcessStartInfo(updater, UpdaterCheckArguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                string output;
                using (Process process = Process.Start(psi))
                {
                    // Output is read to its end before waiting, so a full output pipe cannot leave
                    // the updater and this thread waiting on each other.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                // Splitting on both CR and LF and dropping empty entries leaves no blank lines
                // from CRLF output.
                SoftwareUpdateEventArgs args = ParseUpdaterCheck(output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                // Any other exit code, or none, raises nothing and leaves the last stored payload
                // as it was.
                if (args.updateFlag == UpdateAvailableExitCode)
                {
                    softwareUpdate = args;
                    SoftwareUpdateAvailable?.Invoke(this, args);
                }
            }
            catch (Exception ex)
            {
                RaiseExceptionEvent(ex);
            }
        }

        #endregion
    }
}
