using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using Xunit;
using static TalnoLia.API.ELRuntimeAPIDataStructures;

namespace Tests
{
    /// <summary>
    /// TalnoLia's jobs behind the device: ELRuntimeApiHandler's callbacks get what a runtime sends,
    /// the pages' entry points what the pages send; the tests check what SystemContainer raises,
    /// keeps and hands to the runtime. One collection: the singletons and settings are shared.
    /// </summary>
    [Collection("TalnoLia")]
    public class TalnoLiaTests
    {
        private const string D1 = @"\\.\DISPLAY1", D2 = @"\\.\DISPLAY2";
        private static SystemContainer SC => SystemContainer.Instance;
        private static ELRuntimeApiHandler Api => ELRuntimeApiHandler.Instance;
        /// <summary>
        /// Runtime marker for "no value", used for the missing placement in device info and for
        /// untracked eye base points.
        /// </summary>
        private static readonly double Invalid = ELRuntimeAPI.getELInvalidDouble();

        #region helpers

        /// <summary>
        /// Records every event raised while subscribed, in arrival order; disposing unsubscribes so
        /// the shared singletons keep no handler into later tests.
        /// </summary>
        private sealed class Recorder<T> : IDisposable
        {
            public readonly List<T> Items = new List<T>();
            private readonly Action<EventHandler<T>> remove;
            private readonly EventHandler<T> handler;

            public Recorder(Action<EventHandler<T>> add, Action<EventHandler<T>> remove)
            {
                // Handlers may be raised off the test thread, so Items is locked while adding.
                handler = (s, e) => { lock (Items) Items.Add(e); };
                this.remove = remove;
                add(handler);
            }

            public void Dispose() => remove(handler);
        }

        /// <summary>
        /// Joins the global Trace.Listeners on construction and leaves it on Dispose; WriteLine
        /// adds no newline, so lines compare by their text alone.
        /// </summary>
        private sealed class TraceLines : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public TraceLines() => Trace.Listeners.Add(this);
            public override void Write(string message) { lock (Lines) Lines.Add(message); }
            public override void WriteLine(string message) => Write(message);
            protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
        }

        private static Recorder<RuntimeAPICallEventArgs> RuntimeCalls() =>
            new Recorder<RuntimeAPICallEventArgs>(h => LoggingContainer.Instance.ELRuntimeCallDebugEvent += h, h => LoggingContainer.Instance.ELRuntimeCallDebugEvent -= h);

        /// <summary>
        /// One parameter list per call to the named runtime function, in call order.
        /// </summary>
        private static List<List<string>> Params(Recorder<RuntimeAPICallEventArgs> calls, string function) =>
            calls.Items.Where(c => c.Function == function).Select(c => c.Parameter).ToList();

        private static Recorder<DisplayGeometryListEventArgs> Displays(SystemContainer sc) =>
            new Recorder<DisplayGeometryListEventArgs>(h => sc.DisplayChangeDetected += h, h => sc.DisplayChangeDetected -= h);

        /// <summary>
        /// The second display is the primary one.
        /// </summary>
        private static DisplayNativeEventArgs Screens() => new DisplayNativeEventArgs
        {
            DisplayList = new List<DisplayCore>
            {
                new DisplayCore { Name = D1, Bounds = new Rectangle(0, 0, 2560, 1440), Resolution = new Size(2560, 1440), PhysicalSize = new Size(597, 336), DiagonalInch = 27, Dpi = 96, DpiScale = 1 },
                new DisplayCore { Name = D2, Primary = true, Bounds = new Rectangle(2560, 0, 1920, 1080), Resolution = new Size(1920, 1080), PhysicalSize = new Size(527, 296), DiagonalInch = 24, Dpi = 120, DpiScale = 1.25 }
            }
        };

        /// <summary>
        /// Offers rates 30/60/120 with default 60, and methods 0/5 with default 0; a null placement
        /// reports Invalid for all three placement values.
        /// </summary>
        private static ELRuntimeAPI.DeviceInfo Device(string productType = "LogicOne", double? placement = null) => new ELRuntimeAPI.DeviceInfo
        {
            productType = productType,
            calibrationMethods = new[] { 0, 5 },
            calibrationMethodDefault = 0,
            samplingRates = new[] { 30, 60, 120 },
            samplingRateDefault = 60,
            mmBelowScreen = placement ?? Invalid,
            mmInfrontScreen = placement ?? Invalid,
            degAngle = placement ?? Invalid
        };

