/*
 * Names three kinds of API notification: function, general callback or sample callback.
 */
namespace TalnoLia.Events
{
    public enum APINotification
    {
        Function,
        GeneralCallback,
        SampleCallback
    }
}
