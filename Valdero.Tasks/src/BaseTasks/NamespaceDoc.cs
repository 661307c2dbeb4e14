namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// This namespace provides a number of useful predefined set of tasks that are available in the Valdero platform.
    /// The set provided includes the tasks used for testing purposes and to represent examples for the users.
    /// Currently this namespace includes the following classes:
    /// <list type="bullet">
    /// <item><see cref="FailTask"/></item>
    /// <item><see cref="LocalCopyTask"/></item>
    /// </list>
    /// </summary>
    class NamespaceDoc
    {
    }
}
