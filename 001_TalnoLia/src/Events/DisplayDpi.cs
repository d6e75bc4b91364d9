/*
 * Pairs a display's Dpi with its DpiScale, the fields DisplayCore adds beyond Display.
 */
namespace TalnoLia.Events
{
    public struct DisplayDpi
    {
        public int Dpi;
        public double DpiScale;
    }
}
