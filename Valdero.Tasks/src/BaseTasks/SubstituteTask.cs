using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Valdero.Tasks.BaseTasks
{
    /// <summary>
    /// Represents a Task
    /// </summary>
    [Serializable]
    public class SubstituteTask : LocationAwareTask, IParameterizedTask
    {
        private string source;
        private string destination;
        private Dictionary<string, string> parameters;

        /// <summary>
        /// Gets or sets the source file name, including the path
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || (value.Trim() == string.Empty))
                    throw new ArgumentException("Source file path cannot be null, an empty string or a blank string.", "Source");

                source = value;
            }
        }

        /// <summary>
        /// Gets or sets the destination file name, including the path
        /// </summary>
        public string Destination
        {
            get
            {
                return destination;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || (value.Trim() == string.Empty))
                    throw new ArgumentException("Destination file path cannot be null, an empty string or a blank string.", "Destination");

                destination = value;
            }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <remarks>Cannot be null.</remarks>
        /// <value>The parameters.</value>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("The dictionarty of Parameters cannot be null!", "Parameters");
                parameters = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubstituteTask"/> class.
        /// </summary>
        public SubstituteTask()
        {
            this.parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubstituteTask"/> class using the source, destination, and the parameters as a Dictionary.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="parameters">The parameters.</param>
        public SubstituteTask(string source, string destination,
            Dictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(source) || (source.Trim() == string.Empty))
                throw new ArgumentException("Source file path cannot be null, an empty string or a blank string.", "source");

            if (string.IsNullOrEmpty(destination) || (destination.Trim() == string.Empty))
                throw new ArgumentException("Destination file path cannot be null, an empty string or a blank string.", "destination");

            if (parameters == null)
                throw new ArgumentNullException("The dictionarty of Parameters cannot be null!", "parameters");

            this.source = source;
            this.destination = destination;
            this.parameters = parameters;
        }

        #region Task Members

        /// <summary>
        /// Executes this task.
        /// </summary>
        protected override void DoExecute()
        {
            string dest = MapPath(this.destination, true);
            string sourc = MapPath(this.source);
            StreamWriter output = new StreamWriter(new FileStream(dest, FileMode.Create, FileAccess.Write));
            StreamReader input = new StreamReader(new FileStream(sourc,FileMode.Open,FileAccess.ReadWrite));

            string line = input.ReadLine();
            while (line != null)
            {
                foreach (string key in parameters.Keys)
                {
                    string value = parameters[key];
                    line = line.Replace(key, value);
                }

                output.WriteLine(line);

                line = input.ReadLine();
            }

            input.Close();
            output.Close();
        }

        #endregion

        #region IParameterizedTask Members


        /// <summary>
        /// Swaps the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void SwapParameters(Dictionary<string, string> parameters)
        {
            if (parameters != null)
            {
                foreach(KeyValuePair<string, string> param in parameters)
                {
                    if(this.parameters.ContainsKey(param.Key))
                    {
                        this.parameters[param.Key] = param.Value;
                    }
                }
            }
        }

        #endregion
    }
}
