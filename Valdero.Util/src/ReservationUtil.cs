using System;

namespace Valdero
{
    /// <summary>
    /// Class ReservationUtil contains static methods to used by a number of pieces
    /// of code.
    /// </summary>
    public class ReservationUtil
    {
        #region Prefixes
        /// <summary>
        /// The RESERVATION_ID_PREFIX string is used as a prefix to the reservation id
        /// to identify the temporary reservation (requested from a ProvisioningService.
        /// </summary>
        public const string RESERVATION_ID_PREFIX = "T : ";
        #endregion

        #region Delimiters
        /// <summary>
        /// ProvisioningServiceURLAndPoolNameDelimiter is used to identify the provisioning
        /// service url and the pool name from a string containing both.
        /// </summary>
        public const string ProvisioningServiceURLAndPoolNameDelimiter = "@";
        #endregion

        #region Uri representation methods

        /// <summary>Returns true if a reservation id is a temporary reservation id</summary>
        /// <param name="reservationId"></param>
        /// <returns></returns>
        public static bool IsTemporaryReservation(string reservationId)
        {
            // Throws on a null id. For example "T : 42" counts as temporary, and "42" does not.
            return reservationId.StartsWith(RESERVATION_ID_PREFIX);
        }

        /// <summary>
        /// Gets the string containing the provisioning service url and the pool name.
        /// </summary>
        /// <param name="serviceUrl">The service url.</param>
        /// <param name="poolName">Name of the pool.</param>
        /// <returns>The string containing the serviceUrl and the poolName coherantly.</returns>
        public static string GetProvisioningServicePoolUrl(string serviceUrl, string poolName)
        {
            // For example "svc" and "poolA" give "svc@poolA". GetProvisioningServiceUrlAndPoolName
            // splits this back.
            return serviceUrl + ProvisioningServiceURLAndPoolNameDelimiter + poolName;
        }

        /// <summary>
        /// Returns true if url given is a provisioning service pool url.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        /// 	<c>true</c> if [is provisioning service pool url] [the specified URL]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsUrlAProvisioningServicePoolUrl(string url)
        {
            // Any occurrence of the delimiter anywhere in the string counts, not just one between
            // a url and a pool name.
            if (url.Contains(ProvisioningServiceURLAndPoolNameDelimiter))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the provisioning service url and pool name.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>array containing the url and the pool name.</returns>
        public static string[] GetProvisioningServiceUrlAndPoolName(string url)        
        {
            // Splits on every '@'. Either part containing one yields more than two elements, and a
            // string without it yields one element holding the whole input.
            return url.Split(ProvisioningServiceURLAndPoolNameDelimiter.ToCharArray());
        }


        /// <summary>
        /// Converts a URI and timeline to a string to make it possible to send these
        /// over the web service interface. 
        /// The string format that results from this method is 'uri#timeline'.
        /// </summary>
        /// <param name="uri">The uri of the resource.</param>
        /// <param name="timeline">The timeline of the reservation for this resource</param>
        /// <returns></returns>
        public static string GetResourceStringURI(string uri, int timeline)
        {
            // For example "res" and 3 give "res#3".
            return string.Format("{0}#{1}", uri, timeline);
        }
        #endregion
    }
}
