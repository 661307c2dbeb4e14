using System.Collections.Generic;

using Valdero.Runtime;
using Valdero.PAL;

namespace Valdero.Licensing
{
    /// <summary>
    /// License service
    /// </summary>
    public class LicenseService : ServiceBase, ILicenseService
    {
        /// <summary>
        /// Read once in the constructor. A license file replaced later takes effect only in a new
        /// instance.
        /// </summary>
        private ILicenseSpecification license;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseService"/> class.
        /// </summary>
        public LicenseService()
        {
            LicenseFactory factory = LicenseFactory.CreateLicenseFactory();
            // Construction never fails on a bad license because GetLicense falls back to the
            // default.
            license = factory.GetLicense();
        }
        
        #region ILicenseService Members

        /// <summary>
        /// Gets the max master nodes.
        /// </summary>
        /// <returns></returns>
        public int GetMaxMasterNodes()
        {
            return license.MaxMasterNodes;
        }

        /// <summary>
        /// Null for the default and unlimited licenses, and a new dictionary on each call for a
        /// file license.
        /// </summary>
        public Dictionary<string, string> GetLicenseMetadata()
        {
            return license.LicenseMetadata;
        }

        /// <summary>
        /// Gets the max worker nodes.
        /// </summary>
        /// <returns></returns>
        public int GetMaxWorkerNodes()
        {
            return license.MaxWorkerNodes;
        }

        #endregion

        #region ServiceBase Members

        /// <summary>
        /// Dos the continue.
        /// </summary>
        /// <returns></returns>
        protected override bool DoContinue()
        {
            return true;
        }

        /// <summary>
        /// Dos the pause.
        /// </summary>
        /// <returns></returns>
        protected override bool DoPause()
        {
            // Pausing is refused by always reporting failure.
            return false;
        }

        /// <summary>
        /// Dos the start.
        /// </summary>
        /// <returns></returns>
        protected override bool DoStart()
        {
            logger.Info("Using license {0}", license.GetType().ToString());

            return true;
        }

        /// <summary>
        /// Dos the stop.
        /// </summary>
        /// <returns></returns>
        protected override bool DoStop()
        {
            return true;
        }

        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public override Message HandleMessage(Message input)
        {
            // No messages are handled; every input gets a null reply.
            return null;
        }

        #endregion
    }
}
