using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    /// <summary>
    /// Immutable pair of a service URI and a name.
    /// </summary>
    public sealed class ServiceAddress : IServiceDescription
    {
        private string uri;
        private string name;

        public string Uri
        {
            get { return uri; }
        }

        public string Name
        {
            get { return name; }
        }

        public IList<string> Attributes
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public ServiceAddress(string uri, string name)
        {
            this.uri = uri;
            this.name = name;
        }

        /// <summary>
        /// Joins the URI and the name with a single slash; for example, "a" and "b" give "a/b".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}", uri, name);
        }
    }
}
