using System;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace Valdero.MapReduce.Execution
{
    /// <summary>
    /// The SecurityConfig class represents a PermissionSet for
    /// executing a task.
    /// </summary>
    internal class SecurityConfig
    {
        /// <summary>
        /// The permissions to be used for executing a task.
        /// </summary>
        private PermissionSet permissions;

        private static String ConfigFile
        {
            get
            {
                String configFileName = String.Format("{0}.xml", typeof(SecurityConfig).FullName);
                return ConfigurationBase.GetConfigFilePath(configFileName);
            }
        }

        public SecurityConfig() : this(false)
        {
        }

        public SecurityConfig(Boolean bDefault)
        {
            if (bDefault)
            {
                this.permissions = this.GetDefaultPermissionSet();
            }
        }

        public static SecurityConfig Load()
        {
            SecurityConfig config = new SecurityConfig();
            TextReader reader = null;
            try
            {
                reader = File.OpenText(SecurityConfig.ConfigFile);
                String content = reader.ReadToEnd();
                PermissionSet permset = new PermissionSet(null);
                permset.FromXml(SecurityElement.FromString(content));
                config.permissions = permset;
            }
            finally
            {
                try
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                catch
                { }
            }
            return config;
        }

        public void Save()
        {
            FileStream fileStream = null;
            StreamWriter writer = null;
            try
            {
                fileStream = File.Create(SecurityConfig.ConfigFile);
                writer = new StreamWriter(fileStream);
                writer.Write(this.permissions.ToXml().ToString());
            }
            finally
            {
                try
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
                catch
                { }
            }
        }

        private PermissionSet GetDefaultPermissionSet()
        {
            PermissionSet permSet = new PermissionSet(null);

            // Adding permission for executing.
            IPermission execPermission = new SecurityPermission(
                SecurityPermissionFlag.Execution | SecurityPermissionFlag.SerializationFormatter
            );
            permSet.AddPermission(execPermission);
            return permSet;
        }
    }
}
