/*
 * Describes one piece of software by name, vendor and a major.minor version, serialized to XML as
 * four attributes. Two instances are equal when all four values match, and the hash combines the
 * same four values, so equal instances hash alike.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Valdero.Entity
{
    [Serializable]
    public sealed class Software
    {
        private string name;
        /// <summary>
        /// A default-constructed instance is version 1.0 from vendor Unknown, with a null name.
        /// </summary>
        private int majorVersion = 1;
        private int minorVersion = 0;
        private string vendor = "Unknown";

        [XmlAttribute("name")]
        [ReadOnly(true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute("majorVersion")]
        [ReadOnly(true)]
        public int MajorVersion
        {
            get { return majorVersion; }
            set { majorVersion = value; }
        }

        [XmlAttribute("minorVersion")]
        [ReadOnly(true)]
        public int MinorVersion
        {
            get { return minorVersion; }
            set { minorVersion = value; }
        }

        [XmlAttribute("vendor")]
        [ReadOnly(true)]
        public string Vendor
        {
            get { return vendor; }
            set { vendor = value; }
        }

        /// <summary>
        /// Derived, so XmlIgnore keeps it out of the XML; major 2 and minor 5 give "2.5".
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get { return string.Format("{0}.{1}", majorVersion, minorVersion); }
        }

        public Software()
        {
        }

        public Software(string name, string vendor, int majorVersion, int minorVersion)
        {
            this.name = name;
            this.vendor = vendor;
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
        }

        public override string ToString()
        {
            // Example: vendor Unknown, name Solver, version 1.0 prints as "Unknown Solver 1.0".
            return string.Format("{0} {1} {2}.{3}", Vendor, Name, MajorVersion, MinorVersion);
        }

        public override bool Equals(object obj)
        {
            bool sameSoftware = false;

            if (obj != null && obj is Software)
            {
                Software soft = (Software)obj;
                // Calls Equals on the other instance's name and vendor, so both must be non-null
                // there; the version numbers compare as ints.
                sameSoftware = (soft.name.Equals(name) 
                    && soft.majorVersion.Equals(majorVersion)
                    && soft.minorVersion.Equals(minorVersion)
                    && soft.vendor.Equals(vendor));
            }

            return sameSoftware;
        }

        public override int GetHashCode()
        {
            // Name and Vendor must be non-null here. Summing the four hashes ignores order, so
            // instances that differ only by swapped major and minor versions share a hash while
            // staying unequal.
            return this.Name.GetHashCode()
                + this.MajorVersion.GetHashCode()
                + this.MinorVersion.GetHashCode()
                + this.Vendor.GetHashCode();
        }

    }

}
