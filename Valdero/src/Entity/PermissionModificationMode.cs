namespace Valdero.Entity
{
    /// <summary>
    /// Specifies options to modify permission file.
    /// </summary>
    public enum PermissionModificationMode
    {
        /// <summary>
        /// Modes for changing a permission file, ranging from adding entries to removing them.
        /// </summary>
        APPEND,
        UPDATE,
        RECONFIG,
        REMOVE,
    }
}
