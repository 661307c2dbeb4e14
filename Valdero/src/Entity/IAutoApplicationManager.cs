namespace Valdero.Entity
{
    /// <summary>
    /// Marks an application manager that drives the submission and the collection of the results
    /// itself, as opposed to an <see cref="IManualApplicationManager"/>.
    /// </summary>
    public interface IAutoApplicationManager : IApplicationManager
    {
    }
}
