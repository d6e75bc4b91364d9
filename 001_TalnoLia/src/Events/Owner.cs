/*
 * Marks something as Local or Remote. An unset Owner defaults to Local, value 0.
 */
namespace TalnoLia.Events
{
    public enum Owner
    {
        Local,
        Remote,
    }
}
