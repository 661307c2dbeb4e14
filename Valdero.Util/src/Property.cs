/*
 * Holds a named value as text. Typed constructors and SetValue overloads turn numbers, booleans,
 * dates and time spans into strings with ToString, and the To... methods read them back with the
 * matching Parse. Both default to the current culture, so a value written under one culture, such
 * as a decimal separator, may fail to parse under another. XML form is a single element with name
 * and value attributes, produced and read by WriteXml and ReadXml.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Valdero
{
	/// <summary>
	/// Summary description for Property.
	/// </summary>
	[Serializable]
	[XmlRoot( "Property" )]
	public class Property : IXmlSerializable
	{
		#region Fields
		
		/// <summary>
		/// The setter and constructors keep name non-empty, but ReadXml stores the attribute text
		/// as it stands, so an empty name can arrive from XML.
		/// </summary>
		protected string name;
		protected string value;
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Since the class implements IXmlSerializable, XmlSerializer calls WriteXml and ReadXml,
		/// and those methods decide the attribute names actually written.
		/// </summary>
		[XmlAttribute( AttributeName = "name" )]
		public string Name
		{
			get
			{
				return this.name;
			}
			
			set
			{
				if( string.IsNullOrEmpty( value ) )
				{
					throw new ArgumentException( "The name of a property cannot be null or empty.", "Name" );
				}
				
				name = value;
			}
		}
		
		[XmlAttribute( AttributeName = "value" )]
		public string Value
		{
			get
			{
				// May be null: the default constructor and SetValue(string) leave or put null
				// here.
				return value;
			}
			
			set
			{
				this.value = value;
			}
		}
		#endregion
		
		#region Constructors
		
		public Property()
		{
			// The name is "default" and the value null, so any To... call on a fresh instance
			// throws until a value is set.
			this.name = "default";
		}
		
		public Property( string name, string value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value;
		}
		
		public Property( string name, byte value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			// Example: a byte 200 is stored as "200" and ToByte parses it back to 200.
			this.value = value.ToString();
		}
		
		public Property( string name, sbyte value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, ushort value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, short value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, uint value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, int value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, ulong value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, long value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, decimal value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			// Decimal, float and double text uses the current culture's decimal separator.
			this.value = value.ToString();
		}
		
		public Property( string name, bool value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, float value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, double value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		public Property( string name, DateTime value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			// The default DateTime text has no fractional seconds, so ToDateTime returns the value
			// without its milliseconds.
			this.value = value.ToString();
		}
		
		public Property( string name, TimeSpan value )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "The name of a property cannot be null or empty.", "name" );
			}
			
			this.name = name;
			this.value = value.ToString();
		}
		
		#endregion
		
		
		public Property Clone()
		{
			// Goes through the checked constructor and copies both strings into a separate
			// instance.
			return new Property( name, value );
		}
		
		public bool ToBoolean()
		{
			// bool.Parse is case-insensitive, so the "True" or "False" written by the bool
			// overloads reads back; any other text throws FormatException.
			return bool.Parse( this.value );
		}
		
		public byte ToByte()
		{
			return byte.Parse( this.value );
		}
		
		public sbyte ToSignedByte()
		{
			return sbyte.Parse( this.value );
		}
		
		public short ToInt16()
		{
			return short.Parse( this.value );
		}
		
		public ushort ToUInt16()
		{
			return ushort.Parse( this.value );
		}
		
		public int ToInt32()
		{
			return int.Parse( this.value );
		}
		
		public uint ToUInt32()
		{
			return uint.Parse( this.value );
		}
		
		public long ToInt64()
		{
			return long.Parse( this.value );
		}
		
		public ulong ToUInt64()
		{
			// Each numeric parse throws FormatException on non-numeric text and OverflowException
			// when the number is outside the target type, for example "300" in ToByte.
			return ulong.Parse( this.value );
		}
		
		public float ToSingle()
		{
			return float.Parse( this.value );
		}
		
		public double ToDouble()
		{
			return double.Parse( this.value );
		}
		
		public decimal ToDecimal()
		{
			return decimal.Parse( this.value );
		}
		
		public DateTime ToDateTime()
		{
			return DateTime.Parse( this.value );
		}
		
		public TimeSpan ToTimeSpan()
		{
			// TimeSpan.ToString uses the constant format, which TimeSpan.Parse reads back
			// unchanged, for example "01:30:00".
			return TimeSpan.Parse( this.value );
		}
		
		
		public void SetValue( string value )
		{
			// No check here, so a null value is accepted.
			this.value = value;
		}
		
		public void SetValue( byte value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( sbyte value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( ushort value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( short value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( uint value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( int value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( ulong value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( long value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( decimal value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( bool value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( float value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( double value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( DateTime value )
		{
			this.value = value.ToString();
		}
		
		public void SetValue( TimeSpan value )
		{
			this.value = value.ToString();
		}
		
		#region IXmlSerializable members
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate" )]
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}
		
		/// <summary>
		/// Both attributes are required and missing either throws XmlException. Name is read
		/// without the non-empty check that the Name setter applies.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// name attribute is required
			if( reader.MoveToAttribute( "name" ) )
			{
				name = reader.ReadContentAsString();
			}
			else
			{
				throw new XmlException( "Expected attribute 'name' on node 'property'." );
			}
			
			// value attribute is required
			if( reader.MoveToAttribute( "value" ) )
			{
				value = reader.ReadContentAsString();
			}
			else
			{
				throw new XmlException( "Expected attribute 'value' on node 'property'." );
			}
			
			// need to move beyond the end of element - ReadInnerXml does 
			// not do this for you 
			reader.ReadStartElement();
		}
		
		public void WriteXml(XmlWriter writer)
		{
			// write attributes
			writer.WriteAttributeString("name", name);
			writer.WriteAttributeString("value", value);
		}
		#endregion
		
	}
}
