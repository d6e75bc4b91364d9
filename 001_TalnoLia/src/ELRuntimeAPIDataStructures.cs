/*
 * Defines plain value types and enums for exchanging gaze and head data with a native runtime API,
 * plus a small class that pairs a feature with an enabled flag. The structs hold only public
 * fields, so their declaration order sets their sequential marshaling layout. HeadSample nests two
 * EyeSample values, which in turn nest Point2d and Point3d. Boolean fields marked I1 marshal as a
 * single byte.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace TalnoLia
{
    namespace API
    {
        public class ELRuntimeAPIDataStructures
        {
            /// <summary>
            /// A class rather than a struct, so a new instance's feature is CALIBRATION_RECORDING
            /// (0) and enabled is false, while an unassigned reference is null.
            /// </summary>
            public class UnlockedFeature
            {
                public ELRuntimeAPIDataStructures.Feature feature;
                public Boolean enabled;
            };
            public struct RectI { // int rectangle structure
                public int w;
                public int h;
                public int x;
                public int y;
                /// <summary>
                /// The parameters put width and height before position, so new RectI(640, 480, 0,
                /// 0) is a 640 by 480 rectangle at the origin.
                /// </summary>
                public RectI(int _w, int _h, int _x, int _y)
                {
                    this.w = _w;
                    this.h = _h;
                    this.x = _x;
                    this.y = _y;
                }
            };

            public struct Point2d {
                public double x;
                public double y;
                public Point2d(double _x, double _y)
                {
                    this.x = _x;
                    this.y = _y;
                }
            };
            public struct Point3d {
                public double x;
                public double y;
                public double z;
                public Point3d(double _x, double _y, double _z)
                {
                    this.x = _x;
                    this.y = _y;
                    this.z = _z;
                }
            };
            public struct Point2i {
                public int x;
                public int y;
                public Point2i(int _x, int _y)
                {
                    this.x = _x;
                    this.y = _y;
                }
            };
            /// <summary>
            /// Start is 0, so a default CalibrationState reads as Start.
            /// </summary>
            public enum CalibrationState {
                Start,
                Stop,
                Canceled,
                NextPoint
            };
            public enum CrashLogID {
                Exception,
                RuntimeApiCall,
                ID3
            }
            public enum Feature {
                CALIBRATION_RECORDING
            }

            public struct EyeSample {
                /// <summary>
                /// I1 marshals the bool as one byte instead of the four-byte default, which shifts
                /// the offsets of every later field.
                /// </summary>
                [MarshalAs(UnmanagedType.I1)]
                public Boolean porValid; // if set, porFiltered should be used
                public Point2d porFiltered; // filtered PoR in px coordinates, the default PoR to use by applications
                public Point3d basePoint;   // eye base point in cam space (mm, (0,0,0) is the cam center)
                public double pupilRadius;  // mm
            };
            /// <summary>
            /// Values run from TRACE = 0 to NOLOGGING = 6 in declaration order, so inserting a
            /// member renumbers all later ones.
            /// </summary>
            public enum LogLevel {
                TRACE,
                DEBUG,
                INFO,
                WARNING,
                FAILURE,
                ASSERT,
                NOLOGGING
            }
            public struct HeadSample {
                public Int64 timestamp; // ticks of system-wide global timestamp, which indicates the exact time when frame acquisition started
                public Int32 frameIndex; // sequence number of the frame, starts at 0
                [MarshalAs(UnmanagedType.I1)]
                public Boolean porFilteredValid; // if set, porFiltered should be used
                public Point2d porFiltered; // filtered PoR in px coordinates
                public EyeSample left;
                public EyeSample right;
            };
            /// <summary>
            /// Point3i has no constructor, so new Point3i() sets all three fields to zero.
            /// </summary>
            public struct Point3i {
                public int x;
                public int y;
                public int z;
            }
            /// <summary>
            /// Stop is 0, so a default TrackingState reads as Stop.
            /// </summary>
            public enum TrackingState {
                Stop,
                Server,
                API
            };
        };
    }
}
