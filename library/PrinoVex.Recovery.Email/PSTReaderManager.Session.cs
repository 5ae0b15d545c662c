using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The reading session of the reader engine: what a scan built, saved to a file and restored
    /// into another reader, which then reads the same folders and items without scanning again.
    /// </summary>
    public abstract partial class PSTReaderManager
    {
        /// <summary>
        /// What a restored reader needs of a scan: the file and its format, how it was read, the
        /// b-tree roots, the node and block dictionaries, the folder table and folder objects, and
        /// the named property map.
        /// </summary>
        [Serializable]
        private class Session
        {
            internal string m_StrFileName;
            internal string m_StrFileFormat;
            internal string m_strDestFolderPath;
            internal int m_iScanType;
            internal BLKREF m_BrefNodeBTreeRootNode;
            internal BLKREF m_BrefBlockBTreeRootNode;
            internal Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList;
            internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueIndexDictList;
            internal Dictionary<long, BTreeIndexLeafNodeBase> m_uniqueBBTList;
            internal DataTable m_dTblIndexTab;
            internal DataTable m_dTblFolders;
            internal Folder[] m_FolderObj;
            internal Dictionary<int, NameToIDEntry> m_IDToNameDictList;
        }

        /// <summary>
        /// The serializer of the session file: DataContractSerializer over the [Serializable]
        /// classes, keeping shared objects (nodes, linked folders) shared. The ChildNodes lists
        /// hold their nodes as objects, so their types are named.
        /// </summary>
        private static DataContractSerializer getSessionSerializer()
        {
            DataContractSerializerSettings objSettings = new DataContractSerializerSettings();
            objSettings.PreserveObjectReferences = true;
            objSettings.MaxItemsInObjectGraph = int.MaxValue;
            objSettings.KnownTypes = new Type[] { typeof(BTreeDescLeafNode), typeof(BTreeIndexLeafNode) };
            return new DataContractSerializer(typeof(Session), objSettings);
        }

        /// <summary>
        /// Saves the reading session to the file at p_strFilePath, for DeSerialize.
        /// </summary>
        public void Serialize(string p_strFilePath)
        {
            // The serializer writes a table only under a name.
            m_dTblIndexTab.TableName = "IndexTab";
            m_dTblFolders.TableName = "Folders";
            Session objSession = new Session();
            objSession.m_StrFileName = m_StrFileName;
            objSession.m_StrFileFormat = m_StrFileFormat;
            objSession.m_strDestFolderPath = m_strDestFolderPath;
            objSession.m_iScanType = m_iScanType;
            objSession.m_BrefNodeBTreeRootNode = m_BrefNodeBTreeRootNode;
            objSession.m_BrefBlockBTreeRootNode = m_BrefBlockBTreeRootNode;
            objSession.m_uniqueDescDictList = m_uniqueDescDictList;
            objSession.m_uniqueIndexDictList = m_uniqueIndexDictList;
            objSession.m_uniqueBBTList = m_uniqueBBTList;
            objSession.m_dTblIndexTab = m_dTblIndexTab;
            objSession.m_dTblFolders = m_dTblFolders;
            objSession.m_FolderObj = m_FolderObj;
            objSession.m_IDToNameDictList = m_IDToNameDictList;

            using (FileStream objStream = new FileStream(p_strFilePath, FileMode.Create, FileAccess.Write))
                getSessionSerializer().WriteObject(objStream, objSession);
            m_objLogFile.Info("Serialize : session of " + m_StrFileName + " saved to " + p_strFilePath);
        }

        /// <summary>
        /// Restores the reading session saved by Serialize in the file at p_strFilePath and opens
        /// the file it read (the file name already set, when the factory set one, else the saved
        /// one). A session that cannot be read throws, so the factory hands out no reader.
        /// </summary>
        public override void DeSerialize(string p_strFilePath)
        {
            Session objSession;
            using (FileStream objStream = new FileStream(p_strFilePath, FileMode.Open, FileAccess.Read))
                objSession = (Session)getSessionSerializer().ReadObject(objStream);

            if (string.IsNullOrEmpty(m_StrFileName))
                m_StrFileName = objSession.m_StrFileName;
            m_StrFileFormat = objSession.m_StrFileFormat;
            m_strDestFolderPath = objSession.m_strDestFolderPath;
            m_iScanType = objSession.m_iScanType;
            m_BrefNodeBTreeRootNode = objSession.m_BrefNodeBTreeRootNode;
            m_BrefBlockBTreeRootNode = objSession.m_BrefBlockBTreeRootNode;
            m_uniqueDescDictList = objSession.m_uniqueDescDictList;
            m_uniqueIndexDictList = objSession.m_uniqueIndexDictList;
            m_uniqueBBTList = objSession.m_uniqueBBTList;
            m_objBBTDictLock = new object();
            m_dTblIndexTab = objSession.m_dTblIndexTab;
            m_dTblFolders = objSession.m_dTblFolders;
            m_FolderObj = objSession.m_FolderObj;
            m_IDToNameDictList = objSession.m_IDToNameDictList;
            if (null != m_FolderObj)
                foreach (Folder objFolder in m_FolderObj)
                    objFolder.m_PSTReaderGenericObj = this;

            openFile(m_StrFileName);
            m_objLogFile.Info("DeSerialize : session of " + m_StrFileName + " restored from " + p_strFilePath);
        }
    }
}
