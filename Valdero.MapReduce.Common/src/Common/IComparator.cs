/*
 * Contract for comparing two items passed as int arguments.
 */
namespace Valdero.MapReduce.Common
{
    public interface IComparator
    {
        int Compare(int left, int right);
    }
}
