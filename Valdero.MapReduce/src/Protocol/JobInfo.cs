/*
 * Holds everything the scheduler needs to run one job: names and assemblies of mapper, reducer and
 * combiner, key and value types of both phases, module dependencies, partition count, attempt and
 * replica counts, where the input lives, the user's credentials, the initial file list and user
 * parameters. It is marked [Serializable] without implementing ISerializable, so the runtime
 * serializes its private fields directly and every field type must itself be serializable.
 * MapReduceManager puts an instance built by CreateJobInfo into the submission message it sends to
 * the scheduler.
 */
using System;
using System.Collections.Generic;

using Valdero;
using Valdero.Data.Entity;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class JobInfo
    {
        #region private fields

        private string jobName;
        private string mapperName;
        private string reducerName;
        private string combinerName;
        private string mapperAssemblyName;
        private string reducerAssemblyName;
        private string combinerAssemblyName;
        private Type mapKeyType;
        private Type mapValueType;
        private Type reduceKeyType;
        private Type reduceValueType;
        /// <summary>
        /// Starts as an empty list, but the DepModules setter accepts null, unlike InitialFiles.
        /// </summary>
        private IList<ModuleDependency> depModules = new List<ModuleDependency>();
        private int numPar;
        private bool reducerAsCombiner;
        private bool syncReduce;
        /// <summary>
        /// attempts and replicas default to 1, while numPar defaults to 0 until NumPartition is
        /// set.
        /// </summary>
        private int attempts = 1;
        private int replicas = 1;
        private bool inputInWinDFS;
        private bool inputInSimFTPServer;
        private bool keepInputsInSimFTPServer;

        // the security token/credentials used to communicate with the scheduler
        private byte[] credentials;
        /// <summary>
        /// Starts empty, and the InitialFiles setter refuses null, so this list is never null.
        /// </summary>
        private IList<string> initialFiles = new List<string>();

        private PropertyGroup parameters;

        #endregion

        #region Accessors & Mutators

        public string JobName
        {
            get { return jobName; }
            set { jobName = value; }
        }

        public string MapperName
        {
            get { return mapperName; }
            set { mapperName = value; }
        }

        public string ReducerName
        {
            get { return reducerName; }
            set { reducerName = value; }
        }

        public string CombinerName
        {
            get { return combinerName; }
            set { combinerName = value; }
        }

        public string MapperAssembly
        {
            get { return mapperAssemblyName; }
            set { mapperAssemblyName = value; }
        }

        public string ReducerAssembly
        {
            get { return reducerAssemblyName; }
            set { reducerAssemblyName = value; }
        }

        public string CombinerAssembly
        {
            get { return combinerAssemblyName; }
            set { combinerAssemblyName = value; }
        }

        public Type MapKeyType
        {
            get { return mapKeyType; }
            set { mapKeyType = value; }
        }

        public Type MapValueType
        {
            get { return mapValueType; }
            set { mapValueType = value; }
        }

        public Type ReduceKeyType
        {
            get { return reduceKeyType; }
            set { reduceKeyType = value; }
        }

        public Type ReduceValueType
        {
            get { return reduceValueType; }
            set { reduceValueType = value; }
        }

        /// <summary>
        /// Exposes the live list, so adding through the getter changes this job's dependencies
        /// directly.
        /// </summary>
        public IList<ModuleDependency> DepModules
        {
            get { return depModules; }
            set { depModules = value; }
        }

        // partition/reducer configuration
        public int NumPartition
        {
            get { return numPar; }
            set { numPar = value; }
        }

        /// <summary>
        /// UseCombiner reads and writes reducerAsCombiner; the two names refer to the same flag.
        /// </summary>
        public bool UseCombiner
        {
            get { return reducerAsCombiner; }
            set { reducerAsCombiner = value; }
        }

        public bool SynchReduce
        {
            get { return syncReduce; }
            set { syncReduce = value; }
        }

        public int Attempts
        {
            get { return attempts; }
            set { attempts = value; }
        }

        public int Replicas
        {
            get { return replicas; }
            set { replicas = value; }
        }

        /// <summary>
        /// This and the next two flags are independent booleans describing where input is held;
        /// nothing here keeps them mutually exclusive.
        /// </summary>
        public bool InputInWinDFS
        {
            get { return inputInWinDFS; }
            set { inputInWinDFS = value; }
        }

        public bool InputInSimFTPServer
        {
            get { return inputInSimFTPServer; }
            set { inputInSimFTPServer = value; }
        }

        public bool KeepInputsInSimFTPServer
        {
            get { return keepInputsInSimFTPServer; }
            set { keepInputsInSimFTPServer = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes its bytes changes the job's
        /// credentials.
        /// </summary>
        public byte[] UserCredentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        // separated collection of file name
        public IList<string> InitialFiles
        {
            get { return initialFiles; }
            // Throws InvalidOperationException on null, keeping the list non-null for readers; an
            // empty list is accepted.
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException("InitialFiles property cannot be set to null!");
                }
                initialFiles = value;
            }
        }

        public PropertyGroup UserParameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
        #endregion
    }
}
