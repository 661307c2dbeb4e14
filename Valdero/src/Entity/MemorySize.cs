/*
 * Three memory classes of nodes, each tagged with an upper-case label and a description.
 */
namespace Valdero.Entity
{
    public enum MemorySize
    {
        [Text("SMALL", "small memory nodes")]
        Small,
        [Text("NORMAL", "normal memory nodes")]
        Normal,
        [Text("BIG", "big memory nodes")]
        Big
    }
}
