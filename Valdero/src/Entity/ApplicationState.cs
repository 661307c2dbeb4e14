using System;

namespace Valdero.Entity
{
    /// <summary>
    /// This enumerated type contains the possible values of an application state as
    /// returned by <see cref="Valdero.Entity.IApplicationManager"/>.
    /// 
    /// The application state can be one of the following:
    /// <list type="bullet">
    ///     <item>
    ///         <term><see cref="ApplicationState.Unsubmitted"/></term>
    ///         <description>the application has not been submitted.</description>
    ///     </item>
    ///     
    ///     <item>
    ///         <term><see cref="ApplicationState.Submitted"/></term>
    ///         <description>the application has been submitted to Valdero.</description>
    ///     </item>
    ///     
    ///     <item>
    ///         <term><see cref="ApplicationState.Running"/></term>
    ///         <description>the application is executing, some of its
    ///         components may be scheduled on different processors.</description>
    ///     </item>
    ///     
    ///     <item>
    ///         <term><see cref="ApplicationState.Finished"/></term>
    ///         <description>the application has successfully executed all
    ///         its components.</description>
    ///     </item>
    /// </list>
    /// 
    /// <seealso cref="Valdero.Entity.WorkUnitState"/>
    /// <seealso cref="Valdero.Entity.IApplicationManager"/>
    /// </summary>
    [Flags]
    public enum ApplicationState
    {
        /// <summary>
        /// The values are powers of two, so states can be combined with bitwise OR. For example,
        /// Running | Paused is 4 | 64 = 68.
        /// </summary>
        Unsubmitted = 1,
        Submitted = 2,
        Running = 4,
        Finished = 8,
        Error = 16,
        Unknown = 32,
        Paused = 64,
        Completed = Finished,
        Aborted = 128,
        ExternPending = 256
    }
}
