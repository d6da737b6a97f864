using System;
using System.Text;

namespace Dalvonia
{
    public static class Platform
    {
        /// <summary>
        /// One 64-bit hash (FNV-1a) of the path text, the key of the snapshot table, its cache and
        /// the browser cache.
        /// </summary>
        public static ulong ComputeHashEx(string sText)
        {
            ulong ullHash = 14695981039346656037ul;
            foreach (byte b in Encoding.UTF8.GetBytes(sText ?? String.Empty))
            {
                ullHash ^= b;
                ullHash *= 1099511628211ul;
            }
            return ullHash;
        }
    }
}
