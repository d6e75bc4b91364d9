/*
 * Same three geometry defaults as the Lite class, with larger offsets.
 */
namespace Settings
{
    public class DefaultGeometrySettingsLogicOne
    {
        public static readonly double mmBelowScreen = -10, mmInfrontScreen = 40, degAngle = 20;
    }
}
