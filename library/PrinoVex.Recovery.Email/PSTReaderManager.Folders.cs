using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The folder, item and event half of the reader engine: the folder list and folder table that
    /// fastScan builds from, the items of each folder, the type of an item from its message class,
    /// the mapping of a recovered row to an item, format detection, and what the host is told
    /// while a file is read.
    /// </summary>
    public abstract partial class PSTReaderManager
    {
        #region Events and Delegates

        /// <summary>
        /// Raised for the mailbox when its file is opened (p_objParams.m_objGeneric is the reader,
        /// m_strAbsolutePath the file), for each folder (m_objGeneric is the Folder) and for each
        /// item of a folder (m_objGeneric is the item, m_objItemType its kind, m_iMsgCnt its index in
        /// the folder). Folder and item carry the folder's id, absolute path and node type.
        /// </summary>
        public delegate void OnItemFound(object p_objSender, MailFoundParams p_objParams);

        /// <summary>
        /// Progress of a scan: the percentage done and the bytes read so far (0 when not counted).
        /// </summary>
        public delegate void OnProgress(int p_iPercentage, long p_lBytesRead);

        /// <summary>Progress of the 4K-page OST reader (PSTReader2013).</summary>
        public OnProgress Progress2013;

        /// <summary>Progress of the Unicode PST reader (PSTReader64Bit).</summary>
        public OnProgress Progress64Bit;

        /// <summary>Progress of the ANSI PST reader (PSTReader32Bit).</summary>
        public OnProgress Progress32Bit;

        #endregion

        /// <summary>
        /// Node id of the root folder of every mailbox (NID_ROOT_FOLDER, 0x122). setFolderPath
        /// names it IPMRoot.
        /// </summary>
        internal const long ROOT_FOLDER_ID = 290;

        /// <summary>
        /// Node id of an OST's IPM subtree (0x2142), whose sub-folders readFolderObject hangs from
        /// the root when system folders are skipped.
        /// </summary>
        internal const long IPM_SUBTREE_ID = 8514;

        #region Format detection

        /// <summary>
        /// Reads the file header ([MS-PST] 2.2.2.6) and creates the reader of its format with the
        /// caller's flag, destination and key: wVer 14 or 15 an ANSI PST (PSTReader32Bit), 36 a
        /// 4K-page OST (PSTReader2013), 23 and above a Unicode PST or OST (PSTReader64Bit). The
        /// type found ("ANSI", "UNICODE", "UNICODE_2013", the names the factory takes) is written
        /// to the create parameters before the reader is made, so the host learns it even when
        /// the reader refuses the key.
        /// </summary>
        /// <returns>true with the reader; false with none when the header is no mailbox header,
        /// the file cannot be read or the reader refuses the key.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckFileFormat(string p_strPath, out PSTReaderManager p_objReader, bool p_bIsReadersInstance,
            string p_strDestFolderPath, string p_strkey, TORTEZA.Reader.Reader2.CreateParam p_objCreateParams)
        {
            p_objReader = null;
            try
            {
                byte[] bytHeader = new byte[12];
                using (FileStream objStream = new FileStream(p_strPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (objStream.ReadAtLeast(bytHeader, bytHeader.Length, false) < bytHeader.Length)
                        return false;
                }

                // dwMagic "!BDN", then dwCRCPartial, wMagicClient and wVer at offset 10.
                if (0x21 != bytHeader[0] || 0x42 != bytHeader[1] || 0x44 != bytHeader[2] || 0x4E != bytHeader[3])
                {
                    m_objLogFile.Error("CheckFileFormat : " + p_strPath + " has no mailbox header");
                    return false;
                }

                ushort wVer = BitConverter.ToUInt16(bytHeader, 10);
                string strFileType;
                if (14 == wVer || 15 == wVer)
                    strFileType = "ANSI";
                else if (36 == wVer)
                    strFileType = "UNICODE_2013";
                else if (23 <= wVer)
                    strFileType = "UNICODE";
                else
                {
                    m_objLogFile.Error("CheckFileFormat : " + p_strPath + " has unknown version " + wVer);
                    return false;
                }

                if (null != p_objCreateParams)
                    p_objCreateParams.m_strFileType = strFileType;

                switch (strFileType)
                {
                    case "ANSI":
                        p_objReader = new PSTReader32Bit(p_bIsReadersInstance, p_strDestFolderPath, p_strkey);
                        break;
                    case "UNICODE":
                        p_objReader = new PSTReader64Bit(p_bIsReadersInstance, p_strDestFolderPath, p_strkey);
                        break;
                    default:
                        p_objReader = new PSTReader2013(p_bIsReadersInstance, p_strDestFolderPath, p_strkey);
                        break;
                }
                p_objReader.fileSize = new FileInfo(p_strPath).Length;
                return true;
            }
            catch (Exception ex)
            {
                p_objReader = null;
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        #endregion

        #region Folder list and folder table

        /// <summary>
        /// Puts the root folder in the folder list when the scan found no node for it, so that
        /// every path has its top (its row then comes from addDefaultFolderObject).
        /// m_bIPMRootFound tells whether the file had it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void addMissingRootFolder()
        {
            m_bIPMRootFound = m_allFolderIDList.Contains(ROOT_FOLDER_ID);
            if (!m_bIPMRootFound)
                m_allFolderIDList.Insert(0, ROOT_FOLDER_ID);
        }

        /// <summary>
        /// Puts in the folder list the folders that folders or messages name as their parent but
        /// that the scan found no node for, so that what hangs from them keeps a folder. Unless
        /// deleted items are asked for (m_bRecoverDeletedItems), a deleted folder is first left
        /// out of the list, and deleted folders and messages name no parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void addMissingParentFolders()
        {
            if (!m_bRecoverDeletedItems)
                m_allFolderIDList.RemoveAll(lId => ROOT_FOLDER_ID != lId && TryGetValue(lId, out BTreeDescLeafNode objFolder) && isNodeDeleted(objFolder));

            List<long> arrMissing = new List<long>();
            List<long> arrIds = new List<long>(m_allFolderIDList);
            if (null != m_allMessageList)
                arrIds.AddRange(m_allMessageList);

            BTreeDescLeafNode objNode;
            foreach (long lId in arrIds)
            {
                // Only a normal folder node id (type 2 in its low 5 bits) can be a parent.
                if (TryGetValue(lId, out objNode) && 2 == (objNode.ParentID & 0x1F) && (m_bRecoverDeletedItems || !isNodeDeleted(objNode))
                    && !m_allFolderIDList.Contains(objNode.ParentID) && !arrMissing.Contains(objNode.ParentID))
                    arrMissing.Add(objNode.ParentID);
            }

            m_allFolderIDList.AddRange(arrMissing);
        }

        /// <summary>
        /// Tells whether a node the scan found is deleted: the scan found no data block for it, or
        /// the allocation map does not hold the block's space (isItemDeletedPermanently). The nodes
        /// QuickOpen reads (scan type 1) come from the live node b-tree, and none is deleted.
        /// </summary>
        internal bool isNodeDeleted(BTreeDescLeafNode p_objNode)
        {
            BTreeIndexLeafNodeBase objBlock;
            if (1 == m_iScanType)
                return false;
            return !TryGetValue(p_objNode.DescID, out objBlock) || isItemDeletedPermanently(objBlock.Offset, objBlock.Size);
        }

        /// <summary>
        /// Adds the row of a folder whose block could not be read: "Recovered Folder N" when its
        /// node is known (setFolderPath takes its parent from the node), else "Orphan Folder N"
        /// under the root (a parent only named by others).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void addDefaultFolderObject(long p_lFolderID, ref DataTable p_dTblFolders)
        {
            try
            {
                if (null == p_dTblFolders)
                    p_dTblFolders = new DataTable();

                foreach (string strCol in new string[] { "Folder ID", "Parent ID", "3001" })
                {
                    if (!p_dTblFolders.Columns.Contains(strCol))
                        p_dTblFolders.Columns.Add(strCol, typeof(System.String));
                }

                DataRow drFolder = p_dTblFolders.NewRow();
                drFolder["Folder ID"] = p_lFolderID.ToString();

                BTreeDescLeafNode objNode;
                if (TryGetValue(p_lFolderID, out objNode))
                    drFolder["3001"] = "Recovered Folder " + m_RecoveredFolderCount++;
                else
                {
                    drFolder["3001"] = "Orphan Folder " + m_OrphanFolderCount++;
                    drFolder["Parent ID"] = ROOT_FOLDER_ID.ToString();
                }

                p_dTblFolders.Rows.Add(drFolder);
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Tells whether a folder is one of the mailbox's own (system) folders rather than a folder
        /// of the IPM subtree: the IPM subtree itself and what hangs from the root outside it. The
        /// mailbox's own folders are made before the IPM subtree, so a folder directly under the
        /// root with a smaller id than it is one of them; the IPM subtree's sub-folders, hung from
        /// the root by readFolderObject, have larger ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsSysFolder(string p_strFolderID)
        {
            long lId = long.Parse(p_strFolderID);
            BTreeDescLeafNode objNode;

            // The walk up is bounded, so a parent loop in a damaged file ends it.
            for (int i = 0; i < 256 && ROOT_FOLDER_ID != lId; i++)
            {
                if (IPM_SUBTREE_ID == lId)
                    return true;
                if (!TryGetValue(lId, out objNode) || IPM_SUBTREE_ID == objNode.ParentID)
                    return false;
                if (ROOT_FOLDER_ID == objNode.ParentID)
                    return lId < IPM_SUBTREE_ID;
                lId = objNode.ParentID;
            }
            return false;
        }

        /// <summary>
        /// Builds a folder's absolute path through its parents up to the root
        /// ("IPMRoot\...\Name").
        /// </summary>
        /// <returns>false, leaving the path as it is, when the parents do not reach the root.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getPathUsingParent(Folder p_objFolder, out string p_strPath, Folder[] p_arrFolders)
        {
            p_strPath = null;
            if (ROOT_FOLDER_ID == p_objFolder.FolderID)
            {
                p_strPath = "IPMRoot";
                return true;
            }

            string strPath = p_objFolder.Name;
            Folder objFolder = p_objFolder;
            // At most one step per folder, so a parent loop ends the walk.
            for (int i = 0; i < p_arrFolders.Length; i++)
            {
                long lParentID = objFolder.ParentID;
                objFolder = Array.Find(p_arrFolders, f => null != f && f.FolderID == lParentID);
                if (null == objFolder || objFolder == p_objFolder)
                    return false;

                if (ROOT_FOLDER_ID == objFolder.FolderID)
                {
                    p_strPath = "IPMRoot\\" + strPath;
                    return true;
                }
                strPath = objFolder.Name + "\\" + strPath;
            }
            return false;
        }

        /// <summary>
        /// Gives each folder the messages whose parent it is (m_uniqueFoldersDictList, taken by
        /// Folder.MapEmailListFromDict), in ascending node id order: the messages not deleted
        /// (isNodeDeleted); when deleted items are asked for (m_bRecoverDeletedItems), every
        /// message and the older versions of each, each under the folder it names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void initEmailListByFolders()
        {
            if (null == m_uniqueFoldersDictList)
                m_uniqueFoldersDictList = new Dictionary<long, List<BTreeDescLeafNodeBase>>();

            BTreeDescLeafNode objNode;
            foreach (long lId in m_allMessageList)
            {
                if (!TryGetValue(lId, out objNode))
                    continue;

                if (!m_bRecoverDeletedItems)
                {
                    if (!isNodeDeleted(objNode))
                        addToFolderList(objNode.ParentID, objNode);
                    continue;
                }
                addToFolderList(objNode.ParentID, objNode);
                if (null == objNode.ChildNodes)
                    continue;
                foreach (BTreeDescLeafNode objChild in objNode.ChildNodes)
                    addToFolderList(objChild.ParentID, objChild);
            }
        }

        private void addToFolderList(long p_lFolderID, BTreeDescLeafNode p_objNode)
        {
            List<BTreeDescLeafNodeBase> arrMails;
            if (!m_uniqueFoldersDictList.TryGetValue(p_lFolderID, out arrMails))
                m_uniqueFoldersDictList.Add(p_lFolderID, arrMails = new List<BTreeDescLeafNodeBase>());
            arrMails.Add(new BTreeDescLeafNodeBase(p_objNode));
        }

        /// <summary>
        /// Drops a message node a folder has taken (Folder.GetEmailList), so no other folder takes
        /// it again.
        /// </summary>
        internal void RemoveDid(long p_lId)
        {
            lock (m_uniqueDescDictList)
                m_uniqueDescDictList.Remove(p_lId);
        }

        #endregion

        #region Items

        /// <summary>
        /// Sets the item type from the message class (PR_MESSAGE_CLASS, 0x001A), with the type
        /// numbers of MessageItem.MessageItemType: IPM.Contact, IPM.Appointment, IPM.DistList,
        /// IPM.StickyNote, IPM.Task, IPM.Activity (journal) and their sub-classes; every other
        /// class (IPM.Note, meeting requests and responses, reports, posts) is a mail. An
        /// unreadable class leaves the type as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void getMailItemType(ref int p_iMailItemType, ref MessageItem p_contItemObj, ref MessageItem.listdata p_data)
        {
            object objValue = null;
            getItemValue(ref p_contItemObj, ref p_data, ref objValue);
            string strClass = objValue as string;
            if (string.IsNullOrEmpty(strClass))
                return;

            if (isMessageClass(strClass, "IPM.Contact"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Contact;
            else if (isMessageClass(strClass, "IPM.Appointment"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Appointment;
            else if (isMessageClass(strClass, "IPM.DistList"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_DistList;
            else if (isMessageClass(strClass, "IPM.StickyNote"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Note;
            else if (isMessageClass(strClass, "IPM.Task"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Task;
            else if (isMessageClass(strClass, "IPM.Activity"))
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_JournalEntry;
            else
                p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Mail;
        }

        /// <summary>
        /// A class is the given one or a sub-class of it ("IPM.Task" but not "IPM.TaskRequest").
        /// </summary>
        private static bool isMessageClass(string p_strClass, string p_strBase)
        {
            return p_strClass.Equals(p_strBase, StringComparison.OrdinalIgnoreCase)
                || p_strClass.StartsWith(p_strBase + ".", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the item of a recovered row as Folder.GetItem does: through the mapper of its type
        /// for the host's reader, else through the item's own constructor.
        /// </summary>
        /// <returns>the item, also left in p_objItem; null for an unknown type.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal object MapObjectByItemType(BTreeDescLeafNode p_descLeafNode, DataTable p_allAttachments, DataTable p_allRecipient,
            DataRow p_dataRowObj, int p_iMailItemType, ref object p_objItem)
        {
            try
            {
                SysItemMapperParams objParams = new SysItemMapperParams(p_dataRowObj, p_allAttachments, p_allRecipient);
                switch (p_iMailItemType)
                {
                    case (int)MessageItem.MessageItemType.enMIT_Mail:
                        if (m_IsReadersInstance) { new SysMessagingMailMapper(objParams); p_objItem = objParams.m_objMail; }
                        else p_objItem = new Mail(p_descLeafNode.Id, p_dataRowObj, p_allAttachments, p_allRecipient);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_Contact:
                        if (m_IsReadersInstance) { new SysMessagingContactMapper(objParams); p_objItem = objParams.m_objContact; }
                        else p_objItem = new ContactItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_Appointment:
                        if (m_IsReadersInstance) { new SysAppointmentMapper(objParams); p_objItem = objParams.m_objCalendar; }
                        else p_objItem = new AppointmentItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments, p_allRecipient);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_Note:
                        if (m_IsReadersInstance) { new SysMessagingNoteMapper(objParams); p_objItem = objParams.m_objNote; }
                        else p_objItem = new NoteItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_Task:
                        if (m_IsReadersInstance) { new SysMessagingTaskMapper(objParams); p_objItem = objParams.m_objTask; }
                        else p_objItem = new TaskItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_JournalEntry:
                        if (m_IsReadersInstance) { new SysMessagingJournalMapper(objParams); p_objItem = objParams.m_objJournal; }
                        else p_objItem = new JournalItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments);
                        break;
                    case (int)MessageItem.MessageItemType.enMIT_DistList:
                        if (m_IsReadersInstance) { new SysMessagingDistListMapper(objParams); p_objItem = objParams.m_objDistList; }
                        else p_objItem = new DistListItem(p_descLeafNode.Id, p_dataRowObj, p_allAttachments);
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            return p_objItem;
        }

        /// <summary>
        /// Tells whether a recovered row passes the host's object filter (GetParams.ObjectFilter),
        /// a DataTable filter expression over the row's columns. No filter expression passes every
        /// row; a filter the row cannot be tested against (a column it lacks) passes none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool checkFilter(object p_objFilter, DataRow p_dataRowObj)
        {
            string strFilter = p_objFilter as string;
            if (string.IsNullOrEmpty(strFilter))
                return true;

            try
            {
                // The row is still detached from its table, so it is tested in a copy of it.
                DataTable dTblRow = p_dataRowObj.Table.Clone();
                dTblRow.Rows.Add(p_dataRowObj.ItemArray);
                return 0 < dTblRow.Select(strFilter).Length;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("checkFilter : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The extension of an attachment's file name with its dot (".doc"), as the attachment
        /// extension property holds it; empty when it has none.
        /// </summary>
        internal string GetFileExtension(string p_strFileName)
        {
            return Path.GetExtension(p_strFileName);
        }

        #endregion

        #region Events and progress

        /// <summary>
        /// The handlers of the reader's ItemFound event. Each reader declares the event itself, so
        /// its handlers are in that reader's own field of the same name.
        /// </summary>
        private OnItemFound getItemFoundHandlers()
        {
            for (Type objType = GetType(); typeof(PSTReaderManager) != objType; objType = objType.BaseType)
            {
                FieldInfo objField = objType.GetField("ItemFound", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (null != objField)
                    return objField.GetValue(this) as OnItemFound;
            }
            return null;
        }

        /// <summary>
        /// Hands p_objParams to the host; a handler's failure is logged and does not stop the
        /// reading.
        /// </summary>
        private void raiseItemFound(OnItemFound p_objHandlers, MailFoundParams p_objParams)
        {
            try
            {
                p_objHandlers(this, p_objParams);
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Tells whether the host listens for items of the given type (MessageItem.MessageItemType
        /// or DataSets): items go to the host through ItemFound, so any handler of it listens for
        /// every type.
        /// </summary>
        internal bool isEventRegistered(int p_iItemType)
        {
            return null != getItemFoundHandlers();
        }

        /// <summary>
        /// Tells the host that the mailbox file is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RaiseMailBoxFoundEvent()
        {
            OnItemFound objHandlers = getItemFoundHandlers();
            if (null == objHandlers)
                return;

            MailFoundParams objParams = new MailFoundParams();
            objParams.m_strAbsolutePath = m_StrFileName;
            objParams.m_objGeneric = this;
            raiseItemFound(objHandlers, objParams);
        }

        /// <summary>
        /// Tells the host of every folder the scan built (p_bRaiseFolders) and of every item in
        /// each, recovered and made through Folder.GetItem (p_bRaiseItems). An item that cannot be
        /// recovered is left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void raiseAllFolderEvents(bool p_bRaiseItems, bool p_bRaiseFolders)
        {
            OnItemFound objHandlers = getItemFoundHandlers();
            if (null == objHandlers || null == m_FolderObj)
                return;

            foreach (Folder objFolder in m_FolderObj)
            {
                if (m_StopFlag)
                    return;

                // The folder type is the node type in the low 5 bits of the folder id.
                int iFolderType = (int)(objFolder.FolderID & 0x1F);
                if (p_bRaiseFolders)
                    raiseItemFound(objHandlers, new MailFoundParams(true, objFolder.FolderID, objFolder.AbsolutePath, objFolder, objFolder.TotalRecoverableEmails, iFolderType));

                if (!p_bRaiseItems)
                    continue;

                for (int i = 0; i < objFolder.TotalRecoverableEmails; i++)
                {
                    object objItem;
                    int iMailItemType = 0;
                    if (!objFolder.GetItem(i, out objItem, ref iMailItemType, null))
                        continue;

                    MailFoundParams objParams = new MailFoundParams(true, objFolder.FolderID, objFolder.AbsolutePath, objItem, i, iFolderType);
                    // The item type numbers are those of MailItemType.
                    objParams.m_objItemType = (MailItemType)iMailItemType;
                    raiseItemFound(objHandlers, objParams);
                }
            }
        }

        /// <summary>
        /// Keeps the percentage the reading has reached, which the next stage's progress starts
        /// from (m_iPrevPercentage); the readers report it through their progress delegate.
        /// </summary>
        internal void updateReaderPercentage(int p_iPercentage)
        {
            m_iPrevPercentage = (short)p_iPercentage;
        }

        #endregion
    }
}
