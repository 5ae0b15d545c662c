/*
 * Carries the parameters for item-found and attachment-found events. MailFoundParams holds the
 * folder ID and type, the absolute path, a generic object, a message count and one slot per item
 * kind: mail, appointment, contact, task, note, journal and distribution list. AttachFoundParams
 * holds a source attachment, its index or ID, and slots for a destination mail and attachment. All
 * constructors are internal and all fields are internal, so only code in this assembly creates,
 * fills and reads them. Both parameterless constructors set m_bRaiseEvents to true; the other
 * constructors take it from the caller.
 */
using System;
using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysReader2Helper;

namespace PrinoVex.Recovery.Email
{
	public class MailFoundParams
	{
        /// <summary>
        /// Counts and IDs start at 0, references at null, the path as an empty string, and EML
        /// creation is off. Fields this constructor does not assign, such as m_objDistList and
        /// m_objGetParams, keep their default null.
        /// </summary>
        internal MailFoundParams()
        {
            m_bRaiseEvents = true;
            m_bCreateEML = false;
            m_objMail = null;
            m_lFolderID = 0;
            m_strAbsolutePath = String.Empty;
            m_objGeneric = null;
            m_iMsgCnt = 0;
            m_strAttachID = null;
            m_iFolderType = 0;
            m_objAttachToReturn = null;
            m_objGenericID = null;
            m_objEmailItem = null;
            m_objCalendar = null;
            m_objContact = null;
            m_objTask = null;
            m_objNote = null;
            m_objJournal = null;
        }
		/// <summary>
		/// The folder, path, generic object, message count and folder type come from the caller.
		/// m_objMail, the attachment fields and the ID fields are cleared and EML creation is off.
		/// The per-kind item fields keep their default null.
		/// </summary>
		internal MailFoundParams(bool p_RaiseEvents, long p_lFolderID, string p_strAbsPath, 
            object p_objGeneric,int p_iMsgCnt, int p_FolderType)
		{
			m_bRaiseEvents		= p_RaiseEvents;
			m_lFolderID			= p_lFolderID;
			m_strAbsolutePath	= p_strAbsPath;
			m_objGeneric		= p_objGeneric;
			m_objMail			= null;
			m_iMsgCnt			= p_iMsgCnt;
            m_strAttachID       = null;
            m_objAttachToReturn = null;
            m_objGenericID = null;
            m_objEmailItem = null;
            m_iFolderType = p_FolderType;
            m_bCreateEML = false;
		}

        internal bool m_bRaiseEvents;
        internal Mail m_objMail;
        internal long m_lFolderID;
        internal int m_iFolderType;
        internal string m_strAbsolutePath;
        internal object m_objGeneric;
        internal int m_iMsgCnt;
        internal String m_strAttachID;
        internal TORTEZA.SysMessagingItems.Attachment m_objAttachToReturn;
        internal GenericItemID m_objGenericID;
        internal Mail m_objEmailItem;
        internal bool m_bCreateEML;
        internal GetParams m_objGetParams;
        internal object  m_objID;
        internal MailItemType m_objItemType;
        internal object m_objItemObject;
        internal AppointmentItem m_objCalendar;
        internal ContactItem m_objContact;
        internal TaskItem m_objTask;
        internal NoteItem m_objNote;
        internal JournalItem m_objJournal;
        internal DistListItem m_objDistList;
	}
    /// <summary>
    /// Contains the parameters related to raising 'AttachFound' event.
    /// </summary>
    public class AttachFoundParams
    {
        internal AttachFoundParams()
        {
            m_bRaiseEvents = true;
            m_objDestEmail = null;
            m_iAttchIndexOrID = 0;
            m_attach = null;
            m_objdestAttach = null;
            m_strAttachmentID = String.Empty;
            m_objGenericID = null;
            m_objEmailItem = null;
        }
        /// <summary>
        /// The source attachment and its index or ID come from the caller. The destination and ID
        /// slots start empty. m_strAttachmentID starts as an empty string rather than null.
        /// </summary>
        internal AttachFoundParams(bool p_bRaiseEvents, Attachment p_objAttach, int p_iAttchIndexOrID)
        {
            m_bRaiseEvents = p_bRaiseEvents;
            m_attach = p_objAttach;
            m_iAttchIndexOrID = p_iAttchIndexOrID;
            m_objDestEmail = null;
            m_objdestAttach = null;
            m_strAttachmentID = String.Empty;
            m_objGenericID = null;
            m_objEmailItem = null;
        }
        internal string m_strAttachmentID;
        internal GenericItemID m_objGenericID;
        internal Mail m_objEmailItem;
        internal bool m_bRaiseEvents;
        internal Mail m_objDestEmail;
        internal int m_iAttchIndexOrID;
        internal Attachment m_attach;
        internal TORTEZA.SysMessagingItems.Attachment m_objdestAttach;
    }
}
