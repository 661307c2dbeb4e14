/*
 * Wraps the Windows networking API (mpr.dll) to open and close connections to a remote host and to
 * check whether a disk share on that host is already connected. Each public method is static and
 * holds no state, so each call stands on its own. CreateNetworkConnection and
 * CancelNetworkConnection pass straight through to the native calls and return their integer
 * codes. HasNetworkConnection enumerates the current connections through an open/enumerate/close
 * handle sequence and matches remote names against the host.
 */
using System;
using System.Runtime.InteropServices;

namespace Valdero.MapReduce.SimFTP
{
    /// <summary>
    /// Wraps the Windows Api for creating network connections.
    /// </summary>
    public class WindowsNetworking
    {
        [DllImport("mpr.dll")]
        static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);
        [DllImport("mpr.dll")]
        static extern int WNetCancelConnection2(string name, int flags, bool force);
        [DllImport("kernel32.dll")]
        static extern int GetLastError();
        [DllImport("mpr.dll")]
        static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);
        [DllImport("mpr.dll")]
        static extern int WNetOpenEnum(RESOURCE_SCOPE dwScope, RESOURCE_TYPE dwType, RESOURCE_USAGE dwUsage, [In, MarshalAs(UnmanagedType.AsAny)] object lpNetResource, out IntPtr lphEnum);
        [DllImport("mpr.dll")]
        static extern int WNetCloseEnum(IntPtr hEnum);
        enum RESOURCE_SCOPE : int
        {
            RESOURCE_CONNECTED = 0x00000001,
            RESOURCE_GLOBALNET = 0x00000002,
            RESOURCE_REMEMBERED = 0x00000003,
            RESOURCE_RECENT = 0x00000004,
            RESOURCE_CONTEXT = 0x00000005
        }
        enum RESOURCE_TYPE : int
        {
            RESOURCETYPE_ANY = 0x00000000,
            RESOURCETYPE_DISK = 0x00000001,
            RESOURCETYPE_PRINT = 0x00000002,
            RESOURCETYPE_RESERVED = 0x00000008
        }
        enum RESOURCE_USAGE : int
        {
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER = 0x00000002,
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
            RESOURCEUSAGE_SIBLING = 0x00000008,
            RESOURCEUSAGE_ATTACHED = 0x00000010,
            /// <summary>
            /// Combined mask: CONNECTABLE, CONTAINER and ATTACHED, so 0x01 + 0x02 + 0x10 = 0x13.
            /// </summary>
            RESOURCEUSAGE_ALL = 0x00000013
        }
        enum RESOURCE_DISPLAYTYPE : int
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
            RESOURCEDISPLAYTYPE_TREE = 0x0000000a,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b
        }
        /// <summary>
        /// Declared as a class with sequential layout, so it is passed by reference where the
        /// native call expects a pointer, and its field order must match the native structure for
        /// PtrToStructure and SizeOf to read entries correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class NETRESOURCE
        {
            public RESOURCE_SCOPE dwScope = 0;
            public RESOURCE_TYPE dwType = RESOURCE_TYPE.RESOURCETYPE_ANY;
            public RESOURCE_DISPLAYTYPE dwDisplayType = RESOURCE_DISPLAYTYPE.RESOURCEDISPLAYTYPE_GENERIC;
            public RESOURCE_USAGE dwUsage = 0;
            public string lpLocalName = null;
            public string lpRemoteName = null;
            public string lpComment = null;
            public string lpProvider = null;
        }
        const int NO_ERROR = 0;
        const int CONNECT_UPDATE_PROFILE = 0x00000001;
        public static int CreateNetworkConnection(string hostnameOrIp, string user, string passwd)
        {
            NETRESOURCE netResource = new NETRESOURCE();
            netResource.dwType = RESOURCE_TYPE.RESOURCETYPE_ANY;
            netResource.lpRemoteName = string.Format(@"\\{0}", hostnameOrIp);
            string fullUser = string.Format(@"{0}\{1}", hostnameOrIp, user);
            int ret = WindowsNetworking.WNetAddConnection2(netResource, passwd, fullUser, 0);
            return ret;
        }
        public static int CancelNetworkConnection(string host)
        {
            // The name is passed unchanged, so callers must give it in the form used to connect,
            // such as "\\host". Passing true forces the cancel even if files are still open.
            int ret = WindowsNetworking.WNetCancelConnection2(host, CONNECT_UPDATE_PROFILE, true);
            if (NO_ERROR == ret) return ret;
            // On failure, the GetLastError value is returned instead of the call's own result.
            return GetLastError();
        }
        /// <summary>
        /// Determine if a network connection exists
        /// </summary>
        public static bool HasNetworkConnection(string host, string user, string passwd, out string failure)
        {
            // Builds the "\\host" prefix that remote share names are compared with below.
            string shareDir = string.Format(@"\\{0}",host);
            bool found = false;
            // Starts empty and collects the remote name of each share seen, separated by tabs, so
            // a caller that gets false can see which shares were listed. It also receives the
            // error text on failure.
            failure = "";
            int ret;
            IntPtr Enum = new IntPtr();
            try
            {
                // Lists only connected disk resources; a null container means the enumeration
                // starts at the root.
                ret = WNetOpenEnum(RESOURCE_SCOPE.RESOURCE_CONNECTED, RESOURCE_TYPE.RESOURCETYPE_DISK, RESOURCE_USAGE.RESOURCEUSAGE_CONNECTABLE, null, out Enum);

                if (ret != 0)
                {
                    failure = "Failed to do WNetOpenEnum()";
                    return false;
                }
                // WNetEnumResource can return multiple items at a time
                int count;
                int bufferSize = 16384;
                IntPtr buffer = Marshal.AllocHGlobal(bufferSize);

                for (; ; )
                {
                    // -1 asks for as many entries as fit. Both values are reset on every pass
                    // because the call overwrites them.
                    count = -1;
                    bufferSize = 16384;
                    ret = WNetEnumResource(Enum, ref count, buffer, ref bufferSize);
                    // Ends on any nonzero result, including the end of the list, or when no
                    // entries come back.
                    if (ret != 0 || count < 1) break;

                    NETRESOURCE res;
                    long pos = buffer.ToInt64();
                    for (int i = 0; i < count; i++)
                    {
                        res = (NETRESOURCE)Marshal.PtrToStructure( new IntPtr(pos), typeof(NETRESOURCE));
                        // Advances by the native structure size so that the next entry in the
                        // buffer is read.
                        pos += Marshal.SizeOf(res);
                        if (res.dwDisplayType == RESOURCE_DISPLAYTYPE.RESOURCEDISPLAYTYPE_SHARE)
                        {
                            failure += res.lpRemoteName + "\t";
                            // The match is a case-insensitive prefix test on the remote name up to
                            // the separator, so "\\host" does not match "\\host2\share".
                            if (res.lpRemoteName.ToLower().StartsWith(shareDir.ToLower() + @"\"))
                            {
                                found = true;
                                // This leaves only the loop over the current batch; enumeration
                                // continues with the next call.
                                break;
                            }
                        }
                    }
                }
                Marshal.FreeHGlobal(buffer);
                ret = WNetCloseEnum(Enum);
            }
            catch (Exception e)
            {
                // The exception text is appended to the share names already collected.
                failure += e.ToString();
                found = false;
            }
            return found;
        }
    }

    /// <summary>
    /// Gives a name to an integer result code so callers can compare a returned int against it.
    /// </summary>
    public enum StupidErrors
    {
        TooManyConnections = 7
    }
}
