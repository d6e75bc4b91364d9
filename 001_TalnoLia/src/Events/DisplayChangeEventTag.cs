/*
 * Tags kinds of display change events, from initialization through reset and runtime.
 */
using System;

namespace TalnoLia.Events
{
    [Serializable]
    public enum DisplayChangeEventTag
    {
        Init,
        Display,
        Geometry,
        Index,
        Reset,
        Runtime,
    }
}
