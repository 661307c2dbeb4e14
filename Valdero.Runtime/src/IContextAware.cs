/*
 * Implemented by objects that are given a Context to read and write properties through.
 */
namespace Valdero.Runtime {
    public interface IContextAware {
        Context Context { get; set; }
    }
}
