/*
 * Base for data-access classes. It resolves a provider factory from a provider invariant name,
 * opens connections with it, builds stored-procedure commands from AdoParameter lists, and reads
 * binary columns into byte arrays. DbProviderString must be set before OpenConnection, because the
 * factory is only resolved in that setter, and DbConnectionString supplies the string each new
 * connection uses. ParamMarker is prefixed to names only by CreateStoreProcedureCommand; the
 * AddParameter overloads use names exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Valdero {
    public abstract class AdoStoreSupport : IAdoStore {
        protected static Logger logger = new Logger();

        public string DbProviderString {
            get { return provider; }
            set {
                provider = value;
                if (provider != null) {
                    // The factory is resolved as soon as the name is assigned, so an unregistered
                    // provider fails here rather than at OpenConnection.
                    dataProvider = DbProviderFactories.GetFactory(provider);
                }
            }
        }

        public String ParamMarker {
            get { return paramMarker; }
            set { paramMarker = value; }
        }

        public string DbConnectionString {
            get { return connectionString; }
            set { connectionString = value; }
        }

        protected DbProviderFactory factory = null;

        private string paramMarker = "@";

        private DbProviderFactory dataProvider = null;

        private string provider = null;

        private string connectionString = null;

        protected AdoStoreSupport() {

        }

        public DbConnection OpenConnection() {
            DbConnection theConnection = null;
            try {
                theConnection = dataProvider.CreateConnection();
                theConnection.ConnectionString = this.DbConnectionString;
                theConnection.Open();
            } catch (Exception ex) {
                theConnection = null;
                logger.Error(ex.Message, ex);
            }

            return theConnection;
        }

        public IDbCommand CreateStoreProcedureCommand(String commandName,
                                                      IList<AdoParameter> parameters,
                                                      IDbConnection connection,
                                                      IDbTransaction transaction) {
            IDbCommand command = connection.CreateCommand();
            command.CommandText = commandName;
            command.CommandType = CommandType.StoredProcedure;
            if (transaction != null) {
                command.Transaction = transaction;
            }

            foreach (AdoParameter parameter in parameters) {
                IDbDataParameter param = command.CreateParameter();
                // With the default marker "@", a parameter named "Id" is sent as "@Id".
                param.ParameterName = string.Format("{0}{1}", paramMarker, parameter.Name);
                param.Value = parameter.Value;
                param.DbType = parameter.Type;
                command.Parameters.Add(param);
            }

            return command;
        }

        /// <summary>
        /// Copies the field in 1024-byte chunks, advancing the offset until GetBytes returns 0. For
        /// example, a 2500-byte value is read as 1024, 1024 and 452 bytes, then 0 ends the loop.
        /// </summary>
        public byte[] ReadStream(IDataReader reader, int fieldNum) {
            long bytesRead = 0;
            int bufLen = 1024;
            byte[] tempBuffer = new byte[bufLen];
            MemoryStream stream = new MemoryStream(bufLen);

            int index = 0;
            while ((bytesRead = reader.GetBytes(fieldNum, index, tempBuffer, 0, bufLen)) > 0) {
                stream.Write(tempBuffer, 0, (int)bytesRead);
                index += (int)bytesRead;
            }

            byte[] data = stream.ToArray();
            stream.Close();
            return data;
        }

        /// <summary>
        ///  Read Varbinary or Image data using specfied length.
        /// </summary>
        public byte[] ReadStream(IDataReader reader, int fieldNum, long length) {
            // The buffer is allocated at exactly this length and indexed with int offsets, so any
            // length that does not fit below Int32.MaxValue is refused up front.
            if (length >= Int32.MaxValue) {
                throw new Exception(String.Format("ReadStream: [length: {0}], data too big!", length));
            }
            byte[] buf = new byte[length];
            long bytesRead = -1L;
            int index = 0;

            while (bytesRead != 0) {
                //read the rest of the data
                int remainder = (int) (length - index);
                // Each call asks for everything still missing and writes it at the same offset in
                // buf, so partial reads fill the buffer in order.
                bytesRead = reader.GetBytes(fieldNum, index, buf, index, remainder);
                if (bytesRead <= 0) {
                    continue;
                }

                index += (int) bytesRead;
                if (index == length) {
                    // Forces the loop to end once the buffer is full.
                    bytesRead = 0;
                }
            }

            // A zero return before the buffer is full ends the loop early, and the short read is
            // reported here. For example, a length of 100 with only 60 bytes available throws with
            // read: 60.
            if (index != length) {
                throw new Exception(String.Format("ReadStream: [field: {0}, length: {1}, read: {2}], Invalid data!",
                                                   fieldNum, length, index));
            }
            return buf;
        }

        public string FormatDate(DateTime time) {
            return FormatDate(time, false, false);
        }

        /// <summary>
        /// With the flags set, the DateTime.MinValue or MaxValue sentinels map to null rather than
        /// a formatted string. Otherwise the value is formatted as year-month-day with a 24-hour
        /// time.
        /// </summary>
        public string FormatDate(DateTime time, bool bCheckMin, bool bCheckMax) {
            if (bCheckMin) {
                if (time == DateTime.MinValue) {
                    return null;
                }
            }

            if (bCheckMax) {
                if (time == DateTime.MaxValue) {
                    return null;
                }
            }
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public int AddParameter(IDbCommand command, String name, DbType type, object value) {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.ParameterName = name;
            parameter.Value = value;
            // Returns the index that the command's parameter collection assigns to the new
            // parameter.
            return command.Parameters.Add(parameter);
        }

        public int AddParameter(IDbCommand command, AdoParameter parameter) {
            IDbDataParameter param = command.CreateParameter();
            param.DbType = parameter.Type;
            param.ParameterName = parameter.Name;
            param.Value = parameter.Value;
            return command.Parameters.Add(param);
        }
    }
}
