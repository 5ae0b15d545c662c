/*
 * Holds one data row with its attachment and recipient tables, together with one slot for each
 * item type: mail, contact, appointment, task, note, journal and distribution list.
 */
using System;
using System.Data;
using TORTEZA.SysMessagingItems;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
	internal class SysItemMapperParams
	{
        /// <summary>
        /// Only m_objMail is assigned explicitly; the other item slots keep their default null.
        /// </summary>
        internal SysItemMapperParams(DataRow p_objDataRow, DataTable p_Attachments, DataTable p_Recipients)
		{
            m_objMail = null;
            m_objDataRow = p_objDataRow;
            m_Attachments = p_Attachments;
            m_Recipients = p_Recipients;
		}
        internal Mail m_objMail;
        internal ContactItem m_objContact;
        internal AppointmentItem m_objCalendar;
        internal TaskItem m_objTask;
        internal NoteItem m_objNote;
        internal JournalItem m_objJournal;
        internal DistListItem m_objDistList;
        internal DataRow m_objDataRow;
        internal DataTable m_Attachments;
        internal DataTable m_Recipients;
	}
}
