// STAND-IN: the platform abstraction layer (PAL) that manages remote machines is not part of this
// source. This is the log-on account of a machine, as the provisioning service builds it.
namespace Valdero.PAL.Management.Model
{
    /// <summary>
    /// User name and password to log on to a machine.
    /// </summary>
    public class UserAccount
    {
        private readonly string username;
        private readonly string password;

        /// <summary>
        /// Creates an account.
        /// </summary>
        public UserAccount(string username, string password)
        {
            this.username = username;
            this.password = password;
        }
    }
}
