using System;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// This class represents the definition of an environment variable.
    /// </summary>
    /// <remarks>
    /// It might be used to specify the placement for executing an application on a certain node for which some specific environment variables
    /// have been defined.
    /// </remarks>
    [Serializable]
    public sealed class EnvironmentVariable
    {

        private string name;

        /// <summary>
        /// The name of this environment variable
        /// </summary>
        /// <value>The name of the variable</value>
        /// <exception cref="ArgumentNullException">then the specified name is null or empty or blank</exception>
        public String Name
        {
            get { return name; }
            set 
            {
                SetName(value);
            }
        }

        private string value;

        /// <summary>
        /// The value of this environment variable
        /// </summary>
        /// <value>The values of this environment variable</value>
        public String Value
        {
            get { return value; }
            set 
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Creates a new instance of an environment variable
        /// </summary>
        /// <param name="name">the name of the environment variable</param>
        /// <param name="value">the value of the environment variable</param>
        /// <exception cref="ArgumentNullException">then the specified name is null or empty or blank</exception>
        public EnvironmentVariable(String name, String value)
        {
            SetName(name);
            this.value = value;
        }

        private void SetName(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", "The name of an environment variable cannot be null!");
            }
            if (name.Trim() == String.Empty)
            {
                throw new ArgumentNullException("name", "The name of an environment variable cannot be an empty string or a blank string!");
            }
            this.name = name;
        }
    }
}
