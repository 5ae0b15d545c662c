using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Recovery.Email;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using Xunit;

namespace Tests
{
    /// <summary>What a host following the scan of enron.pst is told (PSTReaderManager.Folders.cs).</summary>
    public class EventTests
    {
        [Fact]
        public void HandlerHearsTheMailboxFoldersItemsAndProgress()
        {
            PSTReader64Bit objReader = Readers.Instance<PSTReader64Bit>(Path.GetTempPath());
            List<MailFoundParams> objFound = new List<MailFoundParams>();
            List<int> objProgress = new List<int>();
            objReader.ItemFound += (p_objSender, p_objParams) => { Assert.Same(objReader, p_objSender); objFound.Add(p_objParams); };
            objReader.Progress64Bit += (p_iPercentage, p_lBytesRead) => { lock (objProgress) objProgress.Add(p_iPercentage); };
            string strPath = Samples.Get("enron.pst");
            Assert.True(objReader.Open(strPath, false, false));

            MailFoundParams objMailbox = Assert.Single(objFound, p => p.m_objGeneric == objReader);
            Assert.Equal(strPath, objMailbox.m_strAbsolutePath);
            Folder[] arrFolders = objReader.GetAllFolders();
            Assert.Equal(arrFolders, objFound.Where(p => p.m_objGeneric is Folder).Select(p => (Folder)p.m_objGeneric));
            foreach (Folder objFolder in arrFolders)
            {
                // Each item once, by its index in its folder, with the folder's id and path.
                MailFoundParams[] arrItems = objFound.Where(p => p.m_objGeneric is Mail && p.m_lFolderID == objFolder.FolderID).ToArray();
                Assert.Equal(Enumerable.Range(0, objFolder.TotalRecoverableEmails), arrItems.Select(p => p.m_iMsgCnt));
                Assert.All(arrItems, p => Assert.Equal(objFolder.AbsolutePath, p.m_strAbsolutePath));
                Assert.All(arrItems, p => Assert.Equal(MailItemType.Note, p.m_objItemType));
            }
            Assert.Equal(1 + 10 + 71, objFound.Count);
            // The scan threads report their parts of the file as they go, in no set order; the
            // stages after the scan then rise to 100.
            Assert.All(objProgress.SkipLast(6), p => Assert.InRange(p, 1, 74));
            Assert.Equal(new[] { 75, 80, 85, 90, 95, 100 }, objProgress.TakeLast(6));
        }

        [Fact]
        public void WithoutHandlerTheScanIsTheSame()
        {
            PSTReader64Bit objReader = Readers.Instance<PSTReader64Bit>(Path.GetTempPath());
            Assert.True(objReader.Open(Samples.Get("enron.pst"), false, false));
            Assert.Equal(71, objReader.GetAllFolders().Sum(f => f.TotalRecoverableEmails));
        }
    }
}
