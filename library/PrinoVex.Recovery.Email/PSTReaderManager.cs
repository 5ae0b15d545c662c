using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using TORTEZA.SysMessagingItems;
using TORTEZA.Reader.Reader2;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The reader engine the three readers stand on: the state they share, file access, the
    /// block encodings and signature of the format, the node and block dictionaries, and the scan
    /// that fills them.
    /// </summary>
    [Serializable]
    public abstract partial class PSTReaderManager : IReader2
    {
        public abstract event OnItemFound ItemFound;
        internal abstract BTreeIndexLeafNodeBase GetMatchingIndexNodeRec(long p_lId, int itemCnt, byte[] p_bytArrNode);
        internal abstract bool SearchRecord(long p_lngRecordId, BLKREF p_brefBTree);
        internal abstract bool getItemNameFrmItemType(int p_iItemID, ref string p_strRet);
        internal abstract bool GetAttachment(int p_iAttachmentIndex, BTreeDescLeafNode p_DescLeafNode, out Attachment p_objAttach);
        internal abstract bool ValidateNode(BTreeIndexLeafNodeBase p_objNode, long p_lngId);
        internal abstract bool readDescLeafNode(BtreeDescNode p_DNode, BinaryReader p_binReader);
        internal abstract bool readDescLeafNode(BtreeDescNode p_DNode, int shRecCnt);
        internal abstract bool readIndexLeafNode(BTreeIndexNode p_INode, BinaryReader p_binReader);
        internal abstract bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter);
        internal abstract bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter, TORTEZA.MailExaminerCommon.GetParams p_objParams);
        internal abstract bool validatePageTrailer(BTreeIndexLeafNodeBase nodeToValidate, long p_lID);
        internal abstract void getItemValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref object p_Value);
        internal abstract void searchObjectsMarkerThread();
        internal abstract void searchObjectsMarkerThread(object param);
        public abstract bool GetFolderObject(out Folder p_FolderObj, string p_strFolderID);

        #region State

        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("PSTReaderManager");

        /// <summary>
        /// The code pages text in a mailbox is decoded with (Windows-1252 and the others an item
        /// names) are not all built into .NET: they are registered once for the process.
        /// </summary>
        static PSTReaderManager()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>The file being read, its size (fileSize and m_lFileSize hold the same) and format.</summary>
        internal string m_StrFileName;
        internal long fileSize;
        internal long m_lFileSize;
        internal string m_StrFileFormat;
        internal FileStream m_fileStream;
        internal BinaryReader m_BinaryReader;

        /// <summary>Whether the host loaded this reader through its reader contract, and what for.</summary>
        internal bool m_IsReadersInstance;
        internal Guid m_objInstanceGuid;
        internal string m_strReaderID;
        internal string m_strTempFolderPath;
        internal List<long> m_lngOffsets;
        internal List<long> m_lngSizes;

        /// <summary>How the file is read: 0 scan (Open), 1 b-trees (QuickOpen); and the caller's options.</summary>
        internal int m_iScanType;
        internal bool m_bThoroughScan;
        internal bool m_bRecoverDeletedItems;
        internal bool m_StopFlag;
        internal ScanParams m_objScanParams;
        internal ScanItemFilter m_oScanObj;

        /// <summary>
        /// Where the file content really starts when bytes at its head were deleted (block
        /// signatures are computed from it), whether that was found, and the offset correction.
        /// </summary>
        internal long m_lngStart;
        internal bool m_bBytesDeleted;
        internal long m_lngOffsetDiff;

        /// <summary>Number of threads startScan scans the file with.</summary>
        internal int m_iNoOfThreads;

        /// <summary>The roots of the node and block b-trees named in the header.</summary>
        internal BLKREF m_BrefNodeBTreeRootNode;
        internal BLKREF m_BrefBlockBTreeRootNode;

        /// <summary>
        /// The node dictionary (node id to node b-tree entry), the block dictionary (block id to
        /// location) and the blocks the scan found by their trailer signature. m_objBBTDictLock
        /// guards the block dictionary.
        /// </summary>
        internal Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList;
        internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueIndexDictList;
        internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueBBTList;
        internal object m_objBBTDictLock;

        /// <summary>
        /// Pages of the node b-tree and of the block b-tree leaves that the scan found: rows of
        /// offset, first id (and last id) and entry count.
        /// </summary>
        private DataTable m_dTblDescTab;
        private DataTable m_dTblIndexTab;
        internal List<long> m_arrDescMarkLst;
        internal List<long> m_arrIndexMarkLst;

        /// <summary>Ids of the folder and message nodes, and the messages of each folder.</summary>
        internal List<long> m_allFolderIDList;
        internal List<long> m_allMessageList;
        internal Dictionary<long, List<BTreeDescLeafNodeBase>> m_uniqueFoldersDictList;

        /// <summary>The folder table, the folder objects made from it, and what the folder building counted.</summary>
        internal DataTable m_dTblFolders;
        internal Folder[] m_FolderObj;
        internal bool m_bIPMRootFound;
        internal int m_RecoveredFolderCount;
        internal int m_OrphanFolderCount;
        internal Dictionary<int, NameToIDEntry> m_IDToNameDictList;

        /// <summary>Progress counters.</summary>
        internal short m_iPrevPercentage;
        internal int m_iObjectsRead;
        internal int m_iTotalObjects;
        internal int m_iTotalPossibleObjects;

        /// <summary>Block kinds the 64-bit reader tells apart (the codes of getEncryptionType_Buffer), and the named property map's "no numeric id".</summary>
        internal const int NDB_NORMAL = 0;
        internal const int NDB_COMPRESS = 1;
        internal const int NDB_STRONG = 2;
        internal const int XBLOCK = 3;
        internal const int XXBLOCK = 4;
        internal const int NDB_NORMAL_CRYPT = 8;
        internal const int NDB_COMPRESS_CRYPT = 9;
        internal const int NDB_STRONG_CRYPT = 10;
        internal const int NO_ID = -1;

        /// <summary>
        /// The table mpbbCrypt of [MS-PST] 5.1: three 256-byte permutations mpbbR, mpbbS and mpbbI
        /// (mpbbI the inverse of mpbbR), used by NDB_CRYPT_CYCLIC.
        /// </summary>
        internal static readonly byte[] m_mpbbCrypt = new byte[]
        {
            65, 54, 19, 98, 168, 33, 110, 187, 244, 22, 204, 4, 127, 100, 232, 93,
            30, 242, 203, 42, 116, 197, 94, 53, 210, 149, 71, 158, 150, 45, 154, 136,
            76, 125, 132, 63, 219, 172, 49, 182, 72, 95, 246, 196, 216, 57, 139, 231,
            35, 59, 56, 142, 200, 193, 223, 37, 177, 32, 165, 70, 96, 78, 156, 251,
            170, 211, 86, 81, 69, 124, 85, 0, 7, 201, 43, 157, 133, 155, 9, 160,
            143, 173, 179, 15, 99, 171, 137, 75, 215, 167, 21, 90, 113, 102, 66, 191,
            38, 74, 107, 152, 250, 234, 119, 83, 178, 112, 5, 44, 253, 89, 58, 134,
            126, 206, 6, 235, 130, 120, 87, 199, 141, 67, 175, 180, 28, 212, 91, 205,
            226, 233, 39, 79, 195, 8, 114, 128, 207, 176, 239, 245, 40, 109, 190, 48,
            77, 52, 146, 213, 14, 60, 34, 50, 229, 228, 249, 159, 194, 209, 10, 129,
            18, 225, 238, 145, 131, 118, 227, 151, 230, 97, 138, 23, 121, 164, 183, 220,
            144, 122, 92, 140, 2, 166, 202, 105, 222, 80, 26, 17, 147, 185, 82, 135,
            88, 252, 237, 29, 55, 73, 27, 106, 224, 41, 51, 153, 189, 108, 217, 148,
            243, 64, 84, 111, 240, 198, 115, 184, 214, 62, 101, 24, 68, 31, 221, 103,
            16, 241, 12, 25, 236, 174, 3, 161, 20, 123, 169, 11, 255, 248, 163, 192,
            162, 1, 247, 46, 188, 36, 104, 117, 13, 254, 186, 47, 181, 208, 218, 61,
            20, 83, 15, 86, 179, 200, 122, 156, 235, 101, 72, 23, 22, 21, 159, 2,
            204, 84, 124, 131, 0, 13, 12, 11, 162, 98, 168, 118, 219, 217, 237, 199,
            197, 164, 220, 172, 133, 116, 214, 208, 167, 155, 174, 154, 150, 113, 102, 195,
            99, 153, 184, 221, 115, 146, 142, 132, 125, 165, 94, 209, 93, 147, 177, 87,
            81, 80, 128, 137, 82, 148, 79, 78, 10, 107, 188, 141, 127, 110, 71, 70,
            65, 64, 68, 1, 17, 203, 3, 63, 247, 244, 225, 169, 143, 60, 58, 249,
            251, 240, 25, 48, 130, 9, 46, 201, 157, 160, 134, 73, 238, 111, 77, 109,
            196, 45, 129, 52, 37, 135, 27, 136, 170, 252, 6, 161, 18, 56, 253, 76,
            66, 114, 100, 19, 55, 36, 106, 117, 119, 67, 255, 230, 180, 75, 54, 92,
            228, 216, 53, 61, 69, 185, 44, 236, 183, 49, 43, 41, 7, 104, 163, 14,
            105, 123, 24, 158, 33, 57, 190, 40, 26, 91, 120, 245, 35, 202, 42, 176,
            175, 62, 254, 4, 140, 231, 229, 152, 50, 149, 211, 246, 74, 232, 166, 234,
            233, 243, 213, 47, 112, 32, 242, 31, 5, 103, 173, 85, 16, 206, 205, 227,
            39, 59, 218, 186, 215, 194, 38, 212, 145, 29, 210, 28, 34, 51, 248, 250,
            241, 90, 239, 207, 144, 182, 139, 181, 189, 192, 191, 8, 151, 30, 108, 226,
            97, 224, 198, 193, 89, 171, 187, 88, 222, 95, 223, 96, 121, 126, 178, 138,
            71, 241, 180, 230, 11, 106, 114, 72, 133, 78, 158, 235, 226, 248, 148, 83,
            224, 187, 160, 2, 232, 90, 9, 171, 219, 227, 186, 198, 124, 195, 16, 221,
            57, 5, 150, 48, 245, 55, 96, 130, 140, 201, 19, 74, 107, 29, 243, 251,
            143, 38, 151, 202, 145, 23, 1, 196, 50, 45, 110, 49, 149, 255, 217, 35,
            209, 0, 94, 121, 220, 68, 59, 26, 40, 197, 97, 87, 32, 144, 61, 131,
            185, 67, 190, 103, 210, 70, 66, 118, 192, 109, 91, 126, 178, 15, 22, 41,
            60, 169, 3, 84, 13, 218, 93, 223, 246, 183, 199, 98, 205, 141, 6, 211,
            105, 92, 134, 214, 20, 247, 165, 102, 117, 172, 177, 233, 69, 33, 112, 12,
            135, 159, 116, 164, 34, 76, 111, 191, 31, 86, 170, 46, 179, 120, 51, 80,
            176, 163, 146, 188, 207, 25, 28, 167, 99, 203, 30, 77, 62, 75, 27, 155,
            79, 231, 240, 238, 173, 58, 181, 89, 4, 234, 64, 85, 37, 81, 229, 122,
            137, 56, 104, 82, 123, 252, 39, 174, 215, 189, 250, 7, 244, 204, 142, 95,
            239, 53, 156, 132, 43, 21, 213, 119, 52, 73, 182, 18, 10, 127, 113, 136,
            253, 157, 24, 65, 125, 147, 216, 88, 44, 206, 254, 36, 175, 222, 184, 54,
            200, 161, 128, 166, 153, 152, 168, 47, 14, 129, 101, 115, 228, 194, 162, 138,
            212, 225, 17, 208, 8, 139, 42, 242, 237, 154, 100, 63, 193, 108, 249, 236,
        };

        /// <summary>
        /// Decoding table of NDB_CRYPT_PERMUTE: mpbbI, the third part of m_mpbbCrypt.
        /// </summary>
        public static byte[] m_arrCompressibleEncryption = new ArraySegment<byte>(m_mpbbCrypt, 512, 256).ToArray();

        #endregion

        #region File access

        /// <summary>
        /// Opens the file for reading, shared with the scan threads' own streams.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void openFile(string p_strFileName)
        {
            m_fileStream = new FileStream(p_strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_BinaryReader = new BinaryReader(m_fileStream);
            fileSize = m_lFileSize = m_fileStream.Length;
        }

        /// <summary>
        /// Reads p_iSize bytes at p_lOffset into p_bytBuffer from p_objStream, the caller holding
        /// its lock; returns how many were read (fewer at the end of the file).
        /// </summary>
        private static int readAt(FileStream p_objStream, long p_lOffset, int p_iSize, byte[] p_bytBuffer)
        {
            p_objStream.Position = p_lOffset;
            return p_objStream.ReadAtLeast(new Span<byte>(p_bytBuffer, 0, p_iSize), p_iSize, false);
        }

        /// <summary>
        /// Reads p_iSize bytes at p_lOffset of the file; true when all of them were read (the
        /// buffer holds what could be read). The scan threads use it too, so it holds the
        /// stream's lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getBuffer(long p_lOffset, int p_iSize, out byte[] p_bytBuffer)
        {
            getScanBuffer(null, p_lOffset, p_iSize, out p_bytBuffer);
            return p_iSize > 0 && p_bytBuffer.Length == p_iSize;
        }

        /// <summary>
        /// Reads a chunk of p_iSize bytes at p_lOffset from a scan thread's stream (the file's
        /// own stream when null); false when nothing could be read, as at the end of the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getScanBuffer(FileStream p_objStream, long p_lOffset, int p_iSize, out byte[] p_bytBuffer)
        {
            p_bytBuffer = new byte[0];
            FileStream objStream = p_objStream ?? m_fileStream;
            if (null == objStream || p_lOffset < 0 || p_iSize <= 0)
                return false;

            byte[] bytBuffer = new byte[p_iSize];
            int iRead;
            lock (objStream)
                iRead = readAt(objStream, p_lOffset, p_iSize, bytBuffer);
            if (iRead < p_iSize)
                Array.Resize(ref bytBuffer, iRead);
            p_bytBuffer = bytBuffer;
            return iRead > 0;
        }

        /// <summary>
        /// Reads the next chunk into a scan buffer that is used again (a new one if it is too
        /// small); what lies past the end of the file is left as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void getDataBuffer(FileStream p_objStream, long p_lOffset, int p_iSize, ref byte[] p_bytBuffer)
        {
            FileStream objStream = p_objStream ?? m_fileStream;
            if (null == objStream || p_lOffset < 0 || p_iSize <= 0)
                return;
            if (null == p_bytBuffer || p_bytBuffer.Length < p_iSize)
                p_bytBuffer = new byte[p_iSize];
            lock (objStream)
                readAt(objStream, p_lOffset, p_iSize, p_bytBuffer);
        }

        /// <summary>
        /// For a page marker found near the start of a scan chunk, whose page began in the chunk
        /// before: reads the p_shSize bytes before the marker and the page trailer holding it, and
        /// gives a reader standing just past the marker, as on the chunk itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getStreamOnBufBoundary(long p_lMarkerOffset, short p_shSize, out MemoryStream p_objStream, out BinaryReader p_objReader, out byte[] p_bytBuffer)
        {
            p_objStream = null;
            p_objReader = null;
            if (!getBuffer(p_lMarkerOffset - p_shSize, p_shSize + 16, out p_bytBuffer))
                return false;

            p_objStream = new MemoryStream(p_bytBuffer);
            p_objReader = new BinaryReader(p_objStream);
            p_objStream.Position = p_shSize + 2;
            return true;
        }

        #endregion

        #region Block encodings and signature

        /// <summary>
        /// Decodes in place the first p_iSize bytes of a block encoded with NDB_CRYPT_PERMUTE
        /// ([MS-PST] 5.1).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool DecryptCompressibleBlk(ref byte[] p_bytBuffer, int p_iSize)
        {
            if (null == p_bytBuffer || p_iSize < 0 || p_iSize > p_bytBuffer.Length)
                return false;

            for (int i = 0; i < p_iSize; i++)
                p_bytBuffer[i] = m_arrCompressibleEncryption[p_bytBuffer[i]];
            return true;
        }

        /// <summary>
        /// Decodes in place the first p_iSize bytes of a block encoded with NDB_CRYPT_CYCLIC
        /// ([MS-PST] 5.2); the key is the low DWORD of the block id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool DecryptStrongBlk(long p_lId, int p_iSize, ref byte[] p_bytBuffer)
        {
            if (null == p_bytBuffer || p_iSize < 0 || p_iSize > p_bytBuffer.Length)
                return false;

            uint dwKey = (uint)p_lId;
            ushort wKey = (ushort)(dwKey ^ (dwKey >> 16));
            byte bValue;
            for (int i = 0; i < p_iSize; i++)
            {
                bValue = p_bytBuffer[i];
                bValue = (byte)(bValue + (byte)wKey);
                bValue = m_mpbbCrypt[bValue];
                bValue = (byte)(bValue + (byte)(wKey >> 8));
                bValue = m_mpbbCrypt[bValue + 256];
                bValue = (byte)(bValue - (byte)(wKey >> 8));
                bValue = m_mpbbCrypt[bValue + 512];
                bValue = (byte)(bValue - (byte)wKey);
                p_bytBuffer[i] = bValue;
                wKey++;
            }
            return true;
        }

        /// <summary>
        /// The signature of a block or page ([MS-PST] 5.5): the file offset XOR the block id,
        /// then its high and low 16 bits XORed.
        /// </summary>
        internal ushort ComputeBlkSig(long p_lOffset, long p_lBid)
        {
            uint dwValue = (uint)(p_lOffset ^ p_lBid);
            return (ushort)((dwValue >> 16) ^ dwValue);
        }

        /// <summary>
        /// The space a block takes in the file: its data size plus its trailer, rounded up to the
        /// alignment (64 in a PST, 512 in a 4K-page OST).
        /// </summary>
        internal long calAllocatedBlockSize(int p_iSize, long p_lTrailerSize, long p_lAlignment)
        {
            long lSize = p_iSize + p_lTrailerSize;
            return (lSize + p_lAlignment - 1) / p_lAlignment * p_lAlignment;
        }

        /// <summary>
        /// The space a block takes in a 4K-page OST, where blocks are aligned on 512 bytes.
        /// </summary>
        internal long calAllocatedBlockSize2013(int p_iSize, int p_iTrailerSize)
        {
            return calAllocatedBlockSize(p_iSize, p_iTrailerSize, 512);
        }

        /// <summary>
        /// Inflates a block stored deflated. Only the 4K-page OST stores blocks so (PSTReader2013
        /// reads them); a PST has none, so here there is nothing to inflate.
        /// </summary>
        internal virtual bool TryDecompressDeflate(BTreeIndexLeafNode p_IndexNodeObj, out byte[] p_btData)
        {
            p_btData = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getEncryptionType_Buffer(
                                    ref byte[] p_bytArrBuffer,
                                    ref int p_iEncryption,
                                    ref BTreeIndexLeafNode p_IndexNodeObj)
        { 
            bool l_bRetValue = false;
            if ((null == p_bytArrBuffer) || (p_bytArrBuffer.Length < 8))
                return l_bRetValue;

            MemoryStream l_Mem = null;
            BinaryReader l_Reader = null;

            int tVal = 0;
            int l_iSig1 = 0;
            UInt32 l_iSig2 = 0;
            try
            {

                l_Mem = new MemoryStream(p_bytArrBuffer);
                l_Reader = new BinaryReader(l_Mem);

                // This overload does the same classification without returning inflated data. It
                // does not exclude the 78 9C prefix, so a compressed block whose bytes 2-3 happen
                // to match a signature is classified as uncompressed.
                tVal = l_Reader.ReadUInt16() & 0xFFFF;
                l_iSig1 = l_Reader.ReadUInt16() & 0xFFFF;
                l_iSig2 = l_Reader.ReadUInt32();


                if (0xBCEC == l_iSig1)
                {
                    p_iEncryption = 0;
                    l_bRetValue = true;
                }
                else if (0x7CEC == l_iSig1)
                {
                    p_iEncryption = 8;
                    l_bRetValue = true;
                }
                else if (0x93FF == l_iSig1)
                {
                    p_iEncryption = 1;
                    l_bRetValue = true;
                }
                else if (0x1CFF == l_iSig1)
                {
                    p_iEncryption = 9;
                    l_bRetValue = true;
                }
                else if (0x201 == tVal && 
                            ((l_iSig2 > 0x7F7024) && (l_iSig2 <= 0xFFDF2848)) && 
                            ((l_iSig1 > 0) && (l_iSig1 <= 0x1FFF)))
                {
                    p_iEncryption = 4;
                    l_bRetValue = true;
                }
                // An XBLOCK holds more than one data block can (8176 bytes in a PST).
                else if (0x101 == tVal && 
                        ((l_iSig2 > 0x1FF0) && (l_iSig2 <= 0x1FFF0000)) && 
                        ((l_iSig1 > 0) && (l_iSig1 <= 0x1FFF)))
                {
                    p_iEncryption = 3;
                    l_bRetValue = true;
                }
                else if (false == l_bRetValue)
                {
                    l_Mem.Position = 0;
                    byte[] l_arrTemp = l_Reader.ReadBytes(4);
                    if (DecryptStrongBlk(p_IndexNodeObj.Id, l_arrTemp.Length, ref l_arrTemp))
                    {
                        if (0xEC == l_arrTemp[2])
                        {
                            if (0xBC == l_arrTemp[3])
                            {
                                p_iEncryption = 2;
                                l_bRetValue = true;
                            }
                            else if (0x7C == l_arrTemp[3])
                            {
                                p_iEncryption = 10;
                                l_bRetValue = true;
                            }
                        }
                        else if (false == l_bRetValue)
                        {
                            byte[] l_byteInflate = null;
                            // The inflated bytes are only examined here and then discarded. A
                            // caller that receives code 11 or 12 must inflate the block again
                            // itself.
                            if (TryDecompressDeflate(p_IndexNodeObj, out l_byteInflate))
                            {
                                // If TryDecompressDeflate returns fewer than 4 bytes, or null
                                // after an error, indexing here throws. The catch below then
                                // returns the current l_bRetValue, which is false at this point.
                                if (0xEC == l_byteInflate[2] && 0xBC == l_byteInflate[3])
                                {
                                    p_iEncryption = 11;
                                    l_bRetValue = true;
                                }
                                else if (0xEC == l_byteInflate[2] && 0x7C == l_byteInflate[3])
                                {
                                    p_iEncryption = 12;
                                    l_bRetValue = true;
                                }
                            }
                        }
                    }
                    l_arrTemp = null;
                }
                if (false == l_bRetValue)
                {
                    p_iEncryption = 7;
                    l_bRetValue = true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return l_bRetValue;
            }
            finally
            {
                if (null != l_Reader)
                {
                    l_Reader.Close();
                    l_Reader = null;
                }
                if (null != l_Mem)
                {
                    l_Mem.Close();
                    l_Mem = null;
                }
            }
            return l_bRetValue;
        }

        #endregion

        #region Node and block dictionaries

        /// <summary>
        /// Puts a node of the node b-tree in the node dictionary. When the id is there already
        /// with other ids, the node is another version of it (from an older copy of a page) and
        /// is kept in ChildNodes of the one there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Add(long p_lId, BTreeDescLeafNode p_objNode)
        {
            lock (m_uniqueDescDictList)
            {
                BTreeDescLeafNode objNode;
                if (!m_uniqueDescDictList.TryGetValue(p_lId, out objNode))
                {
                    m_uniqueDescDictList.Add(p_lId, p_objNode);
                    return;
                }
                if (isSameNode(objNode, p_objNode))
                    return;
                if (null == objNode.ChildNodes)
                    objNode.ChildNodes = new ArrayList();
                foreach (BTreeDescLeafNode objChild in objNode.ChildNodes)
                    if (isSameNode(objChild, p_objNode))
                        return;
                objNode.ChildNodes.Add(p_objNode);
            }
        }

        /// <summary>
        /// Whether two entries of a node are the same version: same blocks and parent.
        /// </summary>
        private static bool isSameNode(BTreeDescLeafNode p_objNode, BTreeDescLeafNode p_objOther)
        {
            return p_objNode.DescID == p_objOther.DescID && p_objNode.ListID == p_objOther.ListID && p_objNode.ParentID == p_objOther.ParentID;
        }

        /// <summary>
        /// Puts a block location in the block dictionary. When the id is there already at
        /// another offset, the location is another copy of the block and is kept in ChildNodes of
        /// the one there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Add(long p_lId, BTreeIndexLeafNodeBase p_objNode)
        {
            lock (m_objBBTDictLock)
            {
                BTreeIndexLeafNodeBase objNode;
                if (!m_uniqueIndexDictList.TryGetValue(p_lId, out objNode))
                {
                    m_uniqueIndexDictList.Add(p_lId, p_objNode);
                    return;
                }
                if (objNode.Offset == p_objNode.Offset)
                    return;
                if (null == objNode.ChildNodes)
                    objNode.ChildNodes = new ArrayList();
                foreach (BTreeIndexLeafNodeBase objChild in objNode.ChildNodes)
                    if (objChild.Offset == p_objNode.Offset)
                        return;
                objNode.ChildNodes.Add(p_objNode);
            }
        }

        /// <summary>
        /// Puts a block the scan found by its trailer in the block dictionary.
        /// </summary>
        internal void AddToIndexDict(long p_lId, BTreeIndexLeafNodeBase p_objNode)
        {
            Add(p_lId, p_objNode);
        }

        /// <summary>
        /// The location of a block, from the block dictionary.
        /// </summary>
        internal bool TryGetValue(long p_lId, out BTreeIndexLeafNodeBase p_objNode)
        {
            lock (m_objBBTDictLock)
                return m_uniqueIndexDictList.TryGetValue(p_lId, out p_objNode);
        }

        /// <summary>
        /// A node of the node b-tree, from the node dictionary.
        /// </summary>
        internal bool TryGetValue(long p_lId, out BTreeDescLeafNode p_objNode)
        {
            return m_uniqueDescDictList.TryGetValue(p_lId, out p_objNode);
        }

        /// <summary>
        /// Finds a block again after its location in the block dictionary failed: in the block
        /// b-tree leaf pages the scan found, an entry whose block trailer carries the id; else
        /// the block the scan found by its signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool GetNode(ref BTreeIndexLeafNodeBase p_objNode, long p_lId)
        {
            DataRow[] arrRows;
            lock (m_dTblIndexTab)
                arrRows = m_dTblIndexTab.Select("Id <= " + p_lId + " AND LastId >= " + p_lId);

            byte[] bytPage;
            foreach (DataRow objRow in arrRows)
            {
                if (getBuffer((long)objRow["Offset"], getPageSize(), out bytPage))
                {
                    BTreeIndexLeafNodeBase objNode = GetMatchingIndexNodeRec(p_lId, (short)objRow["Items"], bytPage);
                    if (null != objNode && ValidateNode(objNode, p_lId))
                    {
                        p_objNode = objNode;
                        return true;
                    }
                }
            }

            BTreeIndexLeafNodeBase objFound;
            lock (m_uniqueBBTList)
            {
                if (!m_uniqueBBTList.TryGetValue(p_lId, out objFound))
                    return false;
            }
            p_objNode = objFound;
            return true;
        }

        /// <summary>
        /// Size of a b-tree page: 4096 in a 4K-page OST, else 512.
        /// </summary>
        private int getPageSize()
        {
            return FileFormat._2013BitFormat.ToString() == m_StrFileFormat ? 4096 : 512;
        }

        /// <summary>
        /// Keeps a node b-tree leaf page the scan found: its offset, the id of its first node and
        /// its entry count. A page whose first key is no node id (a 32-bit NID) is not kept, nor
        /// a page found twice; false then.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool AddRowToDescTab(long p_lOffset, long p_lId, short p_shItems)
        {
            if (p_lId <= 0 || p_lId > uint.MaxValue)
                return false;

            lock (m_dTblDescTab)
            {
                if (null != m_dTblDescTab.Rows.Find(p_lOffset))
                    return false;
                m_dTblDescTab.Rows.Add(p_lOffset, p_lId, p_shItems);
            }
            return true;
        }

        /// <summary>
        /// Keeps a block b-tree leaf page the scan found: its offset, the ids of its first and
        /// last blocks and its entry count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddRowToIndexTab(long p_lOffset, long p_lFirstId, long p_lLastId, short p_shItems)
        {
            lock (m_dTblIndexTab)
            {
                if (null == m_dTblIndexTab.Rows.Find(p_lOffset))
                    m_dTblIndexTab.Rows.Add(p_lOffset, p_lFirstId, p_lLastId, p_shItems);
            }
        }

        /// <summary>
        /// Reads the node b-tree leaf pages kept by AddRowToDescTab into the node dictionary
        /// through the reader's readDescLeafNode; then lists the folder and message nodes. A page
        /// is written anew, with the next page id (bidNextP) in its trailer, whenever a node in it
        /// changes, and an OST's allocation map may still hold the page it replaced. So the pages
        /// are read from the highest page id down: the version of a node kept first is the one
        /// written last, and older versions (and deleted nodes) come after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void readDescTabByAscId(FileStream p_objStream)
        {
            int iPageSize = getPageSize();
            List<KeyValuePair<long, DataRow>> arrPages = new List<KeyValuePair<long, DataRow>>();
            foreach (DataRow objRow in m_dTblDescTab.Select("", "Id ASC, Offset ASC"))
                arrPages.Add(new KeyValuePair<long, DataRow>(getPageBid(p_objStream, (long)objRow["Offset"], iPageSize), objRow));
            arrPages.Sort((a, b) => b.Key.CompareTo(a.Key));
            foreach (KeyValuePair<long, DataRow> objPage in arrPages)
            {
                if (m_StopFlag)
                    return;
                readDescTabRow(p_objStream, objPage.Value, iPageSize);
            }

            // The low 5 bits of a node id are its type: 2 a folder, 4 a message.
            m_allFolderIDList = new List<long>();
            m_allMessageList = new List<long>();
            foreach (long lId in m_uniqueDescDictList.Keys)
            {
                if (2 == (lId & 0x1F))
                    m_allFolderIDList.Add(lId);
                else if (4 == (lId & 0x1F))
                    m_allMessageList.Add(lId);
            }
            m_allFolderIDList.Sort();
            m_allMessageList.Sort();
        }

        /// <summary>
        /// Reads one kept node page and hands its entries to the reader's readDescLeafNode.
        /// </summary>
        private void readDescTabRow(FileStream p_objStream, DataRow p_objRow, int p_iPageSize)
        {
            BtreeDescNode objNode = new BtreeDescNode();
            objNode.FileOffset = (long)p_objRow["Offset"];
            objNode.ItemCount = (short)p_objRow["Items"];
            if (getScanBuffer(p_objStream, objNode.FileOffset, p_iPageSize, out objNode.Data))
                readDescLeafNode(objNode, objNode.ItemCount);
        }

        /// <summary>
        /// The page id in the trailer of the page at p_lOffset ([MS-PST] 2.2.2.7.1): the page's
        /// last 8 bytes in a Unicode PST (the 8 before its last 8 in a 4K-page OST, whose trailer
        /// is 24 bytes), 4 bytes at the same place in an ANSI PST; 0 when it cannot be read.
        /// </summary>
        private long getPageBid(FileStream p_objStream, long p_lOffset, int p_iPageSize)
        {
            bool bAnsi = FileFormat._32BitFormat.ToString() == m_StrFileFormat;
            byte[] bytBid;
            if (!getScanBuffer(p_objStream, p_lOffset + p_iPageSize - (4096 == p_iPageSize ? 16 : 8), bAnsi ? 4 : 8, out bytBid) || bytBid.Length < (bAnsi ? 4 : 8))
                return 0;
            return bAnsi ? BitConverter.ToUInt32(bytBid, 0) : BitConverter.ToInt64(bytBid, 0);
        }

        #endregion

        #region Scan

        /// <summary>
        /// Sets up the dictionaries, tables and counters for reading a file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void InitVars()
        {
            m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
            m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNodeBase>();
            m_uniqueBBTList = new Dictionary<long, BTreeIndexLeafNodeBase>();
            m_objBBTDictLock = new object();
            m_uniqueFoldersDictList = new Dictionary<long, List<BTreeDescLeafNodeBase>>();
            m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();
            m_allFolderIDList = new List<long>();
            m_allMessageList = new List<long>();
            m_arrDescMarkLst = new List<long>();
            m_arrIndexMarkLst = new List<long>();
            m_dTblFolders = new DataTable();
            m_objScanParams = new ScanParams();

            m_dTblDescTab = new DataTable();
            m_dTblDescTab.Columns.Add("Offset", typeof(long));
            m_dTblDescTab.Columns.Add("Id", typeof(long));
            m_dTblDescTab.Columns.Add("Items", typeof(short));
            m_dTblDescTab.PrimaryKey = new DataColumn[] { m_dTblDescTab.Columns["Offset"] };

            m_dTblIndexTab = new DataTable();
            m_dTblIndexTab.Columns.Add("Offset", typeof(long));
            m_dTblIndexTab.Columns.Add("Id", typeof(long));
            m_dTblIndexTab.Columns.Add("LastId", typeof(long));
            m_dTblIndexTab.Columns.Add("Items", typeof(short));
            m_dTblIndexTab.PrimaryKey = new DataColumn[] { m_dTblIndexTab.Columns["Offset"] };

            m_iNoOfThreads = 2;
            m_lngStart = 0;
            m_lngOffsetDiff = 0;
            m_bBytesDeleted = false;
            m_iPrevPercentage = 0;
            m_iObjectsRead = 0;
            m_iTotalObjects = 0;
        }

        /// <summary>
        /// Drops what only the reading of the file needed: the node pages found and the marker
        /// lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ClearVars()
        {
            m_dTblDescTab.Clear();
            m_arrDescMarkLst.Clear();
            m_arrIndexMarkLst.Clear();
        }

        /// <summary>
        /// Scans the whole file for node b-tree pages and blocks: the reader's
        /// searchObjectsMarkerThread runs on m_iNoOfThreads threads, each over its part of the
        /// file with its own stream. Then the blocks found become the block dictionary and the
        /// node pages found fill the node dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void startScan(string p_strFileName)
        {
            // Parts begin on the 16-byte steps the scan takes.
            long lPart = fileSize / m_iNoOfThreads / 16 * 16;
            ManualResetEvent[] arrDone = new ManualResetEvent[m_iNoOfThreads];
            for (int i = 0; i < m_iNoOfThreads; i++)
            {
                threadParam objParam = new threadParam();
                objParam.fstream = new FileStream(p_strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                objParam.startPos = i * lPart;
                objParam.endPos = (i == m_iNoOfThreads - 1) ? fileSize : (i + 1) * lPart;
                objParam.iBufferSize = 10 * 1024 * 1024;
                objParam.doneEvent = arrDone[i] = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(searchObjectsMarkerThread), objParam);
            }
            WaitHandle.WaitAll(arrDone);

            foreach (KeyValuePair<long, BTreeIndexLeafNodeBase> objBlock in m_uniqueBBTList)
                Add(objBlock.Key, objBlock.Value);
            readDescTabByAscId(m_fileStream);

            m_objLogFile.Info("startScan : " + p_strFileName + " scanned; " + m_uniqueDescDictList.Count + " nodes, " + m_uniqueIndexDictList.Count + " blocks");
        }

        #endregion
    }
}
