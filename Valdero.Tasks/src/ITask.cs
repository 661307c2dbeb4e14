namespace Valdero.Tasks
{
    /// <summary>
    /// Represents a remote executable task unit
    /// </summary>
    public interface ITask
    {
        void Execute();
    }
}
