/*
 * Draws the left and right eye markers and a distance label from head-tracking samples that arrive
 * through SystemContainer events. Each event is moved onto the UI thread before it is handled.
 * CalcPosSize turns an eye's 3D base point into a normalized canvas position, from its angles
 * against the camera field of view, and a pixel width, from its distance within the working range.
 * DisplaySample fills in an untracked eye from the other eye or from the previous frame, and picks
 * visible, simulated or hidden from how long each eye has been untracked. It then keeps the pair
 * inside the control and writes to the XAML elements. The fields carry state from one sample to
 * the next, and samples only yield non-zero sizes after a tracking state with a non-negative mode
 * has arrived.
 */
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.Windows.Controls;
using Point2d = TalnoLia.API.ELRuntimeAPIDataStructures.Point2d;
using Point3d = TalnoLia.API.ELRuntimeAPIDataStructures.Point3d;
using EyeSample = TalnoLia.API.ELRuntimeAPIDataStructures.EyeSample;


namespace TalnoLia.UserControls
{
    /// <summary>
    /// Logika interakcji dla klasy TrackingMonitor.xaml
    /// </summary>
    public partial class TrackingMonitor : UserControl
    {
        #region Error-Handling

        /// <summary>
        /// Raised for every exception caught in the handlers below; the constructor subscribes the
        /// logging container's callback.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void HandleException(ExceptionEventArgs e)
        { this.ExceptionDetected?.Invoke(this, e); }

        /// <summary>
        /// Wraps the exception together with the name that HelperFunctions.GetMethodName returns,
        /// then raises ExceptionDetected.
        /// </summary>
        private void HandleException(Exception e)
        {
            ExceptionEventArgs ex_args = new ExceptionEventArgs()
            { Exc = e, Method = HelperFunctions.GetMethodName() };
            this.ExceptionDetected?.Invoke(this, ex_args);
        }

        #endregion Error-Handling

        /// <summary>
        /// Visible shows the eye's ellipse, Simulated shows its image instead, and Hidden shows
        /// neither; for the capture state only Hidden matters, as it hides the distance label.
        /// </summary>
        private enum EyeState
        {
            Visible = 0,
            Hidden = 1,
            Simulated = 2
        }

        // Members
        private Point2d lastLeftPos;
        /// <summary>
        /// The last displayed position and size of each eye, reused when that eye is untracked in a
        /// later sample.
        /// </summary>
        private double lastLeftSize = 0;
        /// <summary>
        /// Last time the left eye base was tracked; DisplaySample compares it against a 400 ms
        /// limit.
        /// </summary>
        private DateTime lastLeftTime;
        private Point2d lastRightPos;
        private double lastRightSize = 0;
        private DateTime lastRightTime;
        /// <summary>
        /// Right-minus-left offset in normalized units, with leftRightPixelDiff the same offset in
        /// pixels; both stay (0,0) until a sample tracks both eyes.
        /// </summary>
        private Point2d leftRightDiff;
        private Point2d leftRightPixelDiff;
        /// <summary>
        /// Marker image rotation in degrees, taken from the last sample in which both eyes were
        /// tracked.
        /// </summary>
        private double rotationAngle = 0;

        /// <summary>
        /// baseDistance is the value shown in the Distance label (mean z divided by 10), and
        /// dOffset is the left-minus-right z difference divided by 10, kept so that one eye can
        /// stand in for both.
        /// </summary>
        private double baseDistance = 0;
        private double dOffset = 0;

        /// <summary>
        /// Fractions of ActualWidth: the marker width runs from 0.08*W at the far working distance
        /// to 0.16*W at the near one, e.g. 40 to 80 px for W = 500.
        /// </summary>
        private double middlePos = 0.08;
        private double outerWindowWidth = 0.16;

        /// <summary>
        /// Null means no usable tracking mode, and CalcPosSize then returns size 0, which
        /// VerifySample rejects.
        /// </summary>
        private TrackingStateEventArgs TrackingState = null;

