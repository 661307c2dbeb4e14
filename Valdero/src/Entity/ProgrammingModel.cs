/*
 * Names a programming model together with the scheduling and execution service names bound to it.
 * It controls its own serialization through ISerializable, writing three string entries and
 * reading them back in the special constructor. Identity is the name alone: Equals and GetHashCode
 * ignore both service names.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Valdero.Entity
{
    [Serializable]
    public class ProgrammingModel : ISerializable
    {
        private string name;
        private string schService;
        private string execService;

        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Programming Model name cannot be null or an empty string.", "Name");
                }

                name = value;
            }
        }

        public string SchedulingService
        {
            get { return schService; }
            set { schService = value; }
        }

        public string ExecutionService
        {
            get { return execService; }
            set { execService = value; }
        }

        public ProgrammingModel(string name)
            : this(name, null, null)
        {
        }

        public ProgrammingModel(string name, string schService, string execService)
        {
            Name = name;

            this.schService = schService;
            this.execService = execService;
        }

        /// <summary>
        /// Deserialization constructor; it assigns through the Name setter, so a stored null or
        /// empty name makes deserialization throw ArgumentException.
        /// </summary>
        public ProgrammingModel(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString("name");

            schService = info.GetString("schService");
            execService = info.GetString("execService");
        }

        /// <summary>
        /// The entry keys must match those read in the deserialization constructor; renaming one on
        /// either side breaks the round trip.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("name", name, typeof(String));
            info.AddValue("schService", schService, typeof(String));
            info.AddValue("execService", execService, typeof(String));
        }

        public override string ToString()
        {
            return name.ToString();
        }

        public override bool Equals(object obj)
        {
            ProgrammingModel p = obj as ProgrammingModel;

            if (p == null)
            {
                return false;
            }

            return (name == p.name);
        }

        /// <summary>
        /// Every constructor sets the name through the validating setter, so it is non-empty here
        /// and in ToString.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }
    }
}
