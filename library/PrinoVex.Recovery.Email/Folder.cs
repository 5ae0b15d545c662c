/*
 * Models one recovered mail folder. Its metadata is parsed from a row of a folder table, and its
 * place in the tree is rebuilt by matching folder IDs. Its items are held as descriptor nodes that
 * become mail, contact, appointment, note, task, journal or distribution-list objects on demand.
 * Setup runs in stages: a constructor fills the fields, GetSubFoldersList collects child IDs,
 * GetObjectLinks turns those IDs and ParentID into object references, and AddMail,
 * MapEmailListFromDict or GetEmailList fills the item list. The PSTReaderManager in
 * m_PSTReaderGenericObj resolves column item types to names, hands over and releases descriptor
 * nodes, and recovers item content in GetItem. Children are walked with GetFirstSubFolder and
 * GetNextSubFolder, which share one cursor, or read by index with GetFolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using TORTEZA.SysMessagingItems;


namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Represents an Email Folder object
    /// </summary>
    [Serializable]
    public class Folder
    {
        /// <summary>
        /// Item type codes compared against the p_iMailItemType that recoverItem reports; the
        /// switch in each GetItem picks the item class by these values. Any code other than these
        /// seven falls to the default branch, leaves p_GenericObj null and makes GetItem return
        /// false.
        /// </summary>
        private const int ItemTypeContact = 1;
        private const int ItemTypeAppointment = 2;
        private const int ItemTypeDistList = 3;
        private const int ItemTypeMail = 4;
        private const int ItemTypeNote = 5;
        private const int ItemTypeTask = 6;
        private const int ItemTypeJournal = 13;

        /// <summary>
        /// Counts read from the folder row, not computed from m_allMails, so TotalItems and
        /// TotalRecoverableEmails can differ.
        /// </summary>
        int m_TotalItems;
        int m_UnreadItems;
        /// <summary>
        /// One cursor per folder, shared by GetFirstSubFolder and GetNextSubFolder, so two
        /// interleaved walks over the same folder move each other's position.
        /// </summary>
        int m_LastFolderIndex; // This counter is for the enumerator method
        /// <summary>
        /// Set by AddSubFolderObject or the copy constructor; the DataRow constructor and
        /// GetObjectLinks never set it, so a folder linked only through GetObjectLinks can report
        /// false here while still having subfolders.
        /// </summary>
        bool m_HasSubFolder = false;
        bool m_isDeleted = false;

        /// <summary>
        /// Key matched against the ParentID of other folders and of message nodes; stays 0 when the
        /// row has no usable "Folder ID".
        /// </summary>
        long m_FolderID = 0;
        long m_ParentID = 0;

        string m_Name = "";
        string m_AbsolutePath = "";
        string m_Comment = "";
        /// <summary>
        /// Kept when the row has no non-empty content description column.
        /// </summary>
        string m_defaultFolderType = "IPF.Note";
        /// <summary>
        /// Descriptor nodes of the items in this folder; the position in this list is the p_Index
        /// used by GetItem and GetItemDescriptor. It stays null until AddMail, MapEmailListFromDict
        /// or GetEmailList fills it.
        /// </summary>
        List<BTreeDescLeafNodeBase> m_allMails;

        /// <summary>
        /// Child folder IDs, filled by GetSubFoldersList or AddSubFolderObject; GetObjectLinks
        /// resolves them into m_allSubFolderObj in the same order.
        /// </summary>
        List<long> m_allSubFolders;
        /// <summary>
        /// Filled only by AddSubFolderObject. The subfolder getters and TotalRecoverableSubfolders
        /// in this class read the array m_allSubFolderObj, not this list.
        /// </summary>
        internal List<Folder> m_arrAllSubFolderObj;
        /// <summary>
        /// Can hold null slots where GetObjectLinks found no folder for an ID, or where the copied
        /// folder had a null child.
        /// </summary>
        internal Folder[] m_allSubFolderObj;
        internal Folder m_ParentFolderObj;

        /// <summary>
        /// Not serialized, so it is null after deserialization, and GetItem then returns false
        /// until a reader is supplied, for example through the copy constructor.
        /// </summary>
        [NonSerialized] internal PSTReaderManager m_PSTReaderGenericObj;

        public int TotalRecoverableEmails
        {
            // Zero while the item list has not been built.
            get { return m_allMails != null ? m_allMails.Count : 0; }
        }

        public int TotalRecoverableSubfolders
        {
            get 
            {
                int icount = 0;
                // Counts array slots, including null slots left by unmatched child IDs.
                icount = m_allSubFolderObj != null ? m_allSubFolderObj.Length : 0;
                return icount;
            }
        }

        public int TotalItems
        {
            get { return m_TotalItems; }
        }

        public int UnreadItems
        {
            get { return m_UnreadItems; }
        }

        public bool HasSubFolder
        {
            get { return m_HasSubFolder; }
        }

        public bool IsDeleted
        {
            get { return m_isDeleted; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string AbsolutePath
        {
            get { return m_AbsolutePath; }
        }

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public string DefaultFolderType
        {
            get { return m_defaultFolderType; }
        }

        public long FolderID
        {
            get { return m_FolderID; }
            set { m_FolderID = value; }
        }

        public long ParentID
        {
            get { return m_ParentID; }
            set { m_ParentID = value; }
        }

        /// <summary>
        /// Appends the child to both the object list and the ID list and marks this folder as
        /// having subfolders. It does not set the child's parent; that is SetParentFolderObject's
        /// job. Duplicates are not checked, so adding the same child twice stores it twice.
        /// </summary>
        internal bool AddSubFolderObject(Folder p_SubFolderObject)
        {
            bool bret = false;

            if (null == p_SubFolderObject)
                return bret;

            try
            {
                if (false == m_HasSubFolder)
                    m_HasSubFolder = true;

                if (null == m_arrAllSubFolderObj)
                    m_arrAllSubFolderObj = new List<Folder>();

                m_arrAllSubFolderObj.Add(p_SubFolderObject);

                if (null == m_allSubFolders)
                    m_allSubFolders = new List<long>();

                m_allSubFolders.Add(p_SubFolderObject.m_FolderID);

                bret = true;
            }
            catch (Exception)
            {
                bret = false;
            }

            return bret;
        }

        /// <summary>
        /// The first parent stored wins: a later call leaves an existing parent in place. The
        /// return value stays false on every path, including when the parent is stored.
        /// </summary>
        internal bool SetParentFolderObject(Folder p_ParentFolderObject)
        {
            bool bret = false;

            if (null == p_ParentFolderObject)
                return bret;

            try
            {
                if (null == m_ParentFolderObj)
                    m_ParentFolderObj = p_ParentFolderObject;
            }
            catch (Exception)
            {
            }

            return bret;
        }


        /// <summary>
        /// Appends without checking for duplicates; the list is created on first use. Returns false
        /// for a null node.
        /// </summary>
        internal bool AddMail(BTreeDescLeafNode p_MessageNode)
        {
            bool bret = false;

            if (null == p_MessageNode)
                return bret;

            try
            {
                if (null == m_allMails)
                    m_allMails = new List<BTreeDescLeafNodeBase>();

                m_allMails.Add((BTreeDescLeafNodeBase)p_MessageNode);

                bret = true;
            }
            catch (Exception)
            {
            }

            return bret;
        }

        /// <summary>
        /// Same defaults as initialize(), except that the list, array and reader fields keep their
        /// default null.
        /// </summary>
        public Folder()
        {
            // Important Field
            m_TotalItems = 0;
            m_UnreadItems = 0;
            m_LastFolderIndex = 0;
            m_HasSubFolder = false;
            m_isDeleted = false;
            m_FolderID = 0;
            m_ParentID = 0;
            m_Name = "";
            m_AbsolutePath = "";
            m_Comment = "";
            m_defaultFolderType = "IPF.Note";
        }

        /// <summary>
        /// Builds a copy bound to another reader. The ID list and mail list are assigned by
        /// reference, so the copy and the source share those list instances. Subfolders are rebuilt
        /// recursively into new Folder objects. m_ParentFolderObj and m_arrAllSubFolderObj are not
        /// carried over, so GetParentFolder on a copy returns false.
        /// </summary>
        public Folder(Folder p_objFldToCopy,PSTReaderManager p_objGenericReader)
        {
            m_PSTReaderGenericObj = p_objGenericReader;
            m_allSubFolders = p_objFldToCopy.m_allSubFolders;
            m_allMails = p_objFldToCopy.m_allMails;
            m_FolderID = p_objFldToCopy.m_FolderID;
            m_ParentID = p_objFldToCopy.ParentID;
            m_AbsolutePath = p_objFldToCopy.AbsolutePath;
            m_HasSubFolder = p_objFldToCopy.m_HasSubFolder;
            m_isDeleted = p_objFldToCopy.m_isDeleted;
            m_Name = p_objFldToCopy.Name;
            m_Comment = p_objFldToCopy.Comment;
            m_TotalItems = p_objFldToCopy.TotalItems;
            m_UnreadItems = p_objFldToCopy.UnreadItems;
            m_defaultFolderType = p_objFldToCopy.m_defaultFolderType;

            // A null child in the source leaves a null slot at the same index, so indexes match
            // between source and copy.
            if (p_objFldToCopy.m_allSubFolderObj != null && p_objFldToCopy.m_allSubFolderObj.Length > 0)
            {
                m_allSubFolderObj = new Folder[p_objFldToCopy.m_allSubFolderObj.Length];
                
                for (int i = 0; i < p_objFldToCopy.m_allSubFolderObj.Length; i++)
                {
                    Folder p_objChldFldr = p_objFldToCopy.m_allSubFolderObj[i];
                    if (null == p_objChldFldr)
                        continue;

                    m_allSubFolderObj[i] = new Folder();
                    // Recursion copies the whole subtree; each copied child gets the same reader,
                    // and none gets a parent link.
                    m_allSubFolderObj[i] =  new Folder(p_objChldFldr,p_objGenericReader);
                }
            }
        
        }

        /// <summary>
        /// Resets every field, including the reader reference, so anything that needs the reader
        /// must assign it after this call.
        /// </summary>
        private void initialize()
        {
            m_TotalItems = 0;
            m_UnreadItems = 0;
            m_LastFolderIndex = 0;
            m_HasSubFolder = false;
            m_isDeleted = false;

            m_FolderID = 0;
            m_ParentID = 0;

            m_Name = "";
            m_AbsolutePath = "";
            m_Comment = "";
            m_defaultFolderType = "IPF.Note";

            m_allMails = null;
            m_allSubFolders = null;
            m_allSubFolderObj = null;
            m_ParentFolderObj = null;
            m_PSTReaderGenericObj = null;
        }

        /// <summary>
        /// Reads one folder-table row. Columns with the four fixed labels are parsed directly.
        /// Every other column name is read as a hexadecimal item type, which the reader maps to a
        /// name such as "Folder Name"; a column named "1F", for example, parses as 31. Each column
        /// has its own try block, so a failing column is skipped and leaves its field at the
        /// default.
        /// </summary>
        internal Folder(DataRow data, PSTReaderManager p_PSTReaderGenericObj)
        {
            initialize();

            int iItemType = 0;
            string sItemName = "";
            string sResolution = "";

            // Must come after initialize(), which clears this field; in the other order every hex
            // column lookup would throw and be skipped silently.
            m_PSTReaderGenericObj = p_PSTReaderGenericObj;

            for (int i = 0; i < data.Table.Columns.Count; i++)
            {
                try
                {                             
                    sResolution = data.Table.Columns[i].ColumnName;

                    // DBNull and empty cells are skipped before the cast, so defaults stay. A cell
                    // that is not a string throws InvalidCastException and the column is skipped.
                    if (data[sResolution] == DBNull.Value || string.IsNullOrEmpty((string)data[sResolution]))
                        continue;

                    switch (sResolution)
                    {
                        case "Folder ID":
                            m_FolderID = long.Parse((string)data["Folder ID"]);
                            // continue moves on to the next column; without it the label would
                            // reach the hex parse below, which throws for these names.
                            continue;

                        case "Parent ID":
                            m_ParentID = long.Parse((string)data["Parent ID"]);
                            continue;


                        case "Absolute Path":
                            m_AbsolutePath = (string)data["Absolute Path"];
                            continue;

                        case "Is Deleted":
                            // Only "1" gives true; any other integer gives false, and non-numeric
                            // text throws, leaving the flag false.
                            m_isDeleted = int.Parse((string)data["Is Deleted"]) == 1 ? true : false;
                            continue;

                    }

                    // A column name that is not valid hex throws FormatException here, so unknown
                    // columns are ignored.
                    iItemType = int.Parse(sResolution, NumberStyles.HexNumber);

                    // sItemName is only read when the reader reports a known type; a value left
                    // over from an earlier column is not used after a failed lookup.
                    if (m_PSTReaderGenericObj.getItemNameFrmItemType(iItemType, ref sItemName))
                    {
                        switch (sItemName)
                        {
                            case "Folder Name":
                                m_Name = (string)data[sResolution];
                                break;

                            case "Comment":
                                m_Comment = (string)data[sResolution];
                                break;

                            case "No Of Emails In Folder":
                                // Counts are parsed as decimal integers; a bad value throws and
                                // the count stays 0.
                                m_TotalItems = int.Parse((string)data[sResolution]);
                                break;

                            case "No Of Unread Emails In Folder":
                                m_UnreadItems = int.Parse((string)data[sResolution]);
                                break;

                            case "Folder Content Description":
                                m_defaultFolderType = (string)data[sResolution];
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds the child ID list from rows whose Parent ID equals this folder's ID. The ID
        /// list is replaced even when nothing matches, so earlier IDs, such as those from
        /// AddSubFolderObject, are lost, and the method returns false with an empty list.
        /// </summary>
        internal bool GetSubFoldersList(ref DataTable p_FolderTbl)
        {
            try
            {
                m_allSubFolders = new List<long>();

                // The ID is quoted, so for ID 123 the filter is [Parent ID] = '123', a string
                // comparison that fits a column of strings.
                DataRow[] rows2 = p_FolderTbl.Select("[Parent ID] = '" + m_FolderID.ToString() + "'");
                if (rows2 == null || rows2.Length <= 0)
                    return false;

                for (int i = 0; i < rows2.Length; i++)
                {
                    // When this folder is the root and a row names the root as its own child, that
                    // row is skipped, so the root never lists itself as a subfolder.
                    if (m_FolderID == PSTReaderManager.ROOT_FOLDER_ID && long.Parse((string)rows2[i]["Folder ID"]) == PSTReaderManager.ROOT_FOLDER_ID)
                        continue;

                    m_allSubFolders.Add(long.Parse((string) rows2[i]["Folder ID"]));
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Turns IDs into object references by linear search over f_folderObjs, in two passes.
        /// First it finds the parent by m_ParentID and stores it. Then it fills one subfolder slot
        /// per ID in m_allSubFolders, so GetSubFoldersList or AddSubFolderObject must have run
        /// first. A null entry in the array throws, and the catch returns false.
        /// </summary>
        internal bool GetObjectLinks(ref Folder[] f_folderObjs)
        {
            bool bret = false;

            try
            {
                int iIdx = 0;
                
                //Search ParentFolder
                for (iIdx = 0; iIdx < f_folderObjs.Length; iIdx++)
                {
                    if (f_folderObjs[iIdx].m_FolderID == m_ParentID)
                    {
                        // The parent is linked first only when the reader exists, its
                        // m_bIPMRootFound flag is set, and this folder's ID is not 290.
                        if (null != m_PSTReaderGenericObj && m_PSTReaderGenericObj.m_bIPMRootFound && m_FolderID != 290 )       //290....NULL folder issue
                        {
                            // Recurses only into a parent that has no parent yet, so the ancestor
                            // chain is linked upward before this folder stores its own parent.
                            if (null == f_folderObjs[iIdx].m_ParentFolderObj)
                                f_folderObjs[iIdx].GetObjectLinks(ref f_folderObjs);
                        }
                        bret = true;
                        break;
                    }
                }

                // Because of the break, iIdx still holds the matching index here; when nothing
                // matched it equals the array length and is not used.
                if (bret)
                    m_ParentFolderObj = f_folderObjs[iIdx];
                // Reset so the flag can be reused for the subfolder matching below.
                bret = false;

                //Search all sub folders
                if (m_allSubFolders == null || m_allSubFolders.Count <= 0)
                    return false;

                // One slot per child ID, in the same order as m_allSubFolders; any earlier array
                // is replaced.
                m_allSubFolderObj = new Folder[m_allSubFolders.Count];

                if (m_allSubFolderObj == null || m_allSubFolderObj.Length < 0)
                    return false;

                for (int jdx = 0; jdx < m_allSubFolders.Count; jdx++)
                {
                    bret = false; 

                    for (iIdx = 0; iIdx < f_folderObjs.Length; iIdx++)
                    {
                        if (f_folderObjs[iIdx].m_FolderID == m_allSubFolders[jdx])
                        {
                            bret = true;
                            break;
                        }
                    }

                    // An ID with no matching folder leaves a null slot, so GetFirstSubFolder,
                    // GetNextSubFolder and GetFolder can return true with a null folder.
                    if (bret == true)
                        m_allSubFolderObj[jdx] = f_folderObjs[iIdx];
                }

                // Returns true however many child IDs were matched.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void SetPath(string p_strPath)
        {
            // Besides the constructors, this is the only way to change AbsolutePath, because the
            // property has no setter.
            this.m_AbsolutePath = p_strPath;
        }


        /// <summary>
        ///  Sort the mails id in ascending order
        /// </summary>
        /// <param name="p_allMails"></param>
        /// <returns></returns>
        ArrayList SortMailsById(ArrayList p_allMails)
        {
            try
            {

                // In-place selection sort by ascending DescID, returning the same ArrayList. For
                // IDs [40, 8, 25]: pass 0 finds 8 and swaps it to the front, giving [8, 40, 25];
                // pass 1 finds 25 and swaps, giving [8, 25, 40]. An element that is not a
                // BTreeDescLeafNodeBase throws, the catch swallows it, and the list comes back
                // partly sorted.
                for (int i = 0; i < p_allMails.Count; i++)
                {
                    BTreeDescLeafNodeBase p_mailMin = (BTreeDescLeafNodeBase)p_allMails[i];
                    int min = i;
                    for (int j = i + 1; j < p_allMails.Count; j++)
                    {
                        BTreeDescLeafNodeBase p_mail = (BTreeDescLeafNodeBase)p_allMails[j];
                        // Strict greater-than keeps the first of equal IDs as the minimum in each
                        // pass.
                        if (p_mailMin.DescID > p_mail.DescID)
                        {
                            min = j;
                            p_mailMin = p_mail;
                        }

                    }


                    if (i != min)
                    {
                        BTreeDescLeafNodeBase p_temp = (BTreeDescLeafNodeBase)p_allMails[min];
                        p_allMails[min] = p_allMails[i];
                        p_allMails[i] = p_temp;
                    }


                }

            }
            catch (Exception)
            {
                ;
            }

            return p_allMails;

        }

        /// <summary>
        /// Copies list of mails from dictionary to folder.
        /// </summary>
        /// <returns></returns>
        internal bool MapEmailListFromDict()
        {
            bool bRet = false;
            List<BTreeDescLeafNodeBase> p_MailsLeafNode = null;
            
            try
            {            
                // Takes over the list that the reader's dictionary holds under this folder's ID
                // and removes that entry. A second call, or another folder with the same ID, finds
                // nothing, returns false and leaves m_allMails as it was. The folder keeps the
                // same list instance rather than a copy.
                if (null != m_PSTReaderGenericObj && null != m_PSTReaderGenericObj.m_uniqueFoldersDictList && m_PSTReaderGenericObj.m_uniqueFoldersDictList.Count > 0)
                {
                    if (true == m_PSTReaderGenericObj.m_uniqueFoldersDictList.TryGetValue(m_FolderID, out p_MailsLeafNode))
                    {
                        m_allMails = p_MailsLeafNode;
                        m_PSTReaderGenericObj.m_uniqueFoldersDictList.Remove(m_FolderID);
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return bRet;
        }
        
        /// <summary>
        ///  Overload to be called when m_isLoadMails
        /// </summary>
        /// <returns></returns>
        internal bool GetEmailList(PSTReaderManager p_objGenericReader, ArrayList p_allMessageList)
        {
            try
            {               
                // Starts a fresh list each call, discarding earlier items. A top-level node whose
                // ParentID is this folder is added directly. Otherwise any of its child nodes that
                // belong here are added. The children of a node that belongs here are not
                // examined.
                m_allMails = new List<BTreeDescLeafNodeBase>();
                BTreeDescLeafNode p_MessageLeafNode;
                BTreeDescLeafNodeBase p_MainMessageLeafNode;

                // The Int64 loop variable unboxes each element; any other element type throws
                // InvalidCastException, which is logged and gives false, and items added before it
                // stay in m_allMails.
                foreach (Int64 DescId in p_allMessageList)
                {
                    if (false == p_objGenericReader.TryGetValue(DescId, out p_MessageLeafNode))
                        continue;

                    if (p_MessageLeafNode.ParentID == m_FolderID)
                    {
                        p_MainMessageLeafNode = new BTreeDescLeafNodeBase(p_MessageLeafNode);
                        m_allMails.Add(p_MainMessageLeafNode);

                        if (null == p_MessageLeafNode.ChildNodes)
                            p_objGenericReader.RemoveDid(DescId);
                    }
                    else
                    {
                        if (null != p_MessageLeafNode.ChildNodes)
                        {
                            foreach (BTreeDescLeafNode p_ChildNode in p_MessageLeafNode.ChildNodes)
                            {
                                if (p_ChildNode.ParentID == m_FolderID)
                                {
                                    p_MainMessageLeafNode = new BTreeDescLeafNodeBase(p_ChildNode);
                                    m_allMails.Add(p_MainMessageLeafNode);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch(Exception p_e)
            {
                // Logged through the reader manager's static log before returning false.
                PSTReaderManager.m_objLogFile.Error(p_e.Message);
                PSTReaderManager.m_objLogFile.Error(p_e.StackTrace);

                return false;
            }

        }

        /// <summary>
        /// Builds new, unlinked Folder objects for the rows whose Parent ID matches. The row
        /// parsing is similar to the DataRow constructor but differs: there is no DBNull or empty
        /// check, the IDs are unboxed as long, Is Deleted uses bool.Parse, and item-type column
        /// names are parsed as decimal. The children get no reader, parent or subfolder links.
        /// Select runs outside any try block, so its exceptions reach the caller.
        /// </summary>
        internal bool GetSubFolders(ref DataTable p_FolderTbl, out Folder[] p_FolderArrObj)
        {
            DataRow data;
            int iItemType = 0;
            string sItemName = "";
            string sResolution = "";
            p_FolderArrObj = new Folder[0];

            // Unquoted here, so for ID 123 the filter is [Parent ID] = 123, a numeric comparison.
            DataRow[] rows2 = p_FolderTbl.Select("[Parent ID] = " + m_FolderID.ToString());
            // Sized from the matching rows; with no children the out array is empty and the method
            // returns false.
            p_FolderArrObj = new Folder[rows2.Length];
            if (rows2 == null || rows2.Length <= 0)
                return false;

            for (int i = 0; i < rows2.Length; i++)
            {
                data = rows2[i];
                p_FolderArrObj[i] = new Folder();
                for (int j = 0; j < data.Table.Columns.Count; j++)
                {
                    try
                    {
                        sResolution = data.Table.Columns[j].ColumnName;

                        switch (sResolution)
                        {
                            case "Folder ID":
                                // The cell must hold a boxed long; any other type throws and the
                                // ID stays 0.
                                p_FolderArrObj[i].m_FolderID = (long)data[sResolution];
                                continue;

                            case "Parent ID":
                                p_FolderArrObj[i].m_ParentID = (long)data[sResolution];
                                continue;


                            case "Absolute Path":
                                p_FolderArrObj[i].m_AbsolutePath = (string)data[sResolution];
                                continue;

                            case "Is Deleted":
                                // Accepts only "True" or "False" (case-insensitive); "1" throws
                                // and the flag stays false.
                                p_FolderArrObj[i].m_isDeleted = bool.Parse((string)data[sResolution]);
                                continue;

                        }

                        // Decimal parse, so a column named "1F" throws here and is skipped.
                        iItemType = int.Parse(sResolution);

                        // Uses this folder's reader; if it is null, each lookup throws and names
                        // and counts stay at their defaults.
                        if (m_PSTReaderGenericObj.getItemNameFrmItemType(iItemType, ref sItemName))
                        {
                            switch (sItemName)
                            {
                                case "Folder Name":
                                    p_FolderArrObj[i].m_Name = (string)data[sResolution];
                                    break;

                                case "Comment":
                                    p_FolderArrObj[i].m_Comment = (string)data[sResolution];
                                    break;

                                case "No Of Emails In Folder":
                                    p_FolderArrObj[i].m_TotalItems = int.Parse((string)data[sResolution]);
                                    break;

                                case "No Of Unread Emails In Folder":
                                    p_FolderArrObj[i].m_UnreadItems = int.Parse((string)data[sResolution]);
                                    break;

                                case "Folder Content Description":
                                    p_FolderArrObj[i].m_defaultFolderType = (string)data[sResolution];
                                    break;

                                default:
                                    break;
                            }
                        }


                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Returns false until GetObjectLinks or SetParentFolderObject has stored a parent, and
        /// always for copies made by the copy constructor.
        /// </summary>
        public bool GetParentFolder(out Folder p_FolderObj)
        {
            p_FolderObj = null;
            if (m_ParentFolderObj != null)
                p_FolderObj = m_ParentFolderObj;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Resets the shared cursor to 0, starting a new walk.
        /// </summary>
        public bool GetFirstSubFolder(out Folder p_FirstSubFolder)
        {
            p_FirstSubFolder = null;
            if (m_allSubFolderObj != null && m_allSubFolderObj.Length > 0)
            {
                p_FirstSubFolder = m_allSubFolderObj[0];
                m_LastFolderIndex = 0;
                return true;
            }
            else
                return false;
        }

        public bool GetNextSubFolder(out Folder p_NextSubFolder)
        {
            p_NextSubFolder = null;
            // With 3 subfolders, GetFirstSubFolder returns slot 0, two calls here return slots 1
            // and 2, and the next call returns false because 3 > 3 fails. Called without
            // GetFirstSubFolder on a new folder, the first result is slot 1.
            if (m_allSubFolderObj != null && m_allSubFolderObj.Length > 0 &&
                 m_allSubFolderObj.Length > m_LastFolderIndex + 1)
            {
                // Pre-increment means the first call returns index 1, because GetFirstSubFolder
                // has already returned index 0. GetFirstSubFolder resets m_LastFolderIndex, so
                // each new pass starts again from index 0.
                p_NextSubFolder = m_allSubFolderObj[++m_LastFolderIndex];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Random access that leaves the shared cursor untouched; it returns true with a null
        /// folder for an unmatched slot.
        /// </summary>
        public bool GetFolder(int p_Index, out Folder p_FirstSubFolder)
        {
            p_FirstSubFolder = null;
            if (m_allSubFolderObj != null && m_allSubFolderObj.Length > 0 &&
                 p_Index >= 0 && p_Index < m_allSubFolderObj.Length)
            {
                 p_FirstSubFolder = m_allSubFolderObj[p_Index];
                 return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Recovers one item by position. The stored node is wrapped in a BTreeDescLeafNode and
        /// passed to recoverItem, which fills the row, attachment and recipient tables and the type
        /// code. The switch then builds either a mapped object, when the reader is a readers
        /// instance, or one of this library's item classes. Exceptions while building are swallowed
        /// and the result is decided by the null check at the end.
        /// </summary>
        public bool GetItem(int p_Index, out object p_GenericObj, ref int p_iMailItemType, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter)
        {
            p_GenericObj = null;
            // Reset before any early return, so every false return before recoverItem leaves the
            // type at 0.
            p_iMailItemType = 0;
            // An index equal to Count passes this check but is rejected by the inner one below.
            if (m_allMails == null || m_allMails.Count <= 0 ||
                 p_Index < 0 || p_Index > m_allMails.Count)
                return false;

            DataTable dataTbl = null;
            DataTable dataAttachTbl = null;
            DataTable dataRecipTbl = null;
            DataRow dataRow = null;
            BTreeDescLeafNodeBase p_MessageLeafNodeBase = null;
            BTreeDescLeafNode p_MessageLeafNode = null;

            if (null != m_PSTReaderGenericObj)
            {
                if (null != m_allMails && p_Index < m_allMails.Count)
                {
                    p_MessageLeafNodeBase = m_allMails[p_Index];
                    p_MessageLeafNode = new BTreeDescLeafNode(p_MessageLeafNodeBase, 0L);
                }
                else
                    return false;

                dataTbl = new DataTable();
                // Starts from a row of a new empty table; ref lets recoverItem fill or replace it.
                dataRow = dataTbl.NewRow();

                if (false == m_PSTReaderGenericObj.recoverItem(p_MessageLeafNode, ref dataRow, out dataAttachTbl, out dataRecipTbl,ref p_iMailItemType, p_oAttachFilter))
                    return false;
            }
            else
                return false;

            

            try
            {
                bool bIsReaderInstance=false;

                // Selects between the mapper-built objects and this library's own item classes.
                if (m_PSTReaderGenericObj != null && m_PSTReaderGenericObj.m_IsReadersInstance)
                    bIsReaderInstance = true;

                switch (p_iMailItemType)
                {
                    case ItemTypeMail:   // Populate the Mail Item
                        if (bIsReaderInstance)
                        {
                            // The result is read from the params object after the mapper has been
                            // constructed over it.
                            SysItemMapperParams p_objMailMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingMailMapper objMailMapper = new SysMessagingMailMapper(p_objMailMapper);

                            p_GenericObj = p_objMailMapper.m_objMail;
                        }
                        else
                        {
                            Mail p_EmailIObj = null;
                            // Takes the node's Id together with the recovered row and tables.
                            p_EmailIObj = new Mail(p_MessageLeafNode.Id, dataRow, dataAttachTbl, dataRecipTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;

                    case ItemTypeContact: // Populate the Contact Item
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objContactMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingContactMapper objContactMapper = new SysMessagingContactMapper(p_objContactMapper);
                            p_GenericObj = p_objContactMapper.m_objContact;
                        }
                        else
                        {
                            ContactItem p_contactIObj = null;
                            p_contactIObj = new ContactItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_contactIObj;
                        }
                        break;

                    case ItemTypeAppointment: // Populate the Appointment Item

                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objAppointmentMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysAppointmentMapper objContactMapper = new SysAppointmentMapper(p_objAppointmentMapper);
                            p_GenericObj = p_objAppointmentMapper.m_objCalendar;
                        }
                        else
                        {
                            AppointmentItem p_appointIObj = null;
                            p_appointIObj = new AppointmentItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl, dataRecipTbl);
                            p_GenericObj = p_appointIObj;
                        }
                        break;

                    case ItemTypeNote:   // Populate the Note Item
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objNoteMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingNoteMapper objMailMapper = new SysMessagingNoteMapper(p_objNoteMapper);

                            p_GenericObj = p_objNoteMapper.m_objNote;
                        }
                        else
                        {
                            NoteItem p_EmailIObj = null;
                            p_EmailIObj = new NoteItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }

                        break;

                    case ItemTypeTask:
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objTaskMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingTaskMapper objMailMapper = new SysMessagingTaskMapper(p_objTaskMapper);

                            p_GenericObj = p_objTaskMapper.m_objTask;
                        }
                        else
                        {
                            TaskItem p_EmailIObj = null;
                            p_EmailIObj = new TaskItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;

                    case ItemTypeJournal:
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objJournalMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingJournalMapper objMailMapper = new SysMessagingJournalMapper(p_objJournalMapper);
                            p_GenericObj = p_objJournalMapper.m_objJournal;
                        }
                        else
                        {
                            JournalItem p_EmailIObj = null;
                            p_EmailIObj = new JournalItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;
                    case ItemTypeDistList:   // Populate the DistList Item
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objDistListMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingDistListMapper objDistListMapper = new SysMessagingDistListMapper(p_objDistListMapper);

                            p_GenericObj = p_objDistListMapper.m_objDistList;
                        }
                        
                        else
                        {
                            DistListItem p_DIObj = null;
                            p_DIObj = new DistListItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_DIObj;
                        }

                        break;
                    // A type code outside the constants lands here, so GetItem returns false even
                    // though recoverItem succeeded.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }

            // Exceptions in the switch are swallowed, so failure shows only as a null object here.
            if (p_GenericObj ==null)
                return false;

            return true;            
        }

        /// <summary>
        /// Same index rule as GetItem, but it returns a BTreeDescLeafNode wrapping the stored node
        /// without recovering any content.
        /// </summary>
        internal bool GetItemDescriptor(int p_Index, out BTreeDescLeafNode p_DescLeafNode)
        {
            bool bRet   = false;
            p_DescLeafNode = null;

            try
            {
                if (m_allMails == null || m_allMails.Count <= 0 ||
                     p_Index < 0 || p_Index > m_allMails.Count)
                    return false;

                BTreeDescLeafNodeBase p_MessageLeafNodeBase = null;

                if (null != m_allMails && p_Index < m_allMails.Count)
                {
                    p_MessageLeafNodeBase = m_allMails[p_Index];
                    p_DescLeafNode = new BTreeDescLeafNode(p_MessageLeafNodeBase, 0L);
                    bRet = true;
                }
            }
            catch(Exception)
            {
            }

            return bRet;
        }

        /// <summary>
        /// True only when every header field is empty (both dates at MinValue, To, sender address
        /// and name empty, Size 0) and there are no attachments. The bodies then decide. All four
        /// bodies empty gives true. Otherwise a non-empty HTML or RTF body shorter than 20
        /// characters gives true. For example, an HTMLBody of "&lt;p&gt;&lt;/p&gt;" (7 characters)
        /// gives true, while only a plain Body "hello" gives false.
        /// </summary>
        private bool IsEmptyMail(Mail p_objMail)
        {
            bool bRet = false;

            if (!(p_objMail.SentOn == DateTime.MinValue && p_objMail.ReceivedDateTime == DateTime.MinValue 
                && string.IsNullOrEmpty(p_objMail.To) && string.IsNullOrEmpty(p_objMail.SenderEmailAddress)
                && string.IsNullOrEmpty(p_objMail.SenderName) && p_objMail.Size == 0))
                return bRet;

            // The empty branch lets the check go on only when there are no attachments.
            if (((GenericMessageItem)p_objMail).Attachments == null || 0 == ((GenericMessageItem)p_objMail).Attachments.Count)
            {                
            }
            else
                return bRet;

            if (string.IsNullOrEmpty(p_objMail.HTMLBody) && string.IsNullOrEmpty(p_objMail.RTFBody)
                    && string.IsNullOrEmpty(p_objMail.Body) && string.IsNullOrEmpty(p_objMail.BodyPrefix))
            {
                bRet = true;
            }
            else
            {
                bool brtfChk = false;
                if (!string.IsNullOrEmpty(p_objMail.HTMLBody) && p_objMail.HTMLBody.Length < 20)
                {
                    brtfChk = true;
                }
                if (!string.IsNullOrEmpty(p_objMail.RTFBody) && p_objMail.RTFBody.Length < 20)
                {
                    brtfChk = true;
                }

                if (brtfChk)
                    bRet = true;
                else
                    bRet = false;
            }


            return bRet;
        }

        //p_iMailItemType - Added to be passed through recover item functions
        public bool GetItem(int p_Index, out object p_GenericObj, ref int p_iMailItemType, 
            TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter, TORTEZA.MailExaminerCommon.GetParams p_objParams)
        {
            p_GenericObj = null;
            p_iMailItemType = 0;
            if (m_allMails == null || m_allMails.Count <= 0 ||
                 p_Index < 0 || p_Index > m_allMails.Count)
                return false;

            DataTable dataTbl = null;
            DataTable dataAttachTbl = null;
            DataTable dataRecipTbl = null;
            DataRow dataRow = null;
            BTreeDescLeafNodeBase p_MessageLeafNodeBase = null;
            BTreeDescLeafNode p_MessageLeafNode = null;

            if (null != m_PSTReaderGenericObj)
            {
                if (null != m_allMails && p_Index < m_allMails.Count)
                {
                    p_MessageLeafNodeBase = m_allMails[p_Index];
                    p_MessageLeafNode = new BTreeDescLeafNode(p_MessageLeafNodeBase, 0L);
                }
                else
                    return false;

                dataTbl = new DataTable();
                dataRow = dataTbl.NewRow();

                if (false == m_PSTReaderGenericObj.recoverItem(p_MessageLeafNode, ref dataRow, out dataAttachTbl, out dataRecipTbl, ref p_iMailItemType, p_oAttachFilter, p_objParams))
                    return false;
            }
            else
                return false;

            

            try
            {
                bool bIsReaderInstance=false;
                bool bIsSetEmptyItem = false;
               
                if (m_PSTReaderGenericObj != null && m_PSTReaderGenericObj.m_IsReadersInstance)
                    bIsReaderInstance = true;

                // && binds tighter than ||, so this reads (type is 0 and the row has more than 5
                // columns) or (the row has 6 to 19 columns). Type 0 with 30 columns gives true and
                // becomes mail; type 2 with 10 columns sets the flag but keeps type 2; type 0 with
                // 3 columns gives false, stays 0 and ends in a false return.
                if ((p_iMailItemType == 0) && (null != dataRow) && (null != dataRow.ItemArray)
                    && (dataRow.ItemArray.Length > 5) ||
                    ((null != dataRow) && (null != dataRow.ItemArray)
                    && (dataRow.ItemArray.Length > 5) && (dataRow.ItemArray.Length < 20)))
                {
                    // Only a zero type is turned into mail; a known type keeps its value and the
                    // flag is only read in the mail branch.
                    if(0 == p_iMailItemType)
                        p_iMailItemType = ItemTypeMail;

                    bIsSetEmptyItem = true;
                }

                switch (p_iMailItemType)
                {
                    case ItemTypeMail:   // Populate the Mail Item
                        {
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objMailMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingMailMapper objMailMapper = new SysMessagingMailMapper(p_objMailMapper);

                            p_GenericObj = p_objMailMapper.m_objMail;

                            // A zero size becomes 1. The empty check below tests Subject instead
                            // of Size, so this does not affect it.
                            if (0 == p_objMailMapper.m_objMail.Size)
                                p_objMailMapper.m_objMail.Size = 1;
                        
                            // When an empty mail is rejected, p_GenericObj has already been
                            // assigned above, so the out value is non-null on these false returns;
                            // callers go by the return value.
                            if (bIsSetEmptyItem)
                            {
                                if (p_objMailMapper.m_objMail.SentOn == DateTime.MinValue && p_objMailMapper.m_objMail.ReceivedDateTime == DateTime.MinValue 
                                    && string.IsNullOrEmpty(p_objMailMapper.m_objMail.To) && string.IsNullOrEmpty(p_objMailMapper.m_objMail.SenderEmailAddress)
                                    && string.IsNullOrEmpty(p_objMailMapper.m_objMail.SenderName) && string.IsNullOrEmpty(p_objMailMapper.m_objMail.Subject))
                                {
                                    if (((GenericMessageItem)p_objMailMapper.m_objMail).Attachments == null || 0 == ((GenericMessageItem)p_objMailMapper.m_objMail).Attachments.Count)
                                    {
                                        if (string.IsNullOrEmpty(p_objMailMapper.m_objMail.HTMLBody) && string.IsNullOrEmpty(p_objMailMapper.m_objMail.RTFBody) &&
                                            string.IsNullOrEmpty(p_objMailMapper.m_objMail.Body) && string.IsNullOrEmpty(p_objMailMapper.m_objMail.BodyPrefix))
                                        {
                                            // No header, no attachments and all four bodies empty:
                                            // the item is rejected.
                                            return false;
                                        }
                                        else
                                        {
                                            bool brtfChk = false;
                                            // HTML or RTF text under 20 characters counts as empty
                                            // and is rejected; for example, an RTFBody of 12
                                            // characters gives false. Longer HTML or RTF, or only
                                            // a plain Body, keeps the item.
                                            if (!string.IsNullOrEmpty(p_objMailMapper.m_objMail.HTMLBody) && p_objMailMapper.m_objMail.HTMLBody.Length < 20)
                                            {
                                                brtfChk = true;
                                            }
                                            if (!string.IsNullOrEmpty(p_objMailMapper.m_objMail.RTFBody) && p_objMailMapper.m_objMail.RTFBody.Length < 20)
                                            {
                                                brtfChk = true;
                                            }

                                            if (brtfChk)
                                                return false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Mail p_EmailIObj = null;
                            // This path builds the mail with no empty check.
                            p_EmailIObj = new Mail(p_MessageLeafNode.Id, dataRow, dataAttachTbl, dataRecipTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;
                        }

                    case ItemTypeContact: // Populate the Contact Item
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objContactMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingContactMapper objContactMapper = new SysMessagingContactMapper(p_objContactMapper);
                            p_GenericObj = p_objContactMapper.m_objContact;
                        }
                        else
                        {
                            ContactItem p_contactIObj = null;
                            p_contactIObj = new ContactItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_contactIObj;
                        }
                        break;

                    case ItemTypeAppointment: // Populate the Appointment Item

                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objAppointmentMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysAppointmentMapper objContactMapper = new SysAppointmentMapper(p_objAppointmentMapper);
                            p_GenericObj = p_objAppointmentMapper.m_objCalendar;
                        }
                        else
                        {
                            AppointmentItem p_appointIObj = null;
                            p_appointIObj = new AppointmentItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl, dataRecipTbl);
                            p_GenericObj = p_appointIObj;
                        }
                        break;

                    case ItemTypeNote:   // Populate the Note Item
                        {
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objNoteMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingNoteMapper objMailMapper = new SysMessagingNoteMapper(p_objNoteMapper);

                            p_GenericObj = p_objNoteMapper.m_objNote;
                        }
                        else
                        {
                            NoteItem p_EmailIObj = null;
                            p_EmailIObj = new NoteItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }

                        break;
                        }

                    case ItemTypeTask:
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objTaskMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingTaskMapper objMailMapper = new SysMessagingTaskMapper(p_objTaskMapper);

                            p_GenericObj = p_objTaskMapper.m_objTask;
                        }
                        else
                        {
                            TaskItem p_EmailIObj = null;
                            p_EmailIObj = new TaskItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;

                    case ItemTypeJournal:
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objJournalMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingJournalMapper objMailMapper = new SysMessagingJournalMapper(p_objJournalMapper);
                            p_GenericObj = p_objJournalMapper.m_objJournal;
                        }
                        else
                        {
                            JournalItem p_EmailIObj = null;
                            p_EmailIObj = new JournalItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_EmailIObj;
                        }
                        break;
                    case ItemTypeDistList:   // Populate the DistList Item
                        if (bIsReaderInstance)
                        {
                            SysItemMapperParams p_objDistListMapper = new SysItemMapperParams(dataRow, dataAttachTbl, dataRecipTbl);
                            SysMessagingDistListMapper objDistListMapper = new SysMessagingDistListMapper(p_objDistListMapper);

                            p_GenericObj = p_objDistListMapper.m_objDistList;
                        }
                        
                        else
                        {
                            DistListItem p_DIObj = null;
                            p_DIObj = new DistListItem(p_MessageLeafNode.Id, dataRow, dataAttachTbl);
                            p_GenericObj = p_DIObj;
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception p_e)
            {
                // Unlike the four-argument overload, this one logs the exception message and stack
                // trace before the null check decides the result.
                PSTReaderManager.m_objLogFile.Error(p_e.Message);
                PSTReaderManager.m_objLogFile.Error(p_e.StackTrace);
            }

            if (p_GenericObj == null)
                return false;

            return true;
        }
            
    }

}