        /// <summary>
        /// An eye counts as tracked when its base point has a depth of 600 and as lost when its
        /// depth is Invalid.
        /// </summary>
        private static HeadSample Sample(bool left, bool right) => new HeadSample
        {
            timestamp = Stopwatch.GetTimestamp(),
            left = new EyeSample { basePoint = new Point3d(-30, 0, left ? 600 : Invalid) },
            right = new EyeSample { basePoint = new Point3d(30, 0, right ? 600 : Invalid) }
        };

        #endregion

        [Theory]
        [InlineData(ELRuntimeAPI.DeviceState.Ready, DeviceInformationEventTag.Init)]
        [InlineData(ELRuntimeAPI.DeviceState.LicenseExpired, DeviceInformationEventTag.InitExpired)]
        [InlineData(ELRuntimeAPI.DeviceState.ServerOutdated, DeviceInformationEventTag.InitServerOutdated)]
        [InlineData(ELRuntimeAPI.DeviceState.LimitedBandwidth, DeviceInformationEventTag.InitLimitedBandwidth)]
        [InlineData(ELRuntimeAPI.DeviceState.Unlicensed, DeviceInformationEventTag.InitUnlicensed)]
        [InlineData(ELRuntimeAPI.DeviceState.NoDevice, DeviceInformationEventTag.Deinit)]
        public void DeviceEvent_RaisesDeviceInformationTaggedByState(ELRuntimeAPI.DeviceState state, DeviceInformationEventTag tag)
        {
            using var devices = new Recorder<DeviceInformationEventArgs>(h => SC.DeviceInformationChangeDetected += h, h => SC.DeviceInformationChangeDetected -= h);
            Api.DeviceEventCallback(state, Device());
            DeviceInformationEventArgs e = Assert.Single(devices.Items);
            Assert.Equal(tag, e.Tag);
            // NoDevice tags Deinit and clears InitializedDevice, yet the device's rate list is
            // still passed on.
            Assert.Equal(state != ELRuntimeAPI.DeviceState.NoDevice, e.InitializedDevice);
            Assert.Equal(new[] { 30, 60, 120 }, e.SamplingRateList);
        }

        [Fact]
        public void DeviceEvent_InvalidPlacementIsNull_StoredChoicesBecomePlannedAndMethodReachesRuntime()
        {
            // Clears stored choices that earlier tests on the shared singleton may have left.
            SC.ResetSettings();
            SC.SamplingRateNativeUserEventCallback(null, new SamplingRateEventArgs { SamplingRate = 120 });
            SC.CalibrationMethodNativeUserEventCallback(null, new CalibrationMethodEventArgs { CalibrationMethod = 5 });
            ELRuntimeAPI.DeviceInfo info = Device();
            // Only the depth is valid, so the below-screen value must come out null.
            info.mmInfrontScreen = 25;
            using var devices = new Recorder<DeviceInformationEventArgs>(h => SC.DeviceInformationChangeDetected += h, h => SC.DeviceInformationChangeDetected -= h);
            using var calls = RuntimeCalls();
            Api.DeviceEventCallback(ELRuntimeAPI.DeviceState.Ready, info);
            DeviceInformationEventArgs e = Assert.Single(devices.Items);
            Assert.Null(e.mmBelowScreen);
            Assert.Equal(25, e.mmInfrontScreen);
            // 120 is index 2 in {30, 60, 120}; method 5 is index 1 in {0, 5}.
            Assert.Equal((120, 2, 60), (e.SamplingRate, e.SamplingRateIndex, e.SamplingRateDefault));
            Assert.Equal((5, 1, 0), (e.CalibrationMethod, e.CalibrationMethodIndex, e.CalibrationMethodDefault));
            // A Ready device receives the stored calibration method.
            Assert.Equal(new[] { "5" }, Assert.Single(Params(calls, "setCalibrationMethod")));
        }

