using System;
using System.Linq;
using PrinoVex.Recovery.Email;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Deleted and older items, which the scan finds in node b-tree pages no live tree reaches
    /// any more: returned only when Open is asked for them (ORACLE.md sections 6 and 7); and the
    /// allocation map that tells free space from live data.
    /// </summary>
    public class RecoverTests
    {
        [Fact]
        public void DeletedItemsComeOnlyWhenAskedFor()
        {
            string strPath = Samples.Get("mtnman1965@outlook.com.ost");
            var objLive = OstTests.Read(strPath, false);
            var objAll = OstTests.Read(strPath, true);

            // The older version of "basic task" (the same node, from a page written before it was
            // renamed) under the folder it names; the live tasks once each.
            Assert.Equal(new[] { "basic task", "fully loaded task" }, OstTests.Items<TaskItem>(objLive, "Tasks").Select(t => t.Subject));
            Assert.Equal(new[] { "basic task|NotStarted|0|1", "publish PST-Extractor on github|Inprogress|75|2", "fully loaded task|Inprogress|75|2" },
                OstTests.Items<TaskItem>(objAll, "Tasks").Select(t => string.Join("|", t.Subject, t.Status, t.PercentComplete, t.Importance)));

            // Deleted mails, whose data blocks the allocation map has freed, come back marked
            // deleted; the live ones are there once, as without the request.
            var arrInbox = OstTests.Items<Mail>(objAll, "Inbox");
            Assert.Equal(OstTests.Items<Mail>(objLive, "Inbox").Select(m => m.Subject), arrInbox.Where(m => !m.IsDeleted).Select(m => m.Subject));
            Assert.Contains(arrInbox, m => m.IsDeleted && "Microsoft account security info was added" == m.Subject);
            Assert.All(OstTests.Counts(objLive), f => Assert.True(OstTests.Counts(objAll)[f.Key] >= f.Value));
        }

        [Fact]
        public void FolderWhoseBlockIsGoneIsARecoveredFolder()
        {
            // pstextractortestpdf holds a folder node 0x10002 in a replaced page only, whose data
            // block has been overwritten: with deleted items asked for, it is "Recovered Folder 1".
            PSTReader2013 objReader = Readers.Instance<PSTReader2013>(System.IO.Path.GetTempPath());
            Assert.True(objReader.Open(Samples.Get("pstextractortestpdf@outlook.com.ost"), false, true));
            Folder objRecovered = Assert.Single(objReader.GetAllFolders(), f => !f.AbsolutePath.StartsWith("IPMRoot"));
            Assert.Equal("Recovered Folder 1|65538|0", objRecovered.Name + "|" + objRecovered.FolderID + "|" + objRecovered.TotalRecoverableEmails);
            Assert.Equal(51, objReader.GetAllFolders().Length);
            objReader.Close();
        }

        [Fact]
        public void AllocationMapTellsFreeSpaceFromLiveData()
        {
            PSTReader64Bit objReader = new PSTReader64Bit();
            string strPath = Samples.Get("enron.pst");
            objReader.openFile(strPath);
            objReader.InitVars();
            objReader.startScan(strPath);

            // Byte 12 of the first allocation map (at 0x4400) is zero: 0x5C00 to 0x5DFF is free.
            Assert.True(objReader.isItemDeletedPermanently(0x5C00, 512));
            Assert.True(objReader.isItemDeletedPermanently(0x5DC0, 64));
            // Every message of enron is live: the map holds each one's data block.
            Assert.All(objReader.m_allMessageList, lId =>
            {
                BTreeDescLeafNode objNode;
                BTreeIndexLeafNodeBase objBlock;
                Assert.True(objReader.TryGetValue(lId, out objNode));
                Assert.True(objReader.TryGetValue(objNode.DescID, out objBlock));
                Assert.False(objReader.isItemDeletedPermanently(objBlock.Offset, objBlock.Size));
            });
            objReader.Close();
        }
    }
}
