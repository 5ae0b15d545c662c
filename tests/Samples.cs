using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>Where the sample mailboxes that .ci/run fetches are found: samples/ at the root.</summary>
    internal static class Samples
    {
        internal static string Root
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "OSTReader.sln")))
                    dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir ?? ".", "samples");
            }
        }

        /// <summary>The path of a sample; a missing sample fails the test that needs it.</summary>
        internal static string Get(string p_strName)
        {
            string strPath = Path.Combine(Root, p_strName);
            Assert.True(File.Exists(strPath), "sample missing: " + strPath + " (run .ci/run to fetch it)");
            return strPath;
        }
    }
}
