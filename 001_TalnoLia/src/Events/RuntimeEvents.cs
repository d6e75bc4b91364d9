using TalnoLia.API;
using System;

namespace TalnoLia.Events
{
    public class CalibrationStateEventArgs : EventArgs
    {
        /// <summary>
        /// -1 means no calibration.
        /// </summary>
        public int CalibrationMethod;
        public int NumAcceptedPointsLeft;
        public int NumAcceptedPointsRight;
        public Display CalibrationDisplay;
    }

    public class CalibrationProcessEventArgs : EventArgs
    {
        public ELRuntimeAPIDataStructures.CalibrationState State;
        /// <summary>
        /// Background grey level, given on Start.
        /// </summary>
        public int bgGreylevel;
        /// <summary>
        /// The current target in pixels on the calibration display, given on NextPoint.
        /// </summary>
        public ELRuntimeAPIDataStructures.Point2d Point;
    }

    public class TrackingStateEventArgs : EventArgs
    {
        public ELRuntimeAPI.TrackingStateInfo Info;
    }

    public class LimitedBandwidthEventArgs : EventArgs
    {
    }

    public class EyeImageEventArgs : EventArgs
    {
        public ELRuntimeAPI.EyeImageInfo Info;
    }

    public class HeadSampleEventArgs : EventArgs
    {
        public bool ValidSample;
        public ELRuntimeAPIDataStructures.HeadSample Sample;
        /// <summary>
        /// Set when the eye's base point is valid (not getELInvalidDouble()).
        /// </summary>
        public bool TrackingLeftBase;
        public bool TrackingRightBase;
    }
}
