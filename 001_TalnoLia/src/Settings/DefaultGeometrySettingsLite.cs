/*
 * Holds fixed geometry defaults as static readonly doubles, with no instance state.
 */
namespace Settings
{
    public class DefaultGeometrySettingsLite
    {
        public static readonly double mmBelowScreen = -4, mmInfrontScreen = 22, degAngle = 20;
    }
}
