/*
 * Plain data carriers that pass display information through events: a native display list, one
 * display's setup and per-display geometry. A DisplayGeometry keeps a custom and a default
 * camera-position geometry side by side. Each properties class wraps a list of geometries or DPI
 * geometries together with a display index, a primary index and a change tag.
 * DisplayGeometryListEventArgs bundles one geometry list, two DPI lists and a consistency flag
 * into a single event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalnoLia.Events
{
    public class DisplayNativeEventArgs : EventArgs
    {
        public List<DisplayCore> DisplayList;
    }

    public class DisplaySetupEventArgs : EventArgs
    {
        public string Name;
        public bool isRemote;
        public Size PhysicalSize;
        public Size Resolution;
        public double mmTrackerInFrontOfScreen;
        public double mmTrackerBelowScreen;

        public DisplayChangeEventTag Tag;
    }
    [Serializable]
    public class DisplayGeometry
    {
        public Display DisplayProperties;

        public DisplayCameraPositionGeometry CustomGeometry;
        public DisplayCameraPositionGeometry DefaultGeometry;

        public Owner Tag;
    }
    [Serializable]
    public class DisplayCameraPositionGeometry
    {
        public Rectangle CalibrationArea;

        public Size Resolution;
        public Size PhysicalSize;

        /// <summary>
        /// Nullable, so an unset depth, height or angle stays distinct from a real zero.
        /// </summary>
        public double? Depth;
        public double? Height;
        public double? Angle;

        public double Inch;
    }

    // Note: Since we allow editing of physical screen size, we will not use 
    // Windows physical screen size to determine DPI, hence DisplayDpiGeometry
    public class DisplayDpiGeometry
    {
        public DisplayDpi DisplayProperties;
        public string DisplayName;
    }
    [Serializable]
    public class DisplayGeometryProperties
    {
        /// <summary>
        /// Starts as an empty list, so a new instance can be added to without a null check.
        /// </summary>
        public List<DisplayGeometry> DisplaySettingsList = new List<DisplayGeometry>();
        public int DisplayIndex;
        public int DisplayPrimaryIndex;

        public DisplayChangeEventTag Tag;
    }
    public class DisplayDpiGeometryProperties
    {
        public List<DisplayDpiGeometry> DisplayDpiSettingsList = new List<DisplayDpiGeometry>();
        public int DisplayIndex;
        public int DisplayPrimaryIndex;

        public DisplayChangeEventTag Tag;
    }
    public class DisplayGeometryListEventArgs : EventArgs
    {
        public DisplayGeometryProperties DisplayGeometryProperties;
        public DisplayDpiGeometryProperties DisplayDpiGeometryProperties;
        public DisplayDpiGeometryProperties DisplayDpiInitGeometryProperties;
        public bool ConsistentDisplayGeometry;
    }
}
