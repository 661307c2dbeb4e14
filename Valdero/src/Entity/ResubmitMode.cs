/*
 * Four resubmission modes; AUTO is 0, so it is the default value.
 */
namespace Valdero.Entity
{
    public enum ResubmitMode
    {
        AUTO,
        MANUAL,
        INHERIT,
        ResubmitSame
    }
}