        // Constructor
        public TrackingMonitor()
        {
            InitializeComponent();
            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;

            SystemContainer.Instance.LimitedHeadSampleEvent += HandleHeadSample;
            SystemContainer.Instance.DeviceInformationChangeDetected += HandleDeviceInformationChange;
            SystemContainer.Instance.TrackingStateChangeDetected += HandleTrackingState;

            // Starting the clocks now means an eye that is never tracked counts as lost 400 ms
            // after construction.
            lastLeftTime = DateTime.Now;
            lastRightTime = DateTime.Now;
        }

        // Callbacks
        // Head Sample
        private void HandleHeadSample(object sender, HeadSampleEventArgs e)
        {
            HandleHeadSample(e);
        }

        // Head Sample (private)
        private void HandleHeadSample(HeadSampleEventArgs e)
        {
            try
            {
                // Samples may arrive on another thread; BeginInvoke queues DisplaySample on the UI
                // thread and returns without waiting for it.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { DisplaySample(e); }));
                }
                else
                { DisplaySample(e); }
            }
            catch (Exception ex)
            { this.HandleException(ex); }
        }

        // Tracking State
        private void HandleTrackingState(object sender, TrackingStateEventArgs e)
        {
            HandleTrackingState(e);
        }

        // Tracking State (private)
        private void HandleTrackingState(TrackingStateEventArgs e)
        {
            try
            {
                // Same marshalling as for head samples, so TrackingState is only written on the UI
                // thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { SetTrackingState(e); }));
                }
                else
                { SetTrackingState(e); }
            }
            catch (Exception ex)
            { this.HandleException(ex); }
        }

        /// <summary>
        /// A negative mode clears the tracking state, and the synthetic invalid sample sends every
        /// marker and the label down the hidden branch of DisplaySample.
        /// </summary>
        private void SetTrackingState(TrackingStateEventArgs e)
        {
            if (e.Info.mode < 0)
            {
                TrackingState = null;

                // Fake an invalid sample, to reset the "Eye Symbols".
                HeadSampleEventArgs s = new HeadSampleEventArgs()
                { ValidSample = false };
                // Runs on the UI thread here, so HandleHeadSample calls DisplaySample directly.
                this.HandleHeadSample(s);
            }
            else
            { TrackingState = e; }
        }

        // Device Information
        private void HandleDeviceInformationChange(object sender, DeviceInformationEventArgs e)
        {
            HandleDeviceInformationChange(e);
        }

        // Device Information (private)
        private void HandleDeviceInformationChange(DeviceInformationEventArgs e)
        {
            try
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { SetDeviceInformation(e); }));
                }
                else
                { SetDeviceInformation(e); }
            }
            catch (Exception ex)
            { this.HandleException(ex); }
        }

        private void SetDeviceInformation(DeviceInformationEventArgs e)
        { }

        /// <summary>
        /// Returns vmin when v is below it, vmax when v is above it, and otherwise v.
        /// </summary>
        private double Clamp(double v, double vmin, double vmax)
        {
            if (v < vmin)
                return vmin;
            else if (v > vmax)
                return vmax;
            return v;
        }

        /// <summary>
        /// Returns a (normalized position, pixel width) pair, with both x and y in 0..1; the result
        /// is (0,0) with width 0 while TrackingState is null.
        /// </summary>
        private Tuple<Point2d, double> CalcPosSize(EyeSample eye)
        {
            if (TrackingState == null)
            {
                return new Tuple<Point2d, double>
                    (new Point2d(0, 0), 0);
            }

            // Position
            Point3d vec = eye.basePoint;

            double nMin = TrackingState.Info.nearWorkingDistance;
            double nMax = TrackingState.Info.farWorkingDistance;
            double HFOV = TrackingState.Info.cameraHorizontalFOV;
            double VFOV = TrackingState.Info.cameraVerticalFOV;

            // %% Linear Dependence %%
            double vecLength = Math.Sqrt(vec.x * vec.x + vec.y * vec.y + vec.z * vec.z);
            // tVal is 0 at the near working distance and 1 at the far one. For example, a length
            // of 650 with near 450 and far 850 gives t = 0.5, and with W = 500 the width is 40 +
            // 0.5*(80-40) = 60 px.
            double tVal = Clamp((vecLength - nMin) / (nMax - nMin), 0, 1);
            double wSize = middlePos * ActualWidth + (1 - tVal) * (outerWindowWidth * ActualWidth - middlePos * ActualWidth);



            // Global x position
            double xMin = -HFOV * 0.5;
            double xMax = HFOV * 0.5;
            // Horizontal angle from the camera axis, in radians as Atan2 returns; it is compared
            // against half the horizontal FOV, so x = 0 maps to xNorm 0.5 and angles beyond the
            // FOV clamp to 0 or 1.
            double x = Math.Atan2(vec.x, vec.z);
            double xNorm = Clamp((x - xMin) / (xMax - xMin), 0, 1);

            // Global y position
            double yMin = -VFOV * 0.5;
            double yMax = VFOV * 0.5;
            // y is negated so that a larger vec.y gives a smaller yNorm, which places it higher on
            // the canvas, since canvas y grows downward.
            double y = Math.Atan2(-vec.y, vec.z);
            double yNorm = Clamp((y - yMin) / (yMax - yMin), 0, 1);


            Point2d position = new Point2d()
            {
                x = xNorm,
                y = yNorm
            };

            return new Tuple<Point2d, double>(position, wSize);
        }

        /// <summary>
        /// A width of exactly 0 only comes from a null TrackingState or a zero ActualWidth.
        /// </summary>
        private bool VerifySample(Tuple<Point2d, double> p)
        {
            if (p.Item2 == 0)
                return false;
            return true;
        }

        private void DisplaySample(HeadSampleEventArgs args)
        {
            try
            {
                // Raw per-eye results, which the tracking flags below may replace with estimates.
                Tuple<Point2d, double> leftT = CalcPosSize(args.Sample.left);
                Point2d leftPos = leftT.Item1;
                double leftSize = leftT.Item2;

                Tuple<Point2d, double> rightT = CalcPosSize(args.Sample.right);
                Point2d rightPos = rightT.Item1;
                double rightSize = rightT.Item2;

                EyeState outputLeft = EyeState.Visible;
                EyeState outputRight = EyeState.Visible;
                EyeState outputCapture = EyeState.Visible;

                if (args.ValidSample && VerifySample(leftT) && VerifySample(rightT))
                {
                    // Both z values valid: refresh the distance and the sensor offset. With only
                    // one valid, the stored offset rebuilds the mean, e.g. z 600/620 gives dOffset
                    // -2, and a later left-only z of 610 gives 61 + 1 = 62.
                    if (args.Sample.left.basePoint.z != API.ELRuntimeAPI.getELInvalidDouble()
                        && args.Sample.right.basePoint.z != API.ELRuntimeAPI.getELInvalidDouble())
                    {
                        // Update base distance.
                        baseDistance = (args.Sample.left.basePoint.z + args.Sample.right.basePoint.z) / 20;

                        // Calc offset between sensors.
                        dOffset = (args.Sample.left.basePoint.z - args.Sample.right.basePoint.z) / 10;
                    }
                    else if (args.Sample.left.basePoint.z != API.ELRuntimeAPI.getELInvalidDouble())
                    {
                        // Infer baseDistance from correct value.
                        baseDistance = args.Sample.left.basePoint.z / 10 - dOffset / 2;
                    }
                    else if (args.Sample.right.basePoint.z != API.ELRuntimeAPI.getELInvalidDouble())
                    {
                        // Infer baseDistance from correct value.
                        baseDistance = args.Sample.right.basePoint.z / 10 + dOffset / 2;
                    }

                    // An untracked left eye is placed at the tracked right eye minus the stored
                    // offset, using the last right size; if neither eye is tracked, it keeps last
                    // frame's value.
                    if (!args.TrackingLeftBase)
                    {
                        // Update / Estimate stuff
                        if (args.TrackingRightBase)
                        {
                            leftPos = new Point2d(
                                rightPos.x - leftRightDiff.x, rightPos.y - leftRightDiff.y);
                            leftSize = lastRightSize;
                        }
                        else
                        {
                            leftPos = lastLeftPos;
                            leftSize = lastLeftSize;
                        }
                    }
                    else
                    { lastLeftTime = DateTime.Now; }
                    // Mirror of the left case; when only the left eye is tracked, the right eye is
                    // placed at leftPos plus the stored offset.
                    if (!args.TrackingRightBase)
                    {
                        // Update / Estimate stuff
                        if (args.TrackingLeftBase)
                        {
                            rightPos = new Point2d(
                                leftPos.x + leftRightDiff.x, leftPos.y + leftRightDiff.y);
                            rightSize = lastLeftSize;
                        }
                        else
                        {
                            rightPos = lastRightPos;
                            rightSize = lastRightSize;
                        }
                    }
                    else
                    { lastRightTime = DateTime.Now; }

                    // Milliseconds since each eye was last tracked. For example, left at 100 and
                    // right at 500 gives left Visible and right Simulated; both above 400 hides
                    // everything.
                    double leftDiff = DateTime.Now.Subtract(lastLeftTime).TotalMilliseconds;
                    double rightDiff = DateTime.Now.Subtract(lastRightTime).TotalMilliseconds;
                    if (leftDiff > 400 && rightDiff > 400)
                    {
                        // Capped
                        outputLeft = EyeState.Hidden;
                        outputRight = EyeState.Hidden;
                        outputCapture = EyeState.Hidden;
                    }
                    else if (rightDiff > 400)
                    {
                        // Left on
                        outputLeft = EyeState.Visible;
                        outputRight = EyeState.Simulated;
                        outputCapture = EyeState.Visible;
                    }
                    else if (leftDiff > 400)
                    {
                        // Right on
                        outputLeft = EyeState.Simulated;
                        outputRight = EyeState.Visible;
                        outputCapture = EyeState.Visible;
                    }
                    else
                    {
                        // Both on
                        outputLeft = EyeState.Visible;
                        outputRight = EyeState.Visible;
                        outputCapture = EyeState.Visible;
                    }
                }
                else
                {
                    // Nothing on
                    outputLeft = EyeState.Hidden;
                    outputRight = EyeState.Hidden;
                    outputCapture = EyeState.Hidden;
                }

                // bL and bB are the largest allowed x and y for the left marker's centre, and bR
                // and bT are the same for the right marker.
                double halfLeft = leftSize / 2;
                double halfRight = rightSize / 2;
                double bL = ActualWidth - leftSize / 2;
                double bB = ActualHeight - leftSize / 2;
                double bR = ActualWidth - rightSize / 2;
                double bT = ActualHeight - rightSize / 2;
                double leftX = leftPos.x * ActualWidth;
                double leftY = leftPos.y * ActualHeight;
                double rightX = rightPos.x * ActualWidth;
                double rightY = rightPos.y * ActualHeight;

                // If an edge is crossed, the eye nearest that edge is clamped and the other eye is
                // moved by leftRightPixelDiff, so the pair keeps its spacing instead of being
                // squeezed.
                if (leftX < halfLeft)
                {
                    leftX = Clamp(leftX, halfLeft, bL);
                    leftY = Clamp(leftY, halfLeft, bB);
                    rightX = leftX + leftRightPixelDiff.x;
                    rightY = leftY + leftRightPixelDiff.y;
                }
                if (rightX > bR)
                {
                    rightX = Clamp(rightX, halfRight, bR);
                    rightY = Clamp(rightY, halfRight, bT);
                    leftX = rightX - leftRightPixelDiff.x;
                    leftY = rightY - leftRightPixelDiff.y;
                }

                // Vertically, the eye further past the top edge (the smaller y) is clamped, and
                // the other follows it.
                if (leftY < halfLeft || rightY < halfRight) { if (leftY < rightY)
                    {
                        leftX = Clamp(leftX, halfLeft, bL);
                        leftY = Clamp(leftY, halfLeft, bB);
                        rightX = leftX + leftRightPixelDiff.x;
                        rightY = leftY + leftRightPixelDiff.y;
                    } else
                    {
                        rightX = Clamp(rightX, halfRight, bR);
                        rightY = Clamp(rightY, halfRight, bT);
                        leftX = rightX - leftRightPixelDiff.x;
                        leftY = rightY - leftRightPixelDiff.y;
                    } }

                // At the bottom edge, the eye with the larger y is clamped, and the other follows
                // it.
                if (leftY > bB || rightY > bT) { if (leftY > rightY)
                    {
                        leftX = Clamp(leftX, halfLeft, bL);
                        leftY = Clamp(leftY, halfLeft, bB);
                        rightX = leftX + leftRightPixelDiff.x;
                        rightY = leftY + leftRightPixelDiff.y;
                    } else
                    {
                        rightX = Clamp(rightX, halfRight, bR);
                        rightY = Clamp(rightY, halfRight, bT);
                        leftX = rightX - leftRightPixelDiff.x;
                        leftY = rightY - leftRightPixelDiff.y;
                    } }

                // The ellipse box is centred on the eye point, while the image's top edge sits at
                // the point's y and the image is rotated by rotationAngle.
                ImLI.SetValue(Canvas.LeftProperty, leftX - leftSize / 2);
                ImLI.SetValue(Canvas.TopProperty, leftY);
                ImLI.SetValue(WidthProperty, leftSize);
                ImLIT.Angle = rotationAngle;

                EllLC.SetValue(Canvas.LeftProperty, leftX - leftSize / 2);
                EllLC.SetValue(Canvas.TopProperty, leftY - leftSize / 2);
                EllLC.SetValue(WidthProperty, leftSize);
                EllLC.SetValue(HeightProperty, leftSize);

                ImRI.SetValue(Canvas.LeftProperty, rightX - rightSize / 2);
                ImRI.SetValue(Canvas.TopProperty, rightY);
                ImRI.SetValue(WidthProperty, rightSize);
                ImRIT.Angle = rotationAngle;

                EllRC.SetValue(Canvas.LeftProperty, rightX - rightSize / 2);
                EllRC.SetValue(Canvas.TopProperty, rightY - rightSize / 2);
                EllRC.SetValue(WidthProperty, rightSize);
                EllRC.SetValue(HeightProperty, rightSize);

                // Shows baseDistance with two decimals, keeping the last value when no z is valid.
                Distance.Content = string.Format("{0:0.00}", baseDistance);

                // Left sim
                if (outputLeft == EyeState.Visible)
                {
                    EllLC.Visibility = System.Windows.Visibility.Visible;
                    EllLC.SetValue(OpacityProperty, 1.0);
                    ImLI.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (outputLeft == EyeState.Simulated)
                {
                    EllLC.Visibility = System.Windows.Visibility.Hidden;
                    EllLC.SetValue(OpacityProperty, 0.5);
                    ImLI.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    EllLC.Visibility = System.Windows.Visibility.Hidden;
                    ImLI.Visibility = System.Windows.Visibility.Hidden;
                }

                // Right sim
                if (outputRight == EyeState.Visible)
                {
                    EllRC.Visibility = System.Windows.Visibility.Visible;
                    EllRC.SetValue(OpacityProperty, 1.0);
                    ImRI.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (outputRight == EyeState.Simulated)
                {
                    EllRC.Visibility = System.Windows.Visibility.Hidden;
                    EllRC.SetValue(OpacityProperty, 0.5);
                    ImRI.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    EllRC.Visibility = System.Windows.Visibility.Hidden;
                    ImRI.Visibility = System.Windows.Visibility.Hidden;
                }

                // Base distance
                if (outputCapture == EyeState.Hidden)
                {
                    Distance.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    Distance.Visibility = System.Windows.Visibility.Visible;
                }

                // Stored as the fallback for an untracked eye in the next sample.
                lastLeftPos = leftPos;
                lastLeftSize = leftSize;
                lastRightPos = rightPos;
                lastRightSize = rightSize;

                // The offsets and the angle are only refreshed when both eyes are really tracked,
                // so estimates always use the last measured geometry. A purely horizontal offset
                // gives 0 degrees.
                if (args.TrackingLeftBase && args.TrackingRightBase)
                {
                    leftRightDiff = new Point2d(rightPos.x - leftPos.x, rightPos.y - leftPos.y);
                    leftRightPixelDiff = new Point2d(rightX - leftX, rightY - leftY);

                    rotationAngle = 180 * Math.Atan2(leftRightDiff.y, leftRightDiff.x) / Math.PI;
                }
            }
            catch (Exception ex)
            { this.HandleException(ex); }
        }
    }
}
