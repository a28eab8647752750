using System;

namespace ObdeTro
{
    /// <summary>
    /// The operating system this setup runs on
    /// </summary>
    public static class OperatingSystem
    {
        /// <summary>
        /// Version (Major, Minor) of the running operating system
        /// </summary>
        public static Version OSVersion
        {
            get
            {
                return Environment.OSVersion.Version;
            }
        }

        /// <summary>
        /// Tests the bitness of the running operating system
        /// </summary>
        /// <returns>True on a 64 bit operating system</returns>
        public static bool Is64()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
