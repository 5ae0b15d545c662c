using System.IO;
using PrinoVex.Recovery.Email;
using TORTEZA.Reader.Reader2;
using Xunit;

namespace Tests
{
    /// <summary>Format detection from the file header ([MS-PST] 2.2.2.6) through CheckFileFormat.</summary>
    public class FormatTests
    {
        /// <summary>
        /// The type is told from wVer before the reader is made, so a refused key still shows it
        /// and yields no reader. ANSI: no sample exists, so a header-only file with wVer 14.
        /// </summary>
        [Theory]
        [InlineData("enron.pst", "UNICODE")]
        [InlineData("pstextractortest@outlook.com.ost", "UNICODE_2013")]
        [InlineData(null, "ANSI")]
        public void HeaderTellsTheFormatAndAWrongKeyGivesNoReader(string p_strSample, string p_strType)
        {
            string strPath = p_strSample != null ? Samples.Get(p_strSample) : Path.GetTempFileName();
            if (p_strSample == null)
                File.WriteAllBytes(strPath, new byte[] { 0x21, 0x42, 0x44, 0x4E, 0, 0, 0, 0, 0x53, 0x4D, 14, 0 });

            CreateParam objParams = new CreateParam();
            PSTReaderManager objReader;
            Assert.False(PSTReaderManager.CheckFileFormat(strPath, out objReader, true, Path.GetTempPath(), "not-the-key", objParams));
            Assert.Null(objReader);
            Assert.Equal(p_strType, objParams.m_strFileType);
        }

        [Fact]
        public void NoMailboxHeaderNoType()
        {
            string strPath = Path.GetTempFileName();
            File.WriteAllText(strPath, "not a mailbox file");
            CreateParam objParams = new CreateParam();
            PSTReaderManager objReader;
            Assert.False(PSTReaderManager.CheckFileFormat(strPath, out objReader, true, Path.GetTempPath(), "not-the-key", objParams));
            Assert.Equal(string.Empty, objParams.m_strFileType);
        }
    }
}
