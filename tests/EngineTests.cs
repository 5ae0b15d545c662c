using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrinoVex.Recovery.Email;
using Xunit;

namespace Tests
{
    /// <summary>The reader engine's scan, block encodings and signature on enron.pst (ORACLE.md section 4).</summary>
    public class EngineTests
    {
        private static PSTReader64Bit scanEnron()
        {
            PSTReader64Bit objReader = new PSTReader64Bit();
            string strPath = Samples.Get("enron.pst");
            objReader.openFile(strPath);
            objReader.InitVars();
            objReader.startScan(strPath);
            return objReader;
        }

        /// <summary>
        /// A 4-byte float is held in the property entry itself; an application time is a double of
        /// days since 30 December 1899, held in the heap (page 0, record 1 here).
        /// </summary>
        [Theory]
        [InlineData(32)]
        [InlineData(64)]
        [InlineData(2013)]
        public void FloatAndApplicationTimeValues(int p_iReader)
        {
            PSTReaderManager objReader = p_iReader == 32 ? new PSTReader32Bit() : p_iReader == 64 ? new PSTReader64Bit()
                : Readers.Instance<PSTReader2013>(System.IO.Path.GetTempPath());
            byte[] arrPage = new byte[32];
            BitConverter.GetBytes(45000.5).CopyTo(arrPage, 8);
            MessageItem objItem = new MessageItem { ByteArrPages = new System.Collections.ArrayList { arrPage },
                PDataPages = new System.Collections.ArrayList { new MessageItem.PageData { IndexArray = new System.Collections.ArrayList { 0, 8, 16 } } } };
            MessageItem.listdata objFloat = new MessageItem.listdata { RefType = 4, RefValue = BitConverter.SingleToInt32Bits(1.5f) };
            MessageItem.listdata objTime = new MessageItem.listdata { RefType = 7, RefValue = 0x20 };
            object objValue = null;
            objReader.getItemValue(ref objItem, ref objFloat, ref objValue);
            Assert.Equal(1.5f.ToString(), objValue);
            objReader.getItemValue(ref objItem, ref objTime, ref objValue);
            Assert.Equal(new DateTime(2023, 3, 15, 12, 0, 0).ToString(), objValue);
        }

        [Fact]
        public void ScanFindsTheNodesAndTheirBlocks()
        {
            PSTReader64Bit objReader = scanEnron();

            // The normal folders (SPAM Search Folder 2 is a search folder), and the items of each.
            Assert.Equal(new long[] { 0x122, 0x8022, 0x8042, 0x8062, 0x8082, 0x80A2, 0x80C2, 0x80E2, 0x8102, 0x8122 }, objReader.m_allFolderIDList);
            Dictionary<long, int> objItems = new Dictionary<long, int>();
            foreach (long lId in objReader.m_allMessageList)
            {
                BTreeDescLeafNode objNode;
                BTreeIndexLeafNodeBase objBlock;
                Assert.True(objReader.TryGetValue(lId, out objNode));
                Assert.True(objReader.TryGetValue(objNode.DescID, out objBlock));
                objItems[objNode.ParentID] = objItems.GetValueOrDefault(objNode.ParentID) + 1;
            }
            Assert.Equal(new Dictionary<long, int> { { 0x80A2, 1 }, { 0x80C2, 14 }, { 0x80E2, 7 }, { 0x8102, 2 }, { 0x8122, 47 } }, objItems);

            // Versions of a node from freed copies of its page come after the current one; a new
            // version gets a new data block, whose id is higher.
            BTreeDescLeafNode objPersonal;
            Assert.True(objReader.TryGetValue(0x8122L, out objPersonal));
            Assert.NotEmpty(objPersonal.ChildNodes);
            Assert.All(objPersonal.ChildNodes.Cast<BTreeDescLeafNode>(), objOld => Assert.True(objOld.DescID < objPersonal.DescID));
            objReader.Close();
        }

        [Fact]
        public void PermutedBlockDecodesToItsHeap()
        {
            PSTReader64Bit objReader = scanEnron();
            BTreeDescLeafNode objStore;
            BTreeIndexLeafNodeBase objFound;
            Assert.True(objReader.TryGetValue(0x21L, out objStore));
            Assert.True(objReader.TryGetValue(objStore.DescID, out objFound));
            BTreeIndexLeafNode objBlock = new BTreeIndexLeafNode(objFound, objStore.DescID);

            byte[] bytBlock;
            int iEncryption = -1;
            Assert.True(objReader.getBuffer(objBlock.Offset, objBlock.Size, out bytBlock));
            Assert.True(objReader.getEncryptionType_Buffer(ref bytBlock, ref iEncryption, ref objBlock));
            Assert.Equal(EmailConstants.NDB_CRYPT_PERMUTE, iEncryption);

            // The message store's property context: a heap (0xEC) of type 0xBC holding "Personal folders".
            Assert.True(objReader.DecryptCompressibleBlk(ref bytBlock, objBlock.Size));
            Assert.Equal(new byte[] { 0xEC, 0xBC }, bytBlock.Skip(2).Take(2));
            Assert.True(bytBlock.AsSpan().IndexOf(Encoding.Unicode.GetBytes("Personal folders")) > 0);
            objReader.Close();
        }

        [Fact]
        public void PageTrailerCarriesTheComputedSignature()
        {
            PSTReader64Bit objReader = new PSTReader64Bit();
            objReader.openFile(Samples.Get("enron.pst"));

            // The node b-tree root page, bid 0x5A1A at 0xD45A00: trailer ptype, ptypeRepeat, wSig, dwCRC, bid.
            byte[] bytTrailer;
            Assert.True(objReader.getBuffer(0xD45A00 + 496, 16, out bytTrailer));
            Assert.Equal(0x5A1AL, BitConverter.ToInt64(bytTrailer, 8));
            Assert.Equal(BitConverter.ToUInt16(bytTrailer, 2), objReader.ComputeBlkSig(0xD45A00, 0x5A1A));
            Assert.NotEqual(BitConverter.ToUInt16(bytTrailer, 2), objReader.ComputeBlkSig(0xD45A00 + 512, 0x5A1A));
            objReader.Close();
        }
    }
}
