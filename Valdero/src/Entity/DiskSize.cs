namespace Valdero.Entity
{
    /// <summary>
    /// Represents an abstraction level of the size of a disk. 
    /// The values (currently <see cref="DiskSize.Tiny"/>, 
    /// <see cref="DiskSize.Small"/>, <see cref="DiskSize.Normal"/>, 
    /// <see cref="DiskSize.Big"/> and <see cref="DiskSize.Huge"/>) will only
    /// be meaningfull when used in a general hardware requirement specification. 
    /// You can compare DiskSizes using basic comparison operators: 
    /// this opens the way for matchmaking with hardware configurations.
    /// </summary>
    public enum DiskSize
    {
        /// <summary>
        /// Very few bytes
        /// </summary>
        Tiny,
        /// <summary>
        /// A few bytes
        /// </summary>
        Small,
        /// <summary>
        /// Enough for a peaceful living :->
        /// </summary>
        Normal,
        /// <summary>
        /// More than current actual disks
        /// </summary>
        Big,
        /// <summary>
        /// More than I need for storing progressive diary files
        /// </summary>
        Huge,
    }
}
