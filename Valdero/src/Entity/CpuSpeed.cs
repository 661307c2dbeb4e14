namespace Valdero.Entity
{
    /// <summary>
    /// This enumeration represents the abstraction level of the CPU speed. 
    /// The values (currently <see cref="CpuSpeed.Low"/>, 
    /// <see cref="CpuSpeed.Medium"/> and <see cref="CpuSpeed.High"/>)
    /// will only be meaningfull when used in a general hardware requirement 
    /// specification. 
    /// You can compare CpuSpeed using basic comparison operators: this opens 
    /// the way for matchmaking with hardware configurations.
    /// </summary>
    public enum CpuSpeed
    {
        /// <summary>
        /// Low speed
        /// </summary>
        Low,
        /// <summary>
        /// Medium speed
        /// </summary>
        Medium,
        /// <summary>
        /// Fast machines
        /// </summary>
        High,
    }
}
