using System;

using Valdero.Persistence;
using Valdero.Entity;

namespace Valdero.Scheduling.Runtime
{
    /// <summary>
    /// Defines an interface for schedulers in the Valdero system.
    /// </summary>
    /// <remarks>
    /// Different types of schedulers, tailored for the different scheduling models available
    /// in the system, can be created according to this interface.
    /// <para>
    /// Implementations of this interface are strictly service bound and service dependent
    /// according to the specification of the <see cref="IServiceNameAware" /> interface.
    /// </para>
    /// <para>
    /// Implementations are specific to one kind of <see cref="WorkUnit" />. This is defined in
    /// the corresponding implementation of the <see cref="IWorkUnitFactory" /> interface.
    /// </para>
    /// </remarks>
    public interface ISchedulingHandler : IServiceNameAware
    {
        /// <summary>
        /// Gets the scheduling model for which this scheduler is suited.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets or sets the application store for applications to be scheduled.
        /// </summary>
        IApplicationStore ApplicationStore { get; set; }

        /// <summary>
        /// Creates a working unit instance using the specified working unit and object bytecodes.
        /// </summary>
        /// <remarks>
        /// The bytecode is supposed to be the same working unit type of submission, query or submission info.
        /// </remarks>
        /// <param name="workUnit">The working unit.</param>
        /// <param name="objectInstance">The bytecode of the object.</param>
        /// <returns>An instance of <see cref="WorkUnit"/>, or null if cannot be created.</returns>
        WorkUnit UnWrapUnitInstance(WorkUnit workUnit, byte[] objectInstance);

        /// <summary>
        /// Serializes the model specific counterpart stored in the working unit into
        /// a byte array.
        /// </summary>
        /// <param name="workUnit">The working unit.</param>
        /// <returns>A byte array representing the serialized counterpart, or null if error detected.</returns>
        byte[] WrapUnitInstance(WorkUnit workUnit);

        /// <summary>
        /// Given a working unit this method produce a WorkUnitSubmissionInfo.
        /// </summary>
        /// <param name="workUnit">The work unit.</param>
        /// <returns>The submission info of the specific work unit doesnt matter if it is 
        /// a submission or a query</returns>
        WorkUnitSubmissionInfo ToSubmissionInfo(WorkUnit workUnit);

        /// <summary>
        /// Given a submission info present in the composition represents a work unit.
        /// </summary>
        /// <param name="submissionInfo">The submission info.</param>
        /// <returns>The work unit containing this submission info</returns>
        WorkUnit ToWorkUnit(WorkUnitSubmissionInfo submissionInfo);

        /// <summary>
        /// This method controls whether a work unit is compatible with a handler or not.
        /// </summary>
        /// <param name="workUnit">The work unit.</param>
        /// <returns>A Boolean value indicating whether the work unit type and the handler
        /// managing are compatible or not.</returns>
        bool IsTypeCompatible(WorkUnit workUnit);
    }
}
