/*
 * Tags device information events: outcomes of initialization such as expired or unlicensed, and
 * deinitialization.
 */
using System;

namespace TalnoLia.Events
{
    [Serializable]
    public enum DeviceInformationEventTag
    {
        Init,
        InitExpired,
        InitServerOutdated,
        InitUnlicensed,
        InitLimitedBandwidth,
        Deinit,
    }
}
