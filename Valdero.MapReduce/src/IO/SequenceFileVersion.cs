using System;

namespace Valdero.MapReduce.IO
{
    /// <summary>
    /// Version of the sequence file.
    /// </summary>
    internal enum SequenceFileVersion
    {
        /// <summary>
        /// Values follow declaration order: 0 and 1.
        /// </summary>
        WITH_METADATA,
        COMPRESS
    }
}
