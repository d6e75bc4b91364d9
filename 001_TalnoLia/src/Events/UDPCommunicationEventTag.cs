/*
 * Tags UDP communication events as Init, Loaded or Change.
 */
using System;

namespace TalnoLia.Events
{
    [Serializable]
    public enum UDPCommunicationEventTag
    {
        Init,
        Loaded,
        Change,
    }
}
