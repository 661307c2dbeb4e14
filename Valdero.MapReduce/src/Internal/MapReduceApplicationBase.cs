/*
 * Keeps a job's MapReduce settings as strings in the configuration's MapReduce property group and
 * exposes them as typed properties. Both constructors call SetupMapReduce. It either fills missing
 * or unparseable entries of an existing group with defaults, or creates the group with every
 * default, so the getters can parse the stored text afterwards. Setters write each value's string
 * form back into the same group, where anything else holding that configuration sees it.
 */
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Represents the common MapReduce applicaiton object that are either used
    /// as Job configuration for the MapReduce manager or used in the CLI 
    /// implementation to run a job from the command line.
    /// </summary>
    public class MapReduceApplicationBase<M, R, C, MGR> : ApplicationBase<MGR>
        where M : MapperBase
        where R : ReducerBase
        where C : ReducerBase
        where MGR : MapReduceManagerBase<M, R, C>, new()
    {
        #region Public Constants

        // Default number of attempt for each failed subtask
        public const int DefaultRetry = 3;
        // Default number of partitions
        public const int DefaultPartitions = 10;
        // Defautl log file
        public const string DefaultLogFile = "mapreduce.log";
        #endregion

        /// <summary>
        /// Set by SetupMapReduce in both constructors. Every property below reads and writes its
        /// entries.
        /// </summary>
        protected PropertyGroup mapReduceSetup;

        #region Public Semantics
        /// <summary>
        /// The number of reduce tasks and also the count of
        /// partitions.
        /// </summary>
        public int Partitions
        {
            get 
            {
                // The value is parsed on every read. int.Parse throws FormatException for text
                // that is not an integer; SetupMapReduce replaces such text with the default at
                // construction.
                int partitions =
                    int.Parse(this.mapReduceSetup["Partitions"]);
                return partitions;
            }
            
            set
            {
                // The value is stored as text, so 4 is written as "4" and read back by int.Parse.
                this.mapReduceSetup["Partitions"] = value.ToString();
            }
        }

        /// <summary>
        /// Whether need to use combiner.
        /// </summary>
        public bool UseCombiner
        {
            get
            {
                bool useCombiner =
                    bool.Parse(this.mapReduceSetup["UseCombiner"]);
                return useCombiner;
            }

            set
            {
                // bool.ToString writes "True" or "False", and bool.Parse accepts both when the
                // value is read back.
                this.mapReduceSetup["UseCombiner"] = value.ToString();
            }
        }

        /// <summary>
        /// Whether the reduce tasks need to run synchronously.
        /// </summary>
        public bool SynchReduce
        {
            get
            {
                bool synchReduce =
                    bool.Parse(this.mapReduceSetup["SynchReduce"]);
                return synchReduce;
            }

            set
            {
                this.mapReduceSetup["SynchReduce"] = value.ToString();
            }
        }

        /// <summary>
        /// Whether the input is ready and GetInputSplitNew method could be
        /// called directly. Otherwise, GetInputSplit method need to be called
        /// to find out the location of the actual data first.
        /// </summary>
        public bool IsInputReady
        {
            get
            {
                bool isInputReady =
                    bool.Parse(this.mapReduceSetup["IsInputReady"]);
                return isInputReady;
            }

            set
            {
                this.mapReduceSetup["IsInputReady"] = value.ToString();
            }
        }

        /// <summary>
        /// The number of attempts that are tried for each subtask in case
        /// of failure.
        /// </summary>
        public int Attempts
        {
            get 
            {
                int attempt =
                    int.Parse(this.mapReduceSetup["Attempts"]);
                return attempt;
            }

            set
            {
                this.mapReduceSetup["Attempts"] = value.ToString();
            }
        }

        /// <summary>
        /// The file where to log information about the execution.
        /// </summary>
        public string LogFile
        {
            // LogFile is not validated. Setup only adds the default name when the entry is absent.
            get { return this.mapReduceSetup["LogFile"]; }
            set { this.mapReduceSetup["LogFile"] = value; }
        }

        /// <summary>
        /// Controls whether the reduce output files are downloaded when the job ends.
        /// </summary>
        public bool FetchResults
        {
            get
            {
                bool isCollect =
                    bool.Parse(this.mapReduceSetup["FetchResults"]);
                return isCollect;
            }
            set
            {
                this.mapReduceSetup["FetchResults"] = value.ToString();
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Uses "MapReduceApplication" as the display name. The settings group is complete once
        /// construction returns.
        /// </summary>
        public MapReduceApplicationBase(Configuration configuration)
            : base("MapReduceApplication", configuration)
        {
            this.SetupMapReduce();
        }

        public MapReduceApplicationBase(
            string displayName,
            Configuration configuration)
            : base (displayName, configuration)
        {
            this.SetupMapReduce();
        }
        #endregion

        #region Private Field
        private List<string> resultFiles = new List<string>();
        #endregion

        #region Private Methods

        private void SetupMapReduce()
        {
            this.mapReduceSetup =
                this.configuration["MapReduce"];
            // With an existing group, valid values are kept and defaults are used only for missing
            // or unparseable keys. A group holding only Partitions="5" ends with Partitions 5 and
            // the other keys at their defaults.
            if (null != this.mapReduceSetup)
            {
                this.VerifyBoolProperty("UseCombiner", true);
                this.VerifyBoolProperty("FetchResults", true);
                this.VerifyBoolProperty("SynchReduce", true);
                this.VerifyBoolProperty("IsInputReady", false);
                this.VerifyIntegerProperty("Attempts", DefaultRetry);
                this.VerifyIntegerProperty("Partitions", DefaultPartitions);
                // LogFile is only checked for presence; an existing value is kept as it is.
                string logfile = mapReduceSetup["LogFile"];
                if(null == logfile)
                {
                    mapReduceSetup.Add(new Property("LogFile", DefaultLogFile));
                }
            }
            else
            {
                // With no group, one is created with every default, giving Partitions 10, Attempts
                // 3, UseCombiner and FetchResults true, and IsInputReady false.
                this.mapReduceSetup =
                    this.configuration.Add("MapReduce");
                this.mapReduceSetup.Add(
                    new Property("UseCombiner", true));
                this.mapReduceSetup.Add(
                    new Property("FetchResults", true));
                this.mapReduceSetup.Add(
                    new Property("IsInputReady", false));
                this.mapReduceSetup.Add(
                    new Property("SynchReduce", "true"));
                this.mapReduceSetup.Add(
                    new Property("Attempts", MapReduceApplicationBase<M, R, C, MGR>.DefaultRetry));
                this.mapReduceSetup.Add(
                    new Property("Partitions", MapReduceApplicationBase<M, R, C, MGR>.DefaultPartitions));
                this.mapReduceSetup.Add(
                    new Property("LogFile", MapReduceApplicationBase<M, R, C, MGR>.DefaultLogFile));
            }
        }

        /// <summary>
        /// Makes sure the entry holds text that bool.Parse accepts. A missing entry is added with
        /// the default, and unparseable text such as "yes" is replaced with "True" or "False". Text
        /// such as "false" or "TRUE" is kept, because TryParse ignores case.
        /// </summary>
        private void VerifyBoolProperty(string name, bool value)
        {
            string val_str = this.mapReduceSetup[name];
            if(null == val_str)
            {
                this.mapReduceSetup.Add(
                    new Property(name, value.ToString()));
            }
            else
            {
                bool val;
                bool result = bool.TryParse(val_str, out val);
                if(!result)
                {
                    this.mapReduceSetup[name] = value.ToString();
                }
            }
        }

        /// <summary>
        /// A missing or unparseable entry gets the default, so "ten" for Partitions becomes "10".
        /// Any text int.TryParse accepts is kept, including "0" or "-5", because no range is
        /// checked.
        /// </summary>
        private void VerifyIntegerProperty(string name, int value)
        {
            string val_str = this.mapReduceSetup[name];
            if (null == val_str)
            {
                this.mapReduceSetup.Add(
                    new Property(name, value.ToString()));
            }
            else
            {
                int val;
                bool result = int.TryParse(val_str, out val);
                if (!result)
                {
                    this.mapReduceSetup[name] = value.ToString();
                }
            }
        }
        #endregion
    }
}
