/*
 * Serializable value type describing one display, with its bounds, working area, name, primary
 * flag, physical size and resolution.
 */
using System;
using System.Drawing;

namespace TalnoLia.Events
{
    [Serializable]
    public struct Display
    {
        public int Bpp;
        public Rectangle Bounds;
        public string Name;
        public bool Primary;
        public Rectangle WorkingArea;
        public Size PhysicalSize;
        /// <summary>
        /// Diagonal size in inches, kept as a double so fractions survive.
        /// </summary>
        public double DiagonalInch;
        public Size Resolution;
    }
}
