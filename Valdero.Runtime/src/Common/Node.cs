/*
 * Holds settable, serializable descriptors of a node, together with a timestamp that is fixed when
 * the object is constructed.
 */
using System;
namespace Valdero.Runtime.Common {

    [Serializable]
    public class Node {
        private string uri;
        private string indexServerURI;
        private string architecture;
        private NodeType type;
        private string operatingSystem;
        private string runtime;
        /// <summary>
        /// Readonly and set only in the constructor. Because the class is [Serializable], a
        /// deserialized copy keeps the sender's value rather than getting a new one.
        /// </summary>
        private readonly long timestamp;

        public string Uri {
            get {
                return uri;
            }
            set {
                uri = value;
            }
        }

        public string IndexServerURI {
            get {
                return indexServerURI;
            }
            set {
                indexServerURI = value;
            }
        }

        public string Architecture {
            get {
                return architecture;
            }
            set {
                architecture = value;
            }
        }

        public NodeType NodeType {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        public string OperatingSystem {
            get {
                return operatingSystem;
            }
            set {
                operatingSystem = value;
            }
        }


        public string Runtime {
            get {
                return runtime;
            }
            set {
                runtime = value;
            }
        }


        public long Timestamp {
            get {
                return timestamp;
            }
        }

        /// <summary>
        /// DateTime.Now.Ticks counts 100-nanosecond intervals of local time, so timestamps taken on
        /// machines in different time zones are not directly comparable.
        /// </summary>
        public Node() {
            timestamp = DateTime.Now.Ticks;
        }
    }
}
