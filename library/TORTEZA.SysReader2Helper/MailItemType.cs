namespace TORTEZA.SysReader2Helper
{
    /// <summary>
    /// Types of MailItem objects.
    /// </summary>
    [System.Serializable()]
    public enum MailItemType
    {
        /// <summary>
        /// Invalid.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// A Contact: Ipm.Contact.
        /// </summary>
        Contact = 1,
        /// <summary>
        /// An Appointment: Ipm.Appointment.
        /// </summary>
        Appointment = 2,
        /// <summary>
        /// A Distribution List: Ipm.DistList.
        /// </summary>
        DistList = 3,
        /// <summary>
        /// A Note: Ipm.Note.
        /// </summary>
        Note = 4,
        /// <summary>
        /// A Sticky Note: Ipm.StickyNote.
        /// </summary>
        StickyNote = 5,
        /// <summary>
        /// A Task: Ipm.Task.
        /// </summary>
        Task = 6,
        /// <summary>
        /// Message Manager: IPM.MessageManager.
        /// </summary>
        MessageManager = 7,
        /// <summary>
        /// Microsoft Migration Status: ArchivePublic.MigrationStatus
        /// </summary>
        MicrosoftMigrationStatus = 8,
        /// <summary>
        /// Rule Organizer Message: ArchiveDefault.RuleOrganizer
        /// </summary>
        RuleOrganizer = 9,
        /// <summary>
        /// Rule Message: ArchiveDefault.RuleMessage
        /// </summary>
        RuleMessage = 10,
        /// <summary>
        /// Extended Rule Message: ArchiveAssociated.ExtendedRuleMessage
        /// </summary>
        ExtendedRuleMessage = 11,
        /// <summary>
        /// Configuration RSS Rule
        /// </summary>
        ConfigurationRssRule = 12,
        /// <summary>
        /// Journal Entry
        /// </summary>
        Journal = 13
    }
}
