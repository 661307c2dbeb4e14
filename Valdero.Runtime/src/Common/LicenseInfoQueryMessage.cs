/*
 * A request addressed to the MembershipCatalogue service that carries no data of its own.
 */
using Valdero.Runtime;
using System;
namespace Valdero.Runtime.Common
{
    [Serializable]
    public class LicenseInfoQueryMessage : Valdero.Message
    {
        public LicenseInfoQueryMessage()
            : base("MembershipCatalogue")
        {
        }
    }
}
