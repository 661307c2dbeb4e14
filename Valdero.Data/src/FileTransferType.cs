using System;

namespace Valdero.Data
{
    /// <summary>
    /// This enumeration identifies the direction of a file transfer.
    /// </summary>
    [Serializable]
    public enum FileTransferType
    {
        UPLOAD,
        DOWNLOAD
    }
}
