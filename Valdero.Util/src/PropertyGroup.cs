using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using System.Runtime.Serialization;

namespace Valdero
{
	#region Class PropertyGroup

	/// <summary>
	/// A PropertyGroup defines a logical group of properties. Each group can have any number
	/// of properties, as well as, any number of sub-groups.
	/// </summary>
	[Serializable, XmlRoot("Group")]
	public class PropertyGroup: IXmlSerializable, ISerializable
	{
		/// <summary>Group Name</summary>
		protected string name;
		/// <summary>List of subgroups</summary>
		protected IList<PropertyGroup> groups;
		/// <summary>List of Properties</summary>
		protected IList<Property> properties;

		#region Properties

        /// <summary>Name of the group</summary>
		[XmlAttribute("name")]
		public string Name
		{
			set
			{
                // The same rule applies in the constructor, so a group name is never null or
                // empty.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("The name of a group cannot be null or empty.", "Name");
                }

				this.name = value;
			}
			
			get
			{
				return this.name;
			}
		}

		/// <summary>Gets the Enumerable Sub-Groups</summary>
		public IEnumerable<PropertyGroup> Groups
		{
			get
			{
				return this.groups;
			}
		}
        /// <summary>Count of the groups</summary>
        public int GroupCount
        {
            get
            {
                return this.groups.Count;
            }
        }

        /// <summary>Gets the Enumerable Properties</summary>
		public IEnumerable<Property> Properties
		{
			get
			{
				return this.properties;
			}
		}
        /// <summary>Count of the properties in the group</summary>
        public int PropertyCount
        {
            get
            {
                return this.properties.Count;
            }
        }

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyGroup()
			: this("default")
		{
		}

		/// <summary>
		/// Constructor for PropertyGroup
		/// </summary>
		/// <param name="name">The name of this group</param>
		public PropertyGroup(string name)
		{
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The name of a group cannot be null or empty.", "name");
            }

