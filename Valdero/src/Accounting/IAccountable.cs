namespace Valdero.Accounting
{
    /// <summary>
    /// Marks an entity whose record the accounting keeps: the application, work unit and
    /// resource views. The accounting manager picks the processor of an entity by its type.
    /// </summary>
    public interface IAccountable
    {
    }
}
