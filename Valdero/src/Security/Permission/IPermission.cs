namespace Valdero.Security.Permission
{
    /// <summary>
    /// Permission Object Interface.
    /// </summary>
    public interface IPermission
    {
        /// <summary>
        /// Gets the permission name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Set the action. The operations associated with this permission.
        /// </summary>
        string Actions { get; set; }
        
        /// <summary>
        /// Guard object figuring its ability to handle the permission request.
        /// </summary>
        /// <param name="guardObject"></param>
        void Guard(object guardObject);
    }
}
