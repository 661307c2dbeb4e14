/*
 * Callback signatures: one receives a work unit ID, the other takes no arguments.
 */
namespace Valdero.Execution
{
    public delegate void EndMethodDelegate(string workUnitID);
    public delegate void ExecutionDelegate();
}