			// Both lists are created before any public member is used. The Count properties and
			// the lookups assume they are never null.
			this.properties = new List<Property>();
			this.groups = new List<PropertyGroup>();
			this.name = name;
		}

		/// <summary>
		/// Constructor for PropertyGroup used for De/SerializationInfo()
		/// </summary>
		public PropertyGroup(SerializationInfo info, StreamingContext context)
		{
			// The casts assume the serialized lists are List<T>, which matches how GetObjectData
			// writes them.
			this.properties = (List<Property>)info.GetValue("properties", (typeof(List<Property>)));
			this.groups = (List<PropertyGroup>)info.GetValue("groups", (typeof(List<PropertyGroup>)));
			this.name = info.GetString("name");
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Reading returns null for an unknown or dotted-but-unresolved name. Writing requires the
		/// property to exist already and throws otherwise, so it never creates a property.
		/// </summary>
		public string this[string propertyName]
		{
			get
			{
				Property property = this.GetProperty(propertyName);
				if (property != null)
				{
					return property.Value;
				}
				else
				{
					return null;
				}
			}

			set
			{
				Property property = this.GetProperty(propertyName);
				if (property == null)
				{
					throw new ArgumentException("propertyName does not identify any existing property",
						"propertyName");
				}
				property.Value = value;
			}
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Get a particular property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Property with the desired name </returns>
		public Property GetProperty(string propertyName)
		{
            if (String.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name cannot be null or empty!", "propertyName");
            }

			// A dot splits off the first subgroup name, and the rest is resolved recursively. For
			// example, "net.tcp.port" looks up group "net", then group "tcp" inside it, and then
			// property "port". Returns null if any segment does not match.
			int delim = propertyName.IndexOf('.');

			if (delim < 0)
			{
				for (int i=0; i<this.properties.Count; i++)
				{
					Property property = this.properties[i];
					if (property.Name == propertyName)
					{
						return property;
					}
				}
			}
			else
			{
				// With a leading dot, as in ".x", the group name is empty. No group can match it,
				// because group names are never empty, so the result is null.
				string groupName = propertyName.Substring(0, delim);
				string remainer = propertyName.Substring(delim + 1);

				PropertyGroup group = null;
				for (int i=0; i<this.groups.Count; i++)
				{
					group = this.groups[i];
					if (group.Name == groupName)
					{
						return group.GetProperty(remainer);
					}
				}
			}

			// Unknown names give null rather than an exception. The typed getters without defaults
			// then fail when they dereference the null result.
			return null;
		}

		/// <summary>
		/// Get a Boolean property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public bool GetBoolean(string propertyName)
		{
			// An unknown name makes GetProperty return null, so this call throws a
			// NullReferenceException. Use the overload with a default value when the property may
			// be missing.
			Property property = GetProperty(propertyName);
			return property.ToBoolean();
		}

		/// <summary>
		/// Get a Boolean property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public bool GetBoolean(string propertyName, bool defaultValue)
		{
			// A missing property is created in this group and stays there, so a second call
			// returns the stored default. Creating it also means the group will contain the
			// property when it is next saved.
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                // A dotted name is checked only when the property is missing. A name that is found
                // is returned whatever its form, but a missing one could not be added to the
                // correct subgroup.
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToBoolean();
		}

		/// <summary>
		/// Get a Byte property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public byte GetByte(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToByte();
		}

		/// <summary>
		/// Get a Byte property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public byte GetByte(string propertyName, byte defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToByte();
		}

		/// <summary>
		/// Get a SignedByte property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public sbyte GetSignedByte(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToSignedByte();
		}

		/// <summary>
		/// Get a SignedByte property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public sbyte GetSignedByte(string propertyName, sbyte defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToSignedByte();
		}

		/// <summary>
		/// Get a Int16 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public short GetInt16(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToInt16();
		}

		/// <summary>
		/// Get a Int16 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public short GetInt16(string propertyName, short defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToInt16();
		}

		/// <summary>
		/// Get a UInt16 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public ushort GetUInt16(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToUInt16();
		}

		/// <summary>
		/// Get a UInt16 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public ushort GetUInt16(string propertyName, ushort defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToUInt16();
		}

		/// <summary>
		/// Get a Int32 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public int GetInt32(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToInt32();
		}

		/// <summary>
		/// Get a Int32 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public int GetInt32(string propertyName, int defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToInt32();
		}

		/// <summary>
		/// Get a UInt32 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public uint GetUInt32(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToUInt32();
		}

		/// <summary>
		/// Get a UInt32 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public uint GetUInt32(string propertyName, uint defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToUInt32();
		}

		/// <summary>
		/// Get a Int64 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public long GetInt64(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToInt64();
		}

		/// <summary>
		/// Get a Int64 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public long GetInt64(string propertyName, long defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToInt64();
		}

		/// <summary>
		/// Get a UInt64 property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public ulong GetUInt64(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToUInt64();
		}

		/// <summary>
		/// Get a UInt64 property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public ulong GetUInt64(string propertyName, ulong defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToUInt64();
		}

		/// <summary>
		/// Get a Single property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public float GetSingle(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToSingle();
		}

		/// <summary>
		/// Get a Single property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public float GetSingle(string propertyName, float defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToSingle();
		}

		/// <summary>
		/// Get a Double property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public double GetDouble(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToDouble();
		}

		/// <summary>
		/// Get a Double property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public double GetDouble(string propertyName, double defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToDouble();
		}

		/// <summary>
		/// Get a Decimal property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public decimal GetDecimal(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToDecimal();
		}

		/// <summary>
		/// Get a Decimal property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public decimal GetDecimal(string propertyName, decimal defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToDecimal();
		}

		/// <summary>
		/// Get a DateTime property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public DateTime GetDateTime(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToDateTime();
		}

		/// <summary>
		/// Get a DateTime property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public DateTime GetDateTime(string propertyName, DateTime defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToDateTime();
		}


		/// <summary>
		/// Get a TimeSpan property from the group.
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>Value of the property with the desired name </returns>
		public TimeSpan GetTimeSpan(string propertyName)
		{
			Property property = GetProperty(propertyName);
			return property.ToTimeSpan();
		}

		/// <summary>
		/// Get a TimeSpan property from the group. If the property is not found, it is
		/// added to this group with the default value. A dotted name that is not found
		/// cannot be added and raises an exception.
		/// </summary>
		/// <param name="propertyName">The property naem to search for</param>
		/// <param name="defaultValue">The default value to return if the property is not found</param>
		/// <returns>The property value if it is found, else the default value</returns>
		public TimeSpan GetTimeSpan(string propertyName, TimeSpan defaultValue)
		{
			Property property = GetProperty(propertyName);
			if (property == null)
			{
                if (propertyName.Contains("."))
                {
                    throw new ArgumentException("Cannot add a default property with a dottedname.", "propertyName");
                }

				property = new Property(propertyName, defaultValue);
				this.Add(property);
			}
			return property.ToTimeSpan();
		}

		/// <summary>
		/// Get a group from this group.
		/// </summary>
		/// <param name="groupName">Group Name to be searched </param>
		public PropertyGroup GetGroup(string groupName)
		{
			// Unlike GetProperty, a leading dot is not treated as a delimiter here. For example,
			// ".a" is compared as a whole name and so finds no group.
			string topLevelGroupName = groupName;
			string nestedLevelGroupNames = null;
			int delim = groupName.IndexOf('.');

			// For example, "a.b" finds subgroup "a" and then its child "b". The first segment that
			// does not match makes the method return null.
			if (delim > 0)
			{
				topLevelGroupName = groupName.Substring(0, delim);
				nestedLevelGroupNames = groupName.Substring(delim + 1);
			}

			for (int i=0; i< this.groups.Count; i++)
			{
				PropertyGroup group = this.groups[i];
				if (group.Name == topLevelGroupName)
				{
					if (nestedLevelGroupNames != null)
					{
						return group.GetGroup(nestedLevelGroupNames);
					}
					else
					{
						return group;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Add a property object to the group.
		/// </summary>
		public void Add(Property property)
		{
            if (property == null)
            {
                // The first argument is the parameter name of ArgumentNullException.
                throw new ArgumentNullException("Cannot add a null Property!", "property");
            }

			// Names must be unique within this group's property list. The check is a linear scan,
			// so each Add costs O(n).
			for (int i=0; i<this.properties.Count; i++)
			{
				Property p = this.properties[i];
				if (p.Name == property.Name)
				{
					throw new ArgumentException("A Property with the same name is already in the list!",
						"property");
				}
			}

			this.properties.Add(property);
		}

		/// <summary>
		/// Add a Int16 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, short value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a SignedByte property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, sbyte value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Byte property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, byte value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a UInt16 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, ushort value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Int32 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, int value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a UInt32 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, uint value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Int64 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, long value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a UInt64 property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, ulong value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Decimal property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, decimal value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Single property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, float value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a Double property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, double value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a DateTime property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, DateTime value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a TimeSpan property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, TimeSpan value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Add a String property object to the group.
		/// </summary>
		/// <param name="propertyName">Name of property</param>
		/// <param name="value">Value for the property to be added</param>
		public void Add(string propertyName, string value)
		{
			Property property = new Property(propertyName, value);

			this.Add(property);
		}

		/// <summary>
		/// Remove a property from the group.
		/// </summary>
		public void Remove(Property property)
		{
            if (property == null)
            {
                throw new ArgumentNullException("Cannot remove a null Property!", "property");
            }

			for (int i=0; i<this.properties.Count; i++)
			{
				// Compares by reference. An equal-looking Property that is a different instance is
				// not removed, and nothing happens if the instance is absent.
				if (this.properties[i] == property)
				{
					this.properties.RemoveAt(i);
					return;
				}
			}
		}

        /// <summary>
        /// Removes a property or subgroup from the group.
        /// </summary>
        /// <param name="name">The property name</param>
        public void Remove(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Property name cannot be null or empty!", "name");
            }

            int i = 0;
            int delim = name.IndexOf('.');
            // An undotted name removes a property first. A subgroup is removed only if no property
            // has that name, so a property and a group with the same name are removed by two
            // separate calls.
            if (delim < 0)
            {
                bool removeSucceed = false;
                for (i=0; i<this.properties.Count; i++)
                {
                    Property property = this.properties[i];
                    if (property.Name == name)
                    {
                        this.properties.RemoveAt(i);
                        removeSucceed = true;
                        break;
                    }
                }

                if (!removeSucceed)
                {
                    PropertyGroup group = null;
                    for(i=0; i<this.groups.Count; i++)
                    {
                        group = this.groups[i];
                        if (group.Name == name)
                        {
                            this.groups.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                // A dotted name removes the target from the first matching subgroup. If no segment
                // matches, nothing is removed and no error is raised.
                string groupName = name.Substring(0, delim);
                string remainer = name.Substring(delim + 1);
                for (i = 0; i < this.groups.Count; i++)
                {
                    PropertyGroup group = this.groups[i];
                    if (group.Name == groupName)
                    {
                        group.Remove(remainer);
                        break;
                    }
                }
            }
        }

		/// <summary>
		/// Add a PropertyGroup object to the group.
		/// </summary>
		public void Add(PropertyGroup group)
		{
            if (group == null)
            {
                throw new ArgumentNullException("Cannot add a null Group!", "group");
            }

			// Subgroup names must be unique among the direct children of this group. Property
			// names are checked separately, so a property and a group may share a name.
			for (int i=0; i<this.groups.Count; i++)
			{
				PropertyGroup g = this.groups[i];
				if (g.Name == group.Name)
				{
					throw new ArgumentException("A PropertyGroup with the same name is already in the list!",
						"group");
				}
			}

			this.groups.Add(group);
		}

		/// <summary>
		/// Remove a sub group.
		/// </summary>
		public void Remove(PropertyGroup group)
		{
            if (group == null)
            {
                throw new ArgumentNullException("Cannot remove a null PropertyGroup!", "group");
            }

			// Compares by reference, like Remove(Property).
			for (int i=0; i<this.groups.Count; i++)
			{
				if (this.groups[i] == group)
				{
					this.groups.RemoveAt(i);
					return;
				}
			}
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// IXmlSerializable schemas are not used here, so null is returned as the interface
		/// expects.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return (null);
		}

		public void ReadXml(XmlReader reader)
		{
			// The name attribute must be read before ReadStartElement, because that call moves the
			// reader past the attributes. Assigning through Name also rejects an empty value.
			if (reader.MoveToAttribute("name"))
			{
				this.Name = reader.ReadContentAsString();
			}
			else
			{
				throw new XmlException("Expected attribute 'name' on node 'group'.");
			}

			// Moves onto the first child node. A group with no children is written as an empty
			// element, which has no end tag to read.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				return;
			}
			reader.ReadStartElement();

			XmlSerializer propertySerializer = new XmlSerializer(typeof(Property));
			XmlSerializer groupSerializer = new XmlSerializer(typeof(PropertyGroup));

			// Loops until the end tag of this group. Each Deserialize call consumes its whole
			// child element, so the reader always moves forward. Comments, whitespace and other
			// nodes are skipped explicitly, because they would otherwise stop the reader from advancing.
			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// Only elements named "Group" are read as subgroups. Any other element name is
					// handed to the Property serializer.
					if (reader.Name == "Group")
					{
						PropertyGroup innerGroup = (PropertyGroup)groupSerializer.Deserialize(reader);
                        // Children are added straight to the lists, bypassing Add. Duplicate names
                        // in the XML are therefore kept, and a later lookup by name returns the
                        // first match.
                        groups.Add(innerGroup);
					}
					else
					{
						Property property = (Property)propertySerializer.Deserialize(reader);
                        properties.Add(property);
					}
				}
                else
                {
                    reader.Skip();
                }
			}

			reader.ReadEndElement();
		}
		#endregion

		#region IXmlSerializable Members

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("name", this.name);
			// Each subgroup and property element written here is closed after its WriteXml
			// returns. The element for this group is closed by whoever opened it.
			foreach (PropertyGroup innerGroup in this.groups)
			{
				writer.WriteStartElement("Group");
				innerGroup.WriteXml(writer);
				writer.WriteEndElement();
			}

			foreach (Property property in this.properties)
			{
				writer.WriteStartElement("Property");
				property.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
		#endregion


        public PropertyGroup Clone()
		{
            // The constructor validates the name, which a group always has.
            PropertyGroup clone = new PropertyGroup(this.name);

            // Each property is cloned, so changing a value in the clone does not alter this group.
            for (int i = 0; i < this.properties.Count; ++i)
            {
                Property p = this.properties[i];
                clone.properties.Add(p.Clone());
            }

            foreach (PropertyGroup g in this.groups)
            {
                clone.groups.Add(g.Clone());
            }

            return clone;
		}

		#region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key names must match those read by the deserialization constructor.
			info.AddValue("properties", this.properties, typeof(List<Property>));
			info.AddValue("groups", this.groups, typeof(List<PropertyGroup>));
			info.AddValue("name", this.name);
		}

		#endregion

    }

    # endregion
}
