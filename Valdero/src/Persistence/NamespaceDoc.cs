namespace Valdero.Persistence
{
    /// <summary>
    /// This class can be used as a placeholder for namespace documentation
    /// </summary>
    internal class NamespaceDoc
    {

    }
}