        [Theory]
        [InlineData(120, 120)] // offered by the device
        [InlineData(250, 60)]  // not offered: the device's default
        public void Tracking_StateRaised_StartTrackingGetsChosenRateElseDefault(int chosen, int expected)
        {
            SC.ResetSettings();
            // The device is reported before the rate is chosen, so the choice is checked against
            // the offered rates: 250 is not offered and falls back to 60.
            Api.DeviceEventCallback(ELRuntimeAPI.DeviceState.Ready, Device());
            SC.SamplingRateNativeUserEventCallback(null, new SamplingRateEventArgs { SamplingRate = chosen });
            using var states = new Recorder<TrackingStateEventArgs>(h => SC.TrackingStateChangeDetected += h, h => SC.TrackingStateChangeDetected -= h);
            using var calls = RuntimeCalls();
            Api.TrackingStateCallback(new ELRuntimeAPI.TrackingStateInfo { mode = 2, nearWorkingDistance = 450 });
            Api.StartTracking(SC.GetCurrentSampingRate()); // as MainWindow's tracking toggle
            Assert.Equal(2, Assert.Single(states.Items).Info.mode);
            Assert.Equal(new[] { expected.ToString() }, Assert.Single(Params(calls, "startTracking")));
        }

        [Fact]
        public void HeadSamples_GazeOverlayFeedPassesAtDrawableRate()
        {
            using var samples = new Recorder<HeadSampleEventArgs>(h => SC.LimitedHeadSampleEvent += h, h => SC.LimitedHeadSampleEvent -= h);
            // The feed is rate-limited: the second sample sent right away is dropped, while one
            // sent 50 ms later passes.
            Thread.Sleep(50); // past a sample an earlier test passed
            Api.HeadSampleCallback(Sample(true, true));
            Api.HeadSampleCallback(Sample(true, true));
            Assert.Single(samples.Items);
            Thread.Sleep(50);
            Api.HeadSampleCallback(Sample(true, false));
            Assert.Equal(2, samples.Items.Count);
            Assert.Equal((true, false), (samples.Items[1].TrackingLeftBase, samples.Items[1].TrackingRightBase));
        }

        [Fact]
        public void Calibration_ProcessRaised_EscapeRaised_StateCarriesCalibrationDisplay()
        {
            SC.ResetSettings();
            SC.DisplayNativEventCallback(null, Screens());
            // Picks D1, so the calibration display is not the primary D2.
            SC.DisplayIndexNativeUserEventCallback(null, new DisplayIndexEventArgs { Index = 0 });
            using var process = new Recorder<CalibrationProcessEventArgs>(h => SC.CalibrationProcessChangeDetected += h, h => SC.CalibrationProcessChangeDetected -= h);
            using var states = new Recorder<CalibrationStateEventArgs>(h => SC.CalibrationStateChangeDetected += h, h => SC.CalibrationStateChangeDetected -= h);
            using var escape = new Recorder<RawKeyEventArgs>(h => SC.KeyDownESCEvent += h, h => SC.KeyDownESCEvent -= h);
            Api.CalibrationProcessCallback(CalibrationState.Start, 128, default);
            Api.CalibrationProcessCallback(CalibrationState.NextPoint, 0, new Point2d(100, 200));
            // 0x1B is the Escape virtual-key code.
            SC.KeyESCNativeEventCallback(null, new RawKeyEventArgs(0x1B, false));
            Api.CalibrationStateCallback(5, 9, 8);
            Assert.Equal(new[] { CalibrationState.Start, CalibrationState.NextPoint }, process.Items.Select(p => p.State));
            Assert.Equal((128, 200.0), (process.Items[0].bgGreylevel, process.Items[1].Point.y));
            Assert.Equal(0x1B, Assert.Single(escape.Items).VKCode);
            CalibrationStateEventArgs state = Assert.Single(states.Items);
            Assert.Equal((5, 9, 8), (state.CalibrationMethod, state.NumAcceptedPointsLeft, state.NumAcceptedPointsRight));
            Assert.Equal(D1, state.CalibrationDisplay.Name);
        }

