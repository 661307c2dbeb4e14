/*
 * Bundles a work unit for submission with its module dependencies, the storage server URI, a flag
 * for shared files and a property group of metadata. The unit is fixed at construction and must be
 * non-null, while the other values can be reassigned.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    [Serializable]
    public class WorkUnitSubmissionInfo
    {
        private string storageServerUri;
        private WorkUnit submitUnit;
        private bool requireShareFiles = false;
        private IList<ModuleDependency> dependencies;
        private PropertyGroup metatada;

        public string StorageServerUri
        {
            get { return storageServerUri; }
            set { storageServerUri = value; }
        }

        public WorkUnit SubmitWorkUnit
        {
            get { return submitUnit; }
        }

        /// <summary>
        /// Read through to the wrapped unit, so it always matches the unit's current Id;
        /// ReservationId works the same way.
        /// </summary>
        public string WorkUnitId
        {
            get { return SubmitWorkUnit.Id; }
        }

        public string ReservationId
        {
            get { return SubmitWorkUnit.ReservationId; }
        }

        public bool RequireShareFiles
        {
            get { return requireShareFiles; }
            set { requireShareFiles = value; }
        }

        public IList<ModuleDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }

        public PropertyGroup Metadata
        {
            get { return metatada; }
            set { metatada = value; }
        }

        public WorkUnitSubmissionInfo(WorkUnit submitUnit, IList<ModuleDependency> dependencies)
            : base()
        {
            if (submitUnit == null)
            {
                throw new ArgumentNullException("The submitted work unit cannot be null.", "submitUnit");
            }

            this.submitUnit = submitUnit;
            // Dependencies are stored as given and may be null.
            this.dependencies = dependencies;
        }
    }
}
