/*
 * Resource pool kinds numbered 0 to 5; Default is 0.
 */
namespace Valdero.Provisioning
{
    public enum ResourcePool
    {
        Default = 0,
        AWS = 1,
        GoGrid = 2,
        Azure = 3,
        Xen = 4,
        VMware = 5
    }
}
