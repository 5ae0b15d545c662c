using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using TORTEZA.SysMessagingItems;
using TORTEZA.Reader.Reader2;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public abstract partial class PSTReaderManager : TORTEZA.Reader.Reader2.IReader2
    {
        public abstract event OnItemFound ItemFound;
        public override void DeSerialize(string p_strFilePath) { throw new NotImplementedException(); }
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
        internal void Add(long p0, object p1) { throw new NotImplementedException(); }
        internal bool AddRowToDescTab(long p0, long p1, short p2) { throw new NotImplementedException(); }
        internal void AddRowToIndexTab(long p0, long p1, long p2, short p3) { throw new NotImplementedException(); }
        internal void AddToIndexDict(long p0, BTreeIndexLeafNodeBase p1) { throw new NotImplementedException(); }
        internal long calAllocatedBlockSize(int p0, long p1, long p2) { throw new NotImplementedException(); }
        internal long calAllocatedBlockSize2013(int p0, int p1) { throw new NotImplementedException(); }
        internal void ClearVars() { throw new NotImplementedException(); }
        internal ushort ComputeBlkSig(long p0, long p1) { throw new NotImplementedException(); }
        internal bool DecryptCompressibleBlk(ref byte[] p0, int p1) { throw new NotImplementedException(); }
        internal bool DecryptStrongBlk(long p0, int p1, ref byte[] p2) { throw new NotImplementedException(); }
        internal long fileSize;
        internal bool getBuffer(long p0, int p1, out byte[] p2) { throw new NotImplementedException(); }
        internal void getDataBuffer(FileStream p0, long p1, int p2, ref byte[] p3) { throw new NotImplementedException(); }
        internal bool getEncryptionType_Buffer(ref byte[] p0, ref int p1, ref BTreeIndexLeafNode p2) { throw new NotImplementedException(); }
        internal bool GetNode(ref BTreeIndexLeafNodeBase p0, long p1) { throw new NotImplementedException(); }
        internal bool getScanBuffer(FileStream p0, long p1, int p2, out byte[] p3) { throw new NotImplementedException(); }
        internal bool getStreamOnBufBoundary(long p0, short p1, out MemoryStream p2, out BinaryReader p3, out byte[] p4) { throw new NotImplementedException(); }
        internal void InitVars() { throw new NotImplementedException(); }
        internal List<long> m_allFolderIDList;
        internal List<long> m_allMessageList;
        public static byte[] m_arrCompressibleEncryption;
        internal List<long> m_arrDescMarkLst;
        internal List<long> m_arrIndexMarkLst;
        internal bool m_bBytesDeleted;
        internal BinaryReader m_BinaryReader;
        internal bool m_bIPMRootFound;
        internal bool m_bRecoverDeletedItems;
        internal BLKREF m_BrefBlockBTreeRootNode;
        internal BLKREF m_BrefNodeBTreeRootNode;
        internal bool m_bThoroughScan;
        internal DataTable m_dTblFolders;
        internal FileStream m_fileStream;
        internal Folder[] m_FolderObj;
        internal Dictionary<int, NameToIDEntry> m_IDToNameDictList;
        internal int m_iNoOfThreads;
        internal int m_iObjectsRead;
        internal short m_iPrevPercentage;
        internal int m_iScanType;
        internal bool m_IsReadersInstance;
        internal int m_iTotalObjects;
        internal int m_iTotalPossibleObjects;
        internal long m_lFileSize;
        internal long m_lngOffsetDiff;
        internal List<long> m_lngOffsets;
        internal List<long> m_lngSizes;
        internal long m_lngStart;
        internal byte[] m_mpbbCrypt;
        internal object m_objBBTDictLock;
        internal Guid m_objInstanceGuid;
        public static log4net.ILog m_objLogFile = log4net.LogManager.GetLogger("PSTReaderManager");
        internal ScanParams m_objScanParams;
        internal int m_OrphanFolderCount;
        internal ScanItemFilter m_oScanObj;
        internal int m_RecoveredFolderCount;
        internal bool m_StopFlag;
        internal string m_StrFileFormat;
        internal string m_StrFileName;
        internal string m_strReaderID;
        internal string m_strTempFolderPath;
        internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueBBTList;
        internal Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList;
        internal Dictionary<long, List<BTreeDescLeafNodeBase>> m_uniqueFoldersDictList;
        internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueIndexDictList;
        internal int NDB_COMPRESS;
        internal int NDB_COMPRESS_CRYPT;
        internal int NDB_NORMAL;
        internal int NDB_NORMAL_CRYPT;
        internal int NDB_STRONG;
        internal int NDB_STRONG_CRYPT;
        internal int NO_ID;
        internal void openFile(string p0) { throw new NotImplementedException(); }
        internal void readDescTabByAscId(FileStream p0) { throw new NotImplementedException(); }
        internal void startScan(string p0) { throw new NotImplementedException(); }
        internal bool TryGetValue(long p0, out BTreeIndexLeafNodeBase p1) { throw new NotImplementedException(); }
        internal bool TryGetValue(long p0, out BTreeDescLeafNode p1) { throw new NotImplementedException(); }
        internal int XBLOCK;
        internal int XXBLOCK;
    }
}