        [Fact]
        public void Displays_InitThenDisplay_ChosenIndexKeptAndHandedToRuntime_OutOfRangeIgnored()
        {
            SC.ResetSettings();
            // A fresh instance, so the first display list raises Init; the singleton may already
            // hold a list.
            SystemContainer sc = new SystemContainer(); // no display list known yet
            using var shown = Displays(sc);
            using var calls = RuntimeCalls();
            sc.DisplayNativEventCallback(null, Screens());
            sc.DisplayIndexNativeUserEventCallback(null, new DisplayIndexEventArgs { Index = 0 });
            // Indexes 2 and -1 fall outside the two displays and raise nothing; the later display
            // report keeps index 0.
            sc.DisplayIndexNativeUserEventCallback(null, new DisplayIndexEventArgs { Index = 2 });
            sc.DisplayIndexNativeUserEventCallback(null, new DisplayIndexEventArgs { Index = -1 });
            sc.DisplayNativEventCallback(null, Screens());
            Assert.Equal(new[] { DisplayChangeEventTag.Init, DisplayChangeEventTag.Index, DisplayChangeEventTag.Display }, shown.Items.Select(e => e.DisplayGeometryProperties.Tag));
            Assert.Equal(new[] { 1, 0, 0 }, shown.Items.Select(e => e.DisplayGeometryProperties.DisplayIndex));
            Assert.All(shown.Items, e => Assert.Equal(1, e.DisplayGeometryProperties.DisplayPrimaryIndex));
            // The first parameter is the display name: D2 at Init because it is primary, then D1
            // after the index choice and after the new report.
            Assert.Equal(new[] { D2, D1, D1 }, Params(calls, "setScreenConfig").Select(p => p[0]));
        }

        /// <summary>
        /// Without a reported placement, each model has its own height/depth/angle defaults; a
        /// valid reported placement replaces all three.
        /// </summary>
        [Theory]
        [InlineData("Lite", null, -4.0, 22.0, 20.0)]
        [InlineData("LogicOne", null, -10.0, 40.0, 20.0)]
        [InlineData("LogicOne", 7.5, 7.5, 7.5, 7.5)] // the device's own placement
        public void DefaultGeometry_PerTrackerModelElseDevicePlacement(string productType, double? reported, double height, double depth, double angle)
        {
            SC.ResetSettings();
            SC.DisplayNativEventCallback(null, Screens());
            using var calls = RuntimeCalls();
            using var shown = Displays(SC);
            Api.DeviceEventCallback(ELRuntimeAPI.DeviceState.Ready, Device(productType, reported));
            DisplayCameraPositionGeometry g = SC.GetCurrentGeometry();
            Assert.Equal((height, depth, angle), (g.Height, g.Depth, g.Angle));
            DisplayGeometryProperties p = Assert.Single(shown.Items).DisplayGeometryProperties; // the pages get the device's defaults
            DisplayCameraPositionGeometry d = p.DisplaySettingsList[p.DisplayIndex].DefaultGeometry;
            Assert.Equal((DisplayChangeEventTag.Runtime, height, depth, angle), (p.Tag, d.Height, d.Depth, d.Angle));
            // The parameters from index 3 on are height, depth and angle.
            Assert.Equal(new[] { height, depth, angle }.Select(v => v.ToString()), Assert.Single(Params(calls, "setScreenConfig")).Skip(3));
        }

        [Fact]
        public void CustomGeometry_KeptAcrossNewDisplayReportAndHandedToRuntime()
        {
            SC.ResetSettings();
            SC.DisplayNativEventCallback(null, Screens());
            Api.DeviceEventCallback(ELRuntimeAPI.DeviceState.Ready, Device());
            using var calls = RuntimeCalls();
            using var shown = Displays(SC);
            // Resolution and physical size are those of D2, the current display.
            SC.DisplayGeometryNativeUserEventCallback(null, new DisplayCameraPositionGeometry { Resolution = new Size(1920, 1080), PhysicalSize = new Size(527, 296), Height = 12, Depth = 34, Angle = 5 });
            SC.DisplayNativEventCallback(null, Screens());
            DisplayGeometryProperties p = Assert.Single(shown.Items).DisplayGeometryProperties;
            DisplayGeometry current = p.DisplaySettingsList[p.DisplayIndex];
            Assert.Equal((12.0, 34.0, 5.0), (current.CustomGeometry.Height, current.CustomGeometry.Depth, current.CustomGeometry.Angle));
            Assert.Equal(-10, current.DefaultGeometry.Height);
            List<List<string>> configs = Params(calls, "setScreenConfig");
            // One config follows the custom geometry and one follows the new display report; both
            // carry the custom values, not the default of -10.
            Assert.Equal(2, configs.Count);
            Assert.All(configs, c => Assert.Equal(new[] { "12", "34", "5" }, c.Skip(3)));
        }

