

/*
 * Configuration type for the mock pool, adding nothing beyond the inherited
 * ResourcePoolConfiguration settings.
 */
namespace Valdero.Runtime.Provisioning.Mock
{
    public class MockResourcePoolConfiguration : ResourcePoolConfiguration
    {

        public MockResourcePoolConfiguration()
        { 
        }
    }
}
