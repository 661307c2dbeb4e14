/*
 * Holds a pool's settings: name, activation order, item limit and service port; ResourcePoolBase
 * copies Name and Order when its own name is empty, and checks MaximumSize before provisioning.
 */
#region Using directives


#endregion Using directives


namespace Valdero.Runtime.Provisioning
{
    public class ResourcePoolConfiguration : ConfigurationBase
    {
        private string name;
        private int _order;

        /// <summary>
        /// The name of the pool.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// Stays 0 unless set; with 0, Available returns false and any request needing new items
        /// gets QuotaExceeded.
        /// </summary>
        private int size;

        /// <summary>
        /// Maximum number of items.
        /// </summary>
        public virtual int MaximumSize
        {
            get { return size; }
            set { size = value; }
        }

        private int port = 9090;

        public int ServicePort
        {
            get { return port; }
            set { port = value; }
        }
    }
}
