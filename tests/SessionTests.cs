/*
 * Checks that a reader's state can be saved with Serialize and restored with DeSerialize into a
 * fresh reader that lists the same folders and reads the same first mail. The order matters: Open,
 * read, Serialize and Close on one reader, then Instance and DeSerialize on another. The other
 * tests check failure paths. The factory gives null when the key is wrong, and DeSerialize throws
 * on a missing session file and leaves the reader without folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>A reading session saved and restored: the restored reader reads without scanning.</summary>
    public class SessionTests
    {
        /// <summary>Each folder's path and item count, and the first mail found.</summary>
        private static List<string> read(PSTReader64Bit p_objReader, out Mail p_objFirstMail)
        {
            List<string> arrTree = new List<string>();
            p_objFirstMail = null;
            foreach (Folder objFolder in p_objReader.GetAllFolders())
            {
                arrTree.Add(objFolder.AbsolutePath + " " + objFolder.TotalRecoverableEmails);
                // The loop stops at the first item that casts to Mail. Later folders are still
                // listed but not searched, and an item that is not a Mail leaves the out value
                // null, so the search goes on.
                for (int i = 0; null == p_objFirstMail && i < objFolder.TotalRecoverableEmails; i++)
                {
                    object objItem;
                    int iType = 0;
                    if (objFolder.GetItem(i, out objItem, ref iType, new AttachFilterOptions()))
                        p_objFirstMail = objItem as Mail;
                }
            }
            return arrTree;
        }

        [Fact]
        public void RestoredSessionReadsTheSameTreeAndMail()
        {
            string strDest = Path.GetTempPath();
            // A new GUID names the session file, so separate runs never share or overwrite one.
            string strSession = Path.Combine(strDest, Guid.NewGuid() + ".session");
            PSTReader64Bit objScanned = Readers.Instance<PSTReader64Bit>(strDest);
            Assert.True(objScanned.Open(Samples.Get("enron.pst"), false, false));
            Mail objMail;
            List<string> arrTree = read(objScanned, out objMail);
            // Serialize has to run before Close, while the scanned reader still holds its folders
            // and items.
            objScanned.Serialize(strSession);
            objScanned.Close();

            PSTReader64Bit objRestored = Readers.Instance<PSTReader64Bit>(strDest);
            objRestored.DeSerialize(strSession);
            // The session file is deleted before the restored reader reads anything, so the reads
            // below must come from restored state and not from the file.
            File.Delete(strSession);
            Mail objRestoredMail;
            Assert.Equal(arrTree, read(objRestored, out objRestoredMail));
            // One folder must report 47 items. Without this, two empty trees would also compare
            // equal.
            Assert.Contains(arrTree, s => s.EndsWith(" 47"));
            // This keeps the subject and MD5 checks below meaningful, since a null first mail
            // would make them throw rather than fail.
            Assert.NotNull(objMail);
            Assert.Equal(objMail.Subject, objRestoredMail.Subject);
            Assert.Equal(objMail.MD5, objRestoredMail.MD5);
            objRestored.Close();
        }

        [Fact]
        public void WrongKeyRestoresNoReader()
        {
            OSTReaderFactory objFactory = new OSTReaderFactory();
            DeSerialiseParams objParams = new DeSerialiseParams();
            objParams.m_strDestinationPath = Path.GetTempPath();
            objParams.m_strType = "UNICODE";
            objParams.m_strDeserialiseFilePath = Path.Combine(Path.GetTempPath(), "enron.session");
            // A wrong key makes the DeSerialiseParams overload return null instead of a reader.
            Assert.Null(objFactory.CreateInstance(objParams, "not-the-key"));

            // The CreateParam overload points at the same session path and must refuse the same
            // key too.
            CreateParam objCreate = new CreateParam();
            objCreate.m_strFileType = "UNICODE";
            objCreate.m_strDeSerialiseFilePath = objParams.m_strDeserialiseFilePath;
            Assert.Null(objFactory.CreateInstance(objCreate, "not-the-key"));
        }

        /// <summary>
        /// A missing session file makes DeSerialize throw, which GenerateInstance catches before
        /// it hands the reader over: the factory gives no reader and throws nothing.
        /// </summary>
        [Fact]
        public void MissingSessionFileRestoresNothing()
        {
            PSTReader64Bit objReader = Readers.Instance<PSTReader64Bit>(Path.GetTempPath());
            Assert.Throws<FileNotFoundException>(() => objReader.DeSerialize(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".session")));
            // After the failed DeSerialize, the reader holds no folder list at all, not an empty
            // array.
            Assert.Null(objReader.GetAllFolders());
        }
    }
}
