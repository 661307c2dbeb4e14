/*
 * Shared base for authentication providers: subclasses supply DoAuthenticate and DoGetCredentials,
 * and the base adds a file-backed map from serialized credential payloads to the user IDs tied to
 * them. AssociateUser loads that map, adds the user under the credential's payload and writes the
 * whole map back. GetCredential turns an incoming payload into a credential; for user credentials
 * it looks the user up in the map and returns the stored credential instead. The map is read from
 * the SecurityMapping file again on each use, not held in memory.
 */
namespace Valdero.Security
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Base class for all security providers. Provides the basic common foundation
    /// for all the security actions.
    /// </summary>    
    public abstract class AuthenticationProviderBase : IAuthenticationProvider
    {
        #region Members

        /// <summary>
        /// The path is relative, so it resolves against the process's current directory.
        /// </summary>
        private string securityConfig = "security.dat";

        #endregion

        #region Properties

        public string SecurityMapping
        {
            get { return this.securityConfig; }
            set { this.securityConfig = value; }
        }

        public abstract Type AcceptedCredentials { get; }

        #endregion

        #region Public Methods

        public Boolean Authenticate(ICredential credential)
        {
            Boolean returnVal = false;
            // A null credential returns false without reaching DoAuthenticate.
            if (credential != null)
            {
                ICredential icredential = credential;
                UserCredentials usercredential = credential as UserCredentials;

                returnVal = this.DoAuthenticate(icredential);     
            }

            return returnVal;
        }

        public bool AssociateUser(string userId, ICredential credentials)
        {
            Boolean returnVal = false;
            
            // Only credentials of the AcceptedCredentials type, or a subtype, are stored. Any
            // other type returns false and leaves the file untouched.
            if(AcceptedCredentials.IsAssignableFrom(credentials.GetType()))
            {
                Dictionary<byte[], List<string>> securityMappings = LoadCredentialsMapping();
                if (securityMappings == null)
                {
                    // The stored map could not be read; writing over it would erase its associations.
                    return false;
                }
                byte[] payload = credentials.ToByte();
                // Dictionary keys of type byte[] compare by reference, so the payload is swapped
                // for an equal key that already exists. Without this, ContainsKey below would miss
                // it and a second entry for the same bytes would be added.
                foreach (byte[] key in securityMappings.Keys)
                {
                    if (System.Linq.Enumerable.SequenceEqual(key, payload))
                    {
                        payload = key;
                    }
                }

                List<string> users = new List<string>();
                if (securityMappings.ContainsKey(payload))
                {
                    users = securityMappings[payload];
                }
                else
                {
                    securityMappings.Add(payload, users);
                }
                // Associating the same user twice keeps a single entry, but the file is still
                // rewritten.
                if (!users.Contains(userId))
                {
                    users.Add(userId);
                }

                // The whole map is serialized and overwrites the file on every successful
                // association.
                IOUtil.WriteByteArrayToFile(this.securityConfig, 
                    IOUtil.Serialize(securityMappings));
                returnVal = true;
            }            

            return returnVal;
        }

        public virtual Boolean IsSecurityRequired()
        {
            return true;
        }

        public ICredential GetCredential(byte[] payload)
        {
            ICredential returnVal = null;

            //if user credentials are getting created from byte payload
            UserCredentials usercredential = null;
            try
            {
                // First tries to read the payload as a serialized UserCredentials. Any failure,
                // including a type refused by the binder, leaves usercredential null.
                BinaryFormatter deserializer = new BinaryFormatter();
                deserializer.Binder = new CredentialTypeBinder();
                using (MemoryStream buffer = new MemoryStream(payload))
                {
                    usercredential = (UserCredentials) deserializer.Deserialize(buffer);
                }
            }
            catch (Exception)
            {
            }
            
            if(usercredential == null)
            {
                // Payloads that are not user credentials are handed to the subclass to interpret.
                returnVal = this.DoGetCredentials(payload);
            }
            else
            {
                returnVal = MapUserCredentials(usercredential);
            }
            return returnVal;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Performs the operation to authenticate the given user on the grid when
        /// this user itself is requesting it.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <returns><b>True</b> if the user has gain the key, otherwise <b>false</b>.</returns>
        protected abstract Boolean DoAuthenticate(ICredential userCredentials);

        /// <summary>
        /// Performs the actual retrieval of the credentials.
        /// </summary>
        /// <param name="payload">The message.</param>
        /// <returns>The user credentials.</returns>
        protected abstract ICredential DoGetCredentials(byte[] payload);

        public bool Authenticate(ICredential credential, out AuthenticationErrorDetails details)
        {
            return DoAuthenticate(credential, out details);
        }

        protected virtual Boolean DoAuthenticate(ICredential userCredentials, out AuthenticationErrorDetails details)
        {
            // The base version records only the credential Id, which is null when the Id is not a
            // string, with code UNKNOWN. ErrorString renders that code as "Unknown Error".
            details = new AuthenticationErrorDetails(userCredentials.Id as String, AuthenticationErrorCode.UNKNOWN);
            return this.DoAuthenticate(userCredentials);
        }

        #endregion

        #region Private Methods

        private ICredential MapUserCredentials(UserCredentials userCredentials)
        {
            ICredential returnVal = userCredentials;
            // When security is not required, the user credential is returned exactly as received.
            if(IsSecurityRequired())
            {
                Dictionary<byte[], List<string>> securityMappings = LoadCredentialsMapping();
                if(securityMappings != null)
                {
                    // Keys are scanned in dictionary order and the first payload whose user list
                    // holds the username wins. That stored payload is then decoded through
                    // GetCredential again.
                    foreach (byte[] payload in securityMappings.Keys)
                    {
                        if (securityMappings[payload].Contains(userCredentials.Username))
                        {
                            returnVal = GetCredential(payload);
                            break;
                        }
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns an empty map when the file does not exist, and the stored map when it reads
        /// back. It returns null when the file exists but cannot be read or deserialized, and
        /// AssociateUser takes that null as a reason not to overwrite the file.
        /// </summary>
        private Dictionary<byte[], List<string>> LoadCredentialsMapping()
        {
            Dictionary<byte[], List<string>> securityMappings = null;
            try
            {
                if (File.Exists(SecurityMapping))
                {
                    byte[] serializedMap = IOUtil.ReadByteArrayFromFile(SecurityMapping);
                    securityMappings = ((Dictionary<byte[], List<string>>)IOUtil.Deserialize(serializedMap));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The empty map is created only when no file exists, so a present but unreadable
                // file still yields null.
                if (securityMappings == null && !File.Exists(SecurityMapping))
                {
                    //If no map exist, which is the case first time user try to logon
                    //to valdero, initialize security map
                    securityMappings = new Dictionary<byte[], List<string>>();
                }
            }
            return securityMappings;
        }


        /// <summary>
        /// Binds the types of a user credential alone, so a payload of any other type is refused
        /// before an object of it is made.
        /// </summary>
        private class CredentialTypeBinder : DynamicTypeBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                // Only these two types may be created during deserialization. Anything else throws
                // a SerializationException, which GetCredential catches and treats as a payload
                // that is not a user credential.
                if (type != typeof(UserCredentials) && type != typeof(List<string>))
                {
                    throw new SerializationException("Not a user credential: " + typeName);
                }
                return type;
            }
        }

        #endregion

    }
}