        [Fact]
        public void RuntimeScreenConfig_BecomesNamedDisplaysGeometry_RaisedAsRuntime()
        {
            SC.ResetSettings();
            SC.DisplayNativEventCallback(null, Screens()); // calibration display: the primary D2
            using var shown = Displays(SC);
            // The name chooses the entry, D1, even though the current display is D2; the Invalid
            // height and angle become null, and isRemote marks the entry Remote.
            Api.ScreenConfigCallback(new ELRuntimeAPI.ScreenConfig { name = D1, isRemote = true, resolution = new Point2i(3840, 2160), physicalSize = new Point2i(600, 340), mmTrackerInFrontOfScreen = 30, mmTrackerBelowScreen = Invalid, degAngle = Invalid });
            DisplayGeometryProperties p = Assert.Single(shown.Items).DisplayGeometryProperties;
            Assert.Equal(DisplayChangeEventTag.Runtime, p.Tag);
            DisplayGeometry d1 = p.DisplaySettingsList[0];
            Assert.Equal(Owner.Remote, d1.Tag);
            Assert.Equal(((double?)null, 30.0, new Size(3840, 2160)), (d1.CustomGeometry.Height, d1.CustomGeometry.Depth, d1.CustomGeometry.Resolution));
        }

        [Fact]
        public void UdpEndpoints_SavedAsChange_TriggerRaisesStored_ResetLoadsLoopbackDefaults()
        {
            SC.ResetSettings();
            using var udp = new Recorder<UDPConnectionNativeUserEvent>(h => SC.UDPConnectionSettingsChangeEvent += h, h => SC.UDPConnectionSettingsChangeEvent -= h);
            using var calls = RuntimeCalls();
            // Saving raises Change, the trigger re-raises the stored endpoints as Init, and a
            // reset raises Loaded with the loopback defaults 4444/5555.
            SC.UDPConnectionNativeUserEventCallback(null, new UDPConnectionNativeUserEvent { ListenIP = "127.0.0.2", ListenPort = 6001, SendIP = "127.0.0.2", SendPort = 6002 });
            SC.UDPConnectionTrigger();
            SC.ResetSettings();
            Assert.Equal(new[] { UDPCommunicationEventTag.Change, UDPCommunicationEventTag.Init, UDPCommunicationEventTag.Loaded }, udp.Items.Select(e => e.Tag));
            Assert.Equal(new[] { "127.0.0.2:6001 127.0.0.2:6002", "127.0.0.2:6001 127.0.0.2:6002", "127.0.0.1:4444 127.0.0.1:5555" },
                udp.Items.Select(e => $"{e.ListenIP}:{e.ListenPort} {e.SendIP}:{e.SendPort}"));
            // setUDPConnection's second parameter is the listen port.
            Assert.Equal(new[] { "6001", "6001", "4444" }, Params(calls, "setUDPConnection").Select(p => p[1]));
        }

        [Fact]
        public void Clients_ListRaised_DisconnectReachesRuntimeWithId()
        {
            using var clients = new Recorder<ClientConnectionEventArgs>(h => SC.ClientConnectionSettingsChangeDetected += h, h => SC.ClientConnectionSettingsChangeDetected -= h);
            using var calls = RuntimeCalls();
            Api.ClientStateCallback(new[] { new ELRuntimeAPI.ClientInfoExport { id = 3, name = "viewer" }, new ELRuntimeAPI.ClientInfoExport { id = 7, name = "remote", isElet = true } });
            // Disconnecting raises no client event; only the runtime's list does.
            SC.DisconnectClientNativeUserEventCallback(null, new DisconnectClientEventArgs { ClientID = 7 });
            ClientConnectionEventArgs e = Assert.Single(clients.Items);
            Assert.Equal(2, e.NumClients);
            Assert.Equal(new[] { 3, 7 }, e.ClientList.Select(c => c.id));
            Assert.Equal(new[] { "7" }, Assert.Single(Params(calls, "disconnectClient")));
        }

