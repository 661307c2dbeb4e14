/*
 * Exposes a resource's name and the group names attached to it.
 */
namespace Valdero.Entity
{
    public interface IGroupAwareResource
    {
        string[] Groups { get; }
        string Name { get; }
    }
}
