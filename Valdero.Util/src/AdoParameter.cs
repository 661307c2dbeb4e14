/*
 * Holds one named, typed value that AdoStoreSupport copies into an ADO.NET command parameter. Two
 * instances count as equal when their names match ignoring case; value and type play no part in
 * equality.
 */
using System;
using System.Data;

namespace Valdero {
    public class AdoParameter {
        protected string name;
        protected object value;
        protected DbType type;

        public string Name {
            get { return name; }
            set {
                // Same rule as the constructor: a null or empty name is rejected, so Name is never
                // empty once set.
                if (string.IsNullOrEmpty(value)) {
                    throw new ArgumentException("Name", "name cannot be null or an empty string");
                }
                name = value;
            }
        }

        public Object Value {
            get { return value; }
            set {
                this.value = value;
            }
        }

        public DbType Type {
            get { return type; }
            set {
                type = value;
            }
        }

        /// <summary>
        /// Leaves the value null.
        /// </summary>
        public AdoParameter(string name, DbType type) : this(name, type, null) {

        }

        public AdoParameter(string name, DbType type, Object value) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("Parameter name cannot be null or empty", "name");
            }
            this.name = name;
            this.value = value;
            this.type = type;
        }

        public override bool Equals(object obj) {
            AdoParameter parameter = obj as AdoParameter;
            if (parameter == null) {
                return false;
            }
            return Equals(parameter);
        }

        public bool Equals(AdoParameter parameter) {
            // Compares ignoring case, so "Id" and "ID" are equal even when their values or DbTypes
            // differ.
            int comparison = string.Compare(this.name, parameter.name, true);
            return comparison == 0;
        }

        public override int GetHashCode() {
            return name.GetHashCode();
        }
    }
}
