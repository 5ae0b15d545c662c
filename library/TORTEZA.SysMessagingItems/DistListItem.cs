/*
 * Holds the fields of one distribution list as settable properties over GenericMessageItem. Its
 * constructor passes null for the recipients table, so only the id, the row and the attachments
 * reach the base. Codes such as BodyFormat, Importance and Sensitivity are plain ints here, unlike
 * the enum types used by AppointmentItem, so any integer is accepted.
 */
using System;
using System.Collections;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A distribution list (IPM.DistList); its members are in Members.
    /// </summary>
    [Serializable]
    public class DistListItem : GenericMessageItem
    {
        public DistListItem() { }
        /// <summary>
        /// Always gives the base constructor null in place of a recipients table, because this
        /// constructor takes no recipients argument.
        /// </summary>
        public DistListItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments)
            : base(p_lMsgID, p_objRow, p_objAttachments, null) { }
        public int ABPArrayType { get; set; }
        public string AddressCountryCode { get; set; }
        public int BodyFormat { get; set; }
        public string BusinessCity { get; set; }
        public string BusinessCountry { get; set; }
        public string BusinessState { get; set; }
        public int CheckSum { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string DepartmentName { get; set; }
        public string DisplayNamePrefix { get; set; }
        public string DLName { get; set; }
        public string FileAs { get; set; }
        public int FileUnderId { get; set; }
        public int FlagStatus { get; set; }
        public string IMAddress { get; set; }
        public int Importance { get; set; }
        public bool Journal { get; set; }
        public string Keyword2 { get; set; }
        public string Language { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// MemberCount is stored apart from Members, so it is not updated when the list changes and
        /// may differ from Members.Count.
        /// </summary>
        public int MemberCount { get; set; }
        /// <summary>
        /// An untyped ArrayList that stays null until assigned, so callers must check for null and
        /// know what type its elements are.
        /// </summary>
        public ArrayList Members { get; set; }
        public string MessageClass { get; set; }
        public int Priority { get; set; }
        public bool Private { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string ReferredBy { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReplyRequested { get; set; }
        public bool ResponseRequested { get; set; }
        public int Sensitivity { get; set; }
        public bool Sent { get; set; }
        public string SubjectPrefix { get; set; }
        public int TaskMode { get; set; }
        public string Title { get; set; }
    }
}
