/*
 * Holds the same fields as Display, plus Dpi and DpiScale. Unlike Display, it has no Serializable
 * attribute.
 */
using System.Drawing;

namespace TalnoLia.Events
{
    public struct DisplayCore
    {
        public int Bpp;
        public Rectangle Bounds;
        public string Name;
        public bool Primary;
        public Rectangle WorkingArea;
        public Size PhysicalSize;
        public double DiagonalInch;
        public Size Resolution;
        public int Dpi;
        public double DpiScale;
    }
}