        [Fact]
        public void ChartCounters_CountFramerateRatiosAndLastDiff()
        {
            TalnoLia.Analysis.DataContainer chart = TalnoLia.Analysis.DataContainer.Instance;
            while (chart.GetFramerate() > 0) Thread.Sleep(50); // the one-second window empties
            int count = chart.GetCount();
            HeadSample late = Sample(false, false);
            // Frequency/100 ticks is 10 ms.
            late.timestamp -= Stopwatch.Frequency / 100; // taken 10 ms before it arrives
            Api.HeadSampleCallback(Sample(true, true));
            Api.HeadSampleCallback(Sample(true, false));
            Api.HeadSampleCallback(Sample(false, true));
            Api.HeadSampleCallback(late);
            Assert.Equal(4, chart.GetCount() - count);
            Assert.Equal(4, chart.GetFramerate());
            // Any eye: 3 of 4 samples gives 0.75; both eyes: 1 of 4 gives 0.25.
            Assert.Equal((0.75, 0.25), (chart.GetTrackingRatioAnyBase(), chart.GetTrackingRatioBothBase()));
            Assert.InRange(chart.GetLastDiff(), 10000, 1000000);
        }

        [Fact]
        public void UpdaterCheck_InfoAndErrorLinesBecomeSoftwareUpdate_NoRegistryNoUpdater()
        {
            // The trailing space after 1.3.0 is trimmed; the exit code becomes the update flag as
            // text.
            SoftwareUpdateEventArgs newer = SystemContainer.ParseUpdaterCheck(new[] { "[INFO] Installed Version: 1.2.0", "[INFO] Latest Version: 1.3.0 ", "[INFO] Exit Code: 1" });
            Assert.Equal(("1.2.0", "1.3.0", "1", null), (newer.installedVersion, newer.latestVersion, newer.updateFlag, newer.errorString));
            // The text after the ERROR prefix becomes the error, and no flag is set.
            SoftwareUpdateEventArgs failed = SystemContainer.ParseUpdaterCheck(new[] { "[ERROR] API通信エラー" });
            Assert.Equal(("API通信エラー", null), (failed.errorString, failed.updateFlag));
            // This machine has no updater registered in Uninstall.
            Assert.Null(SystemContainer.FindUpdaterInUninstall());
        }

        [Fact]
        public void UsbPlugInAndOut_InitAndDeinitReachRuntime()
        {
            using var calls = RuntimeCalls();
            SC.USBNativeEventCallback(null, new USBConnectionEventArgs { IsConnection = true, vendorId = 0x1234, productId = 0x5678 });
            SC.USBNativeEventCallback(null, new USBConnectionEventArgs { IsConnection = false });
            Assert.Equal(new[] { "init", "deinit" }, calls.Items.Select(c => c.Function));
            // Ids reach the runtime in decimal: 0x1234 is 4660 and 0x5678 is 22136.
            Assert.Equal(new[] { "4660", "22136" }, calls.Items[0].Parameter);
        }

        [Fact]
        public void Logging_RuntimeCallsBecomeLogLines()
        {
            using var trace = new TraceLines();
            Api.DisconnectClient(7);
            Api.StopTracking();
            // Each parameter is followed by ", ", and a call without parameters still logs "()".
            Assert.Contains(trace.Lines, l => l.EndsWith(": disconnectClient(7, )"));
            Assert.Contains(trace.Lines, l => l.EndsWith(": stopTracking()"));
        }

        [Fact]
        public void Logging_ExceptionLines_CallExceptionBlock_NoParameterBlockWithoutParameters()
        {
            using var trace = new TraceLines();
            using var exceptions = new Recorder<ExceptionEventArgs>(h => LoggingContainer.Instance.ExceptionDebugEvent += h, h => LoggingContainer.Instance.ExceptionDebugEvent -= h);
            LoggingContainer.Instance.ExceptionCallback(null, new ExceptionEventArgs { Exc = new Exception("boom"), Method = "Calibrate" });
            LoggingContainer.Instance.RuntimeAPICallCallback(null, new RuntimeAPICallEventArgs { Function = "startTracking", Parameter = new List<string> { "60" }, Exc = new Exception("gone") });
            LoggingContainer.Instance.RuntimeAPICallCallback(null, new RuntimeAPICallEventArgs { Function = "deinit" });
            Assert.Contains(trace.Lines, l => l.EndsWith(": Exception in Calibrate: boom"));
            // The call's exception is appended after the parameter block.
            Assert.Contains(trace.Lines, l => l.EndsWith(": startTracking(60, ) (exception: gone)"));
            // An event built without a parameter list logs the bare function name, with no
            // parentheses.
            Assert.Contains(trace.Lines, l => l.EndsWith(": deinit"));
            // ExceptionCallback raises ExceptionDebugEvent again with the same exception.
            Assert.Equal("boom", Assert.Single(exceptions.Items).Exc.Message);
        }
    }
}
