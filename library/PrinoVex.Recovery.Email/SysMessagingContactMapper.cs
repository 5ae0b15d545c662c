/*
 * Builds a ContactItem from one DataRow whose column names say which contact field each value
 * belongs to. The constructor does the whole run in a fixed order: it creates the item and stores
 * it on the params object, gives its fields starting values in initialize, copies recognised
 * column values over them in readContactProperties, and then passes the item and the params'
 * attachments to readAttachments. Most text columns are copied through ToString, while date,
 * number, flag, hex and byte-array columns are parsed or decoded first. Each column is mapped
 * inside its own try block, so a bad value is logged and the rest of the row is still mapped.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

using System.Data;

using TORTEZA.SysMessagingItems;
using System.Runtime.CompilerServices;


namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The mapper does its work while it is being constructed and leaves the result on the params
    /// object, so callers read m_objContact rather than anything on the mapper itself. The
    /// constructor is internal, so instances can only be created from inside this assembly.
    /// </summary>
    [Serializable]
    public class SysMessagingContactMapper : SysMessagingMapper
    {
        #region constructor
        /// <summary>
        /// Runs the full mapping for one row in four steps: create, set defaults, map columns, then
        /// attachments. A null p_objSysItemParams throws NullReferenceException on the first
        /// assignment. If readAttachments throws, the exception leaves the constructor, but
        /// m_objContact already holds the mapped contact by then, so a caller that catches it can
        /// still read the column values from the params object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SysMessagingContactMapper(SysItemMapperParams p_objSysItemParams)
        {
            
            // The contact is created and stored on the params object first, so callers get an item
            // even if reading a column fails later.
            p_objSysItemParams.m_objContact = new ContactItem();
            // Defaults must be set before reading the row: any column that is absent, null or
            // empty keeps the value set here.
            this.initialize(p_objSysItemParams.m_objContact);
            // The boolean result is discarded. A null row returns false and leaves only the
            // defaults, and from here that looks the same as a row whose columns were all empty or
            // all failed.
            readContactProperties(p_objSysItemParams.m_objContact, p_objSysItemParams.m_objDataRow);
            // Attachments are handled last, after every column has been copied, so readAttachments
            // receives a contact whose row fields are already in place.
            readAttachments(p_objSysItemParams.m_objContact, p_objSysItemParams.m_Attachments);
        }

        /// <summary>
        /// Every statement here is a plain store that reads nothing, so the order of the lines does
        /// not matter. The pattern is null for text, DateTime.MinValue for dates, false for
        /// switches and 0 for numbers. A few fields instead take named constants or literals:
        /// Flags, IPMClass, Importance, SelectedMailingAddress, Sensitivity and Sent. IsDeleted and
        /// Contacts are not set here, so without their columns they keep whatever new ContactItem()
        /// gave them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void initialize(ContactItem p_oContact)
        {
            
            // _Reserved4 and _Reserved5 have no case in the column switch, so they leave mapping
            // as 0.
            p_oContact._Reserved4                              = 0;
            p_oContact._Reserved5                              = 0;
            p_oContact.AlternateRecipientAllowed               = false;
            // Each DateTime.MinValue default survives when its column is absent, empty, or fails
            // DateTime.Parse, because the parse exception is caught for that column alone. A date
            // still at MinValue after mapping means no usable text was found, unless the column
            // itself held that value.
            p_oContact.Anniversary                             = DateTime.MinValue;
            p_oContact.AssistantName                           = null;
            p_oContact.AssistantTelephoneNumber                = null;
            p_oContact.AutoForwarded                           = false;
            p_oContact.BCC                                     = null;
            p_oContact.BillingInformation                      = null;
            p_oContact.Birthday                                = DateTime.MinValue;
            p_oContact.Body                                    = null;
            p_oContact.BodyFormat                              = 0;
            p_oContact.Business2TelephoneNumber                = null;
            p_oContact.BusinessAddress                         = null;
            p_oContact.BusinessAddressCity                     = null;
            p_oContact.BusinessAddressCountry                  = null;
            p_oContact.BusinessAddressPostalCode               = null;
            p_oContact.BusinessAddressPostOfficeBox            = null;
            p_oContact.BusinessAddressState                    = null;
            p_oContact.BusinessAddressStreet                   = null;
            p_oContact.BusinessFaxNumber                       = null;
            p_oContact.BusinessHomePage                        = null;
            p_oContact.BusinessTelephoneNumber                 = null;
            p_oContact.CallbackTelephoneNumber                 = null;
            p_oContact.CarTelephoneNumber                      = null;
            p_oContact.Categories                              = null;
            p_oContact.CC                                      = null;
            p_oContact.Children                                = null;
            p_oContact.Companies                               = null;
            // CompanyAndFullName, EntryID, the Email1 to Email3 EntryID fields and the ReceivedBy
            // and ReceivedOnBehalfOf fields have no case in the column switch, so the values
            // written here are the ones they keep after readContactProperties.
            p_oContact.CompanyAndFullName                      = null;
            p_oContact.CompanyLastFirstNoSpace                 = null;
            p_oContact.CompanyLastFirstSpaceOnly               = null;
            p_oContact.CompanyMainTelephoneNumber              = null;
            p_oContact.CompanyName                             = null;
            p_oContact.ComputerNetworkName                     = null;
            p_oContact.ContactAccount                          = null;
            // ConversationIndex keeps this null when the row's Conversation Index value is not a
            // byte array, since that case writes only for byte[] values.
            p_oContact.ConversationIndex                       = null;
            p_oContact.ConversationTopic                       = null;
            p_oContact.CreationTime                            = DateTime.MinValue;
            p_oContact.CustomerID                              = null;
            // The ContactItemData case builds its text with +=. C# string concatenation treats
            // null as empty, so starting from null, the first kept block yields just "1", with
            // nothing in front of it.
            p_oContact.ContactItemData                         = null;
            p_oContact.DeferredDeliveryTime                    = DateTime.MinValue;
            p_oContact.DeleteAfterSubmit                       = false;
            p_oContact.Department                              = null;
            p_oContact.DownloadPictures                        = false;
            p_oContact.Email1Address                           = null;
            p_oContact.Email1AddressType                       = null;
            p_oContact.Email1DisplayName                       = null;
            p_oContact.Email1EntryID                           = null;
            p_oContact.Email2Address                           = null;
            p_oContact.Email2AddressType                       = null;
            p_oContact.Email2DisplayName                       = null;
            p_oContact.Email2EntryID                           = null;
            p_oContact.Email3Address                           = null;
            p_oContact.Email3AddressType                       = null;
            p_oContact.Email3DisplayName                       = null;
            p_oContact.Email3EntryID                           = null;
            p_oContact.EntryID                                 = null;
            p_oContact.ExpiryTime                              = DateTime.MinValue;
            p_oContact.FileAs                                  = null;
            // FileUnderId, ReminderMinutesBeforeStart, TaskMode, ContactCharSet and
            // ConfDefServerIndex are parsed with long.Parse from a direct string cast. A
            // non-string or non-numeric column value throws, is logged, and leaves these zeros in
            // place.
            p_oContact.FileUnderId                             = 0;
            p_oContact.FirstName                               = null;
            // The read bit is set by default, which matches UnRead = false below.
            p_oContact.Flags                                   = (int)MessageFlag.MSGFLAG_READ;
            p_oContact.FlagDueBy                               = DateTime.MinValue;
            p_oContact.FlagIcon                                = 0;
            p_oContact.FlagRequest                             = null;
            p_oContact.FlagStatus                              = 0;
            p_oContact.FTPSite                                 = null;
            p_oContact.FullName                                = null;
            p_oContact.FullNameAndCompany                      = null;
            // 0 is also what the Gender case stores for any number other than 1 or 2, so a missing
            // column and an out-of-range value look the same afterwards.
            p_oContact.Gender                                  = 0;
            p_oContact.GovernmentIDNumber                      = null;
            p_oContact.HasPicture                              = false;
            p_oContact.HidePaperClip                           = false;
            p_oContact.Hobby                                   = null;
            p_oContact.Home2TelephoneNumber                    = null;
            p_oContact.HomeAddress                             = null;
            p_oContact.HomeAddressCity                         = null;
            p_oContact.HomeAddressCountry                      = null;
            p_oContact.HomeAddressPostalCode                   = null;
            p_oContact.HomeAddressPostOfficeBox                = null;
            p_oContact.HomeAddressState                        = null;
            p_oContact.HomeAddressStreet                       = null;
            p_oContact.HomeFaxNumber                           = null;
            p_oContact.HomeTelephoneNumber                     = null;
            p_oContact.HTMLBody                                = null;
            p_oContact.IMAddress                               = null;
            // This class is used unless the row has an "IPM Class" column, which replaces it.
            p_oContact.IPMClass                                = "IPM.Contact";
            // The type tag is set here and again at the start of readContactProperties. An "IPM
            // Class" column changes only the IPMClass text and never this tag, so the two can
            // differ after mapping.
            p_oContact.m_objIPMClassType                       = IPMClassType.CONTACT;
            p_oContact.Importance                              = (int)ImportanceLevel.IMPORTANCE_NORMAL;
            p_oContact.Initials                                = null;
            // InternetCodepage does not control HTML decoding. The HTML case looks up the
            // "Internet Code Page" column itself, so the body decodes the same way whichever of
            // the two columns comes first in the table.
            p_oContact.InternetCodepage                        = 0;
            p_oContact.InternetFreeBusyAddress                 = null;
            p_oContact.ISDNNumber                              = null;
            p_oContact.JobTitle                                = null;
            p_oContact.Journal                                 = false;
            p_oContact.Language                                = null;
            p_oContact.LastFirstAndSuffix                      = null;
            p_oContact.LastFirstNoSpace                        = null;
            p_oContact.LastFirstNoSpaceAndSuffix               = null;
            p_oContact.LastFirstNoSpaceCompany                 = null;
            p_oContact.LastFirstSpaceOnly                      = null;
            p_oContact.LastFirstSpaceOnlyCompany               = null;
            p_oContact.LastModificationTime                    = DateTime.MinValue;
            p_oContact.LastName                                = null;
            p_oContact.LastNameAndFirstName                    = null;
            p_oContact.MailingAddress                          = null;
            p_oContact.MailingAddressCity                      = null;
            p_oContact.MailingAddressCountry                   = null;
            p_oContact.MailingAddressPostalCode                = null;
            p_oContact.MailingAddressPostOfficeBox             = null;
            p_oContact.MailingAddressState                     = null;
            p_oContact.MailingAddressStreet                    = null;
            p_oContact.ManagerName                             = null;
            p_oContact.MiddleName                              = null;
            p_oContact.Mileage                                 = null;
            p_oContact.MobileTelephoneNumber                   = null;
            p_oContact.Modified                                = false;
            p_oContact.NetMeetingAlias                         = null;
            p_oContact.NetMeetingServer                        = null;
            p_oContact.NickName                                = null;
            p_oContact.NoAging                                 = false;
            p_oContact.OfficeLocation                          = null;
            p_oContact.OrganizationalIDNumber                  = null;
            p_oContact.OriginatorDeliveryReportRequested       = false;
            p_oContact.OtherAddress                            = null;
            p_oContact.OtherAddressCity                        = null;
            p_oContact.OtherAddressCountry                     = null;
            p_oContact.OtherAddressPostalCode                  = null;
            p_oContact.OtherAddressPostOfficeBox               = null;
            p_oContact.OtherAddressState                       = null;
            p_oContact.OtherAddressStreet                      = null;
            p_oContact.OtherFaxNumber                          = null;
            p_oContact.OtherTelephoneNumber                    = null;
            p_oContact.OutlookInternalVersion                  = 0;
            p_oContact.OutlookVersion                          = null;
            p_oContact.PagerNumber                             = null;
            p_oContact.PersonalHomePage                        = null;
            p_oContact.PrimaryTelephoneNumber                  = null;
            p_oContact.Profession                              = null;
            p_oContact.RadioTelephoneNumber                    = null;
            p_oContact.ReadReceiptRequested                    = false;
            p_oContact.ReceivedByEntryID                       = null;
            p_oContact.ReceivedByName                          = null;
            p_oContact.ReceivedOnBehalfOfEntryID               = null;
            p_oContact.ReceivedOnBehalfOfName                  = null;
            p_oContact.ReceivedTime                            = DateTime.MinValue;
            p_oContact.RecipientReassignmentProhibited         = false;
            p_oContact.ReferredBy                              = null;
            p_oContact.ReminderOverrideDefault                 = false;
            p_oContact.ReminderPlaySound                       = false;
            p_oContact.ReminderSet                             = false;
            p_oContact.ReminderSoundFile                       = null;
            p_oContact.ReminderTime                            = DateTime.MinValue;
            p_oContact.ReplyRecipientNames                     = null;
            p_oContact.RTFBody                                 = null;
            // NONE is kept unless the row has a "Selected Mailing Address" value from 0 to 3.
            p_oContact.SelectedMailingAddress                  = (int)ContactMailingAddressType.NONE;
            p_oContact.SenderEmailAddress                      = null;
            p_oContact.SenderEmailType                         = null;
            p_oContact.SenderEntryID                           = null;
            p_oContact.SenderName                              = null;
            p_oContact.Sensitivity                             = (int)Sensitivity.SENSITIVITY_NONE;
            // Sent stays true unless the Flags column has bit 8 set.
            p_oContact.Sent                                    = true;
            p_oContact.SentOn                                  = DateTime.MinValue;
            p_oContact.SentOnBehalfOfEmailAddress              = null;
            p_oContact.SentOnBehalfOfEmailType                 = null;
            p_oContact.SentOnBehalfOfEntryID                   = null;
            p_oContact.SentOnBehalfOfName                      = null;
            // Size, BodyFormat, FlagIcon and OutlookInternalVersion store whatever ConvertToInt
            // returns for their columns, with no range check. Importance, Sensitivity and
            // SelectedMailingAddress do get one.
            p_oContact.Size                                    = 0;
            p_oContact.Spouse                                  = null;
            p_oContact.Subject                                 = null;
            p_oContact.Submitted                               = false;
            p_oContact.Suffix                                  = null;
            p_oContact.TelexNumber                             = null;
            p_oContact.Title                                   = null;
            p_oContact.To                                      = null;
            p_oContact.TTYTDDTelephoneNumber                   = null;
            p_oContact.UnRead                                  = false;
            p_oContact.User1                                   = null;
            p_oContact.User2                                   = null;
            p_oContact.User3                                   = null;
            p_oContact.User4                                   = null;
            p_oContact.UserCertificate                         = null;
            // UserProperties stays null when there is no user-defined property column. When that
            // column is present, it becomes a new ArrayList even if the encoded count is zero, so
            // null and an empty list mean different things to code that reads it.
            p_oContact.UserProperties                          = null;
            p_oContact.VotingOptions                           = null;
            p_oContact.VotingResponse                          = null;
            p_oContact.WebPage                                 = null;
            p_oContact.YomiCompanyName                         = null;
            p_oContact.YomiFirstName                           = null;
            p_oContact.YomiLastName                            = null;
            p_oContact.ReplyRequested = false;
            p_oContact.ResponseRequested = false;
            p_oContact.ReminderMinutesBeforeStart = 0;
            p_oContact.TaskMode = 0;
            p_oContact.Fax2EmailAddress = null;
            p_oContact.Fax3EmailAddress = null;
            p_oContact.Fax1EmailAddress = null;
            p_oContact.Fax2AddrType = null;
            p_oContact.Fax3AddrType = null;
            p_oContact.Fax1AddrType = null;
            p_oContact.Fax2OriginalDisplayName = null;
            p_oContact.Fax3OriginalDisplayName = null;
            p_oContact.Fax1OriginalDisplayName = null;
            p_oContact.ReferredBy2 = null;
            p_oContact.WorkAddressCountryCode = null;
            p_oContact.HomeAddressCountryCode = null;
            p_oContact.OtherAddressCountryCode = null;
            p_oContact.AddressCountryCode = null;
            p_oContact.Location = null;
            p_oContact.ContactCharSet = 0;
            p_oContact.ConfDefServerIndex = 0;
            p_oContact.ConfServerNames = null;
        }
        #endregion

        #region Private Property
        /// <summary>
        /// Converts hex text at two characters per byte, so "0A1B" gives { 0x0A, 0x1B }. Null and
        /// odd-length input return null instead of throwing, and an empty string returns an empty
        /// array. In this file only the ContactItemData case calls it, always with 8-character
        /// slices, so there it always returns four bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] HexString2Bytes(string hexString)
        {
            if (hexString == null)
                return null;
            int iLength = hexString.Length;
            // An odd length such as "ABC" returns null before any parsing, since the last
            // character would have no partner.
            if (iLength % 2 == 1)
                return null;
            int bytelength = iLength / 2;
            // The array is sized from the input length before parsing starts, so a bad pair never
            // makes the result shorter; it is always bytelength long.
            byte[] outStore = new byte[bytelength];
            // If a pair fails to parse, the loop stops there. The bytes already filled are kept,
            // the rest stay zero, and the array is still returned.
            try
            {
                // The loop ends at the first pair that cannot be parsed. The exception leaves the
                // for loop and the empty catch swallows it, so pairs after that one are never
                // tried, even if they are valid.
                for (int i = 0; i != bytelength; ++i)
                {
                    // NumberStyles.HexNumber accepts upper- and lower-case digits and leading or
                    // trailing white space, but no "0x" prefix or sign. So " A" parses as 0x0A and
                    // "zz" throws FormatException. Two hex digits never exceed 255, so the byte
                    // cast keeps every bit.
                    outStore[i] = (byte)int.Parse(hexString.Substring(i * 2, 2),
                        System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch (Exception) { }
            return outStore;
        }
        #endregion

        #region Mapping Functionality
        /// <summary>
        /// Visits each column of the row's table once, in table order, and sends each non-empty
        /// value to its field by column name. Returns false only for a null row and true otherwise,
        /// even if every column was skipped or logged an error. The cross-column lookups in the
        /// HTML and user-defined property cases read the row directly rather than fields set
        /// earlier, so the result does not depend on column order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readContactProperties(ContactItem p_oContact, DataRow p_objDataRow)
        {
            // sTmp1 is used only by the conference server case, which assigns it before use.
            string        sTmp1 = string.Empty ;
            // A null row returns before the type tag below is set, but initialize has already set
            // the same tag.
            if ( p_objDataRow == null)
                return false;
            
            p_oContact.m_objIPMClassType = IPMClassType.CONTACT;
            // check nulls and type. mainly the nulls
            foreach (DataColumn objColum in p_objDataRow.Table.Columns)
            {
                // Each column has its own try block, so one bad value is logged and the loop goes
                // on to the next column.
                try
                {
                        
                    
                    // DBNull and empty text are skipped here, so the empty checks in the date
                    // cases below always pass and fields with no data keep their defaults.
                    if (p_objDataRow[objColum] == System.DBNull.Value || string.IsNullOrEmpty(p_objDataRow[objColum].ToString()))
                    {
                        // Byte-array values never take this skip, even when empty, because a
                        // byte[]'s ToString is its type name. A zero-length array therefore
                        // reaches the byte-array cases.
                        continue;
                    }
                    // Matching is exact and case-sensitive, so a column named "first name" falls
                    // to default and is ignored with no log entry.
                    switch (objColum.ColumnName)
                    {
                        // Apart from Contacts, IsDeleted is the only field written in this switch
                        // that initialize gives no default.
                        case "IsDeleted":
                            // This is a direct cast, so the column must hold a bool. Any other
                            // type throws and is logged.
                            p_oContact.IsDeleted = (bool)p_objDataRow[objColum];
                            break;
                        // These flag cases expect numeric 1 or the text "1". A bool column's
                        // ToString is "True", which maps to false.
                        case "PrAlternate Recipient Allowed":
                            // Flag columns count as true only for the exact text "1". Any other
                            // value gives false.
                            p_oContact.AlternateRecipientAllowed = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Anniversary":
                            // DateTime.Parse uses the current culture, so text whose day and month
                            // are both 12 or less is read in that culture's order. A DateTime
                            // column is first turned into text in the culture's general format,
                            // which has no fractions of a second, so the stored value loses them.
                            if(p_objDataRow[objColum] != DBNull.Value ?  (p_objDataRow[objColum].ToString() != "" ):false)
                                p_oContact.Anniversary = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "Assistant Name":
                            // Most text cases copy ToString as it is. White-space-only text is not
                            // empty, so it passes the loop's skip test and is stored unchanged.
                            p_oContact.AssistantName = p_objDataRow[objColum].ToString();
                            break;
                        case "Assistant Phone":
                            p_oContact.AssistantTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "BCC Addresses":
                            p_oContact.BCC = p_objDataRow[objColum].ToString();
                            break;
                        case "Billing Information":
                            p_oContact.BillingInformation = p_objDataRow[objColum].ToString();
                            break;
                        // Uses the same parse path as Anniversary: a failed parse is logged and
                        // Birthday stays at DateTime.MinValue.
                        case "Birthday":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.Birthday = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "Plain Text Email Body":
                            p_oContact.Body = p_objDataRow[objColum].ToString();
                            break;
                        // ConvertToInt, which comes from the base mapper, handles most integer
                        // columns. Gender uses int.Parse instead, and the long fields use
                        // long.Parse on a string cast.
                        case "Body Format":
                            p_oContact.BodyFormat = this.ConvertToInt(p_objDataRow, objColum); 
                            break;
                        case "Business Phone2":
                            p_oContact.Business2TelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Address":
                            // A business address also fills MailingAddress. The "Business ..."
                            // part columns below fill the mailing address parts separately.
                            p_oContact.BusinessAddress = p_objDataRow[objColum].ToString();
                            p_oContact.MailingAddress = p_objDataRow[objColum].ToString();
                            break;
                        case "Work City":
                            p_oContact.BusinessAddressCity = p_objDataRow[objColum].ToString();
                            break;
                        case "Work Country":
                            p_oContact.BusinessAddressCountry = p_objDataRow[objColum].ToString();
                            break;
                        case "Work Postal Code":
                            p_oContact.BusinessAddressPostalCode = p_objDataRow[objColum].ToString();
                            break;
                        case "Work Post Office Box":
                            p_oContact.BusinessAddressPostOfficeBox = p_objDataRow[objColum].ToString();
                            break;
                        case "Work State":
                            p_oContact.BusinessAddressState = p_objDataRow[objColum].ToString();
                            break;
                        case "Work Street":
                            p_oContact.BusinessAddressStreet = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Fax":
                            p_oContact.BusinessFaxNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Home Page":
                            p_oContact.BusinessHomePage = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Telephone":
                            p_oContact.BusinessTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Callback Telephone":
                            p_oContact.CallbackTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Car Phone":
                            p_oContact.CarTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        // Several columns fill fields with different names, such as "Keywords"
                        // into Categories. When tracing where a value came from, search by column
                        // name, not by field name.
                        case "Keywords":
                            p_oContact.Categories = p_objDataRow[objColum].ToString();
                            break;
                        case "CC Addresses":
                            p_oContact.CC = p_objDataRow[objColum].ToString();
                            break;
                        // The label starts with a lower-case c and must match the column name
                        // exactly, including case.
                        case "childrens Names":
                            p_oContact.Children = p_objDataRow[objColum].ToString();
                            break;
                        case "Task Companies":
                            p_oContact.Companies = p_objDataRow[objColum].ToString();
                            break;
                        
                        case "Company Last First No Space":
                            p_oContact.CompanyLastFirstNoSpace = p_objDataRow[objColum].ToString();
                            break;
                        case "Company Last First Space Only":
                            p_oContact.CompanyLastFirstSpaceOnly = p_objDataRow[objColum].ToString();
                            break;
                        case "Company Main Phone":
                            p_oContact.CompanyMainTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Company Name":
                            p_oContact.CompanyName = p_objDataRow[objColum].ToString(); 
                            break;
                        case "Computer Network Name":
                            p_oContact.ComputerNetworkName = p_objDataRow[objColum].ToString();
                            break;
                        // Contacts has no default in initialize, so without this column it keeps
                        // the value from the ContactItem constructor.
                        case "Contacts":
                            p_oContact.Contacts = p_objDataRow[objColum].ToString();
                            break;
                        case "Contact Account Name":
                            p_oContact.ContactAccount = p_objDataRow[objColum].ToString();
                            break;
                        // The type test compares the runtime type's name with "system.byte[]"
                        // ignoring case, which any byte[] value passes. BitConverter.ToString
                        // writes upper-case hex, so the stored index is always upper case.
                        case "Conversation Index":
                            //Added for conversation Index
                            
                            try
                            {
                                // Only byte arrays are turned into hex, for example { 0x01, 0xAB }
                                // gives "01AB". Values of any other type leave ConversationIndex
                                // null.
                                if (p_objDataRow[objColum].GetType().ToString().Equals("system.byte[]", StringComparison.OrdinalIgnoreCase))
                                    p_oContact.ConversationIndex = BitConverter.ToString((byte[])p_objDataRow[objColum]).Replace("-", "");
                            }
                            catch
                            {
                                // A failure here is dropped without logging, and the loop moves on
                                // to the next column.
                                break;
                            }
                            break;
                            
                        case "Conversation Topic":
                            p_oContact.ConversationTopic = p_objDataRow[objColum].ToString();
                            break;
                        // Creation Date fills CreationTime with the same culture-dependent parse
                        // as the other date columns.
                        case "Creation Date":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.CreationTime = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "Customer ID":
                            p_oContact.CustomerID = p_objDataRow[objColum].ToString();
                            break;
                        case "ContactItemData":
                            // The text is read as hex in blocks of 8 characters. Each block
                            // becomes 4 bytes, and those bytes become a UInt32 in the platform
                            // byte order. Values from 1 to 65534 are joined with ", ". For
                            // example, "0100000002000000" on a little-endian machine gives "1, 2".
                            int i = 0;
                            // If the text length is not a multiple of 8, the blocks before the
                            // short one have already been appended to ContactItemData. They stay
                            // there when the Substring exception jumps to the column catch.
                            string str = p_objDataRow[objColum].ToString();
                            string sChar = null;
                            byte[] byts = new byte[4];
                            while(i < str.Length)
                            {
                                // Substring needs 8 characters from i onward. If the length is not
                                // a multiple of 8, the last block throws, which goes to the column
                                // catch.
                                sChar = str.Substring(i, 8);
                                // Each slice has 8 characters, an even length, so HexString2Bytes
                                // returns four bytes here and never null. A slice with bad
                                // characters, such as "0100ZZ00", stops at the bad pair and leaves
                                // zeros after it, which gives 1 on a little-endian machine.
                                byts = HexString2Bytes(sChar);
                                // BitConverter.ToUInt32 reads the four bytes in the machine's own
                                // byte order, as reported by BitConverter.IsLittleEndian, so the
                                // same text can give different numbers on machines with different
                                // byte orders.
                                uint bs = BitConverter.ToUInt32(byts, 0);
                                
                                // Zero and values of 65535 or more are dropped. For example,
                                // "FFFF0000" on a little-endian machine gives 65535 and adds
                                // nothing.
                                if (bs < 65535 && bs!=0 )
                                    p_oContact.ContactItemData += bs.ToString();
                                i += 8;

                                // A separator is added only after a kept value and only when more
                                // text follows. A run of zero or large values after the last kept
                                // value leaves no trailing ", ".
                                if (i < str.Length && bs < 65535 && bs != 0)
                                    p_oContact.ContactItemData += ", ";
                            }
                            break;                                     
                        case "Department":
                            p_oContact.Department = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Address 1 Address":
                            p_oContact.Email1Address = p_objDataRow[objColum].ToString();
                            break;
                        // The "Transport" columns fill the AddressType fields, one for each of the
                        // three email slots.
                        case "Email Address 1 Transport":
                            p_oContact.Email1AddressType = p_objDataRow[objColum].ToString();
                            break;
                        case "Email 1 Display Name":
                            p_oContact.Email1DisplayName = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Address 2 Address":
                            p_oContact.Email2Address = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Address 2 Transport":
                            p_oContact.Email2AddressType = p_objDataRow[objColum].ToString();
                            break;
                        case "Email 2 Display Name":
                            p_oContact.Email2DisplayName = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Address 3 Address":
                            p_oContact.Email3Address = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Address 3 Transport":
                            p_oContact.Email3AddressType = p_objDataRow[objColum].ToString();
                            break;
                        case "Email 3 Display Name":
                            p_oContact.Email3DisplayName = p_objDataRow[objColum].ToString();
                            break;
                        case "Contact File UnderId":
                            // This is a direct cast to string, so a value of any other type throws
                            // and is logged.
                            p_oContact.FileUnderId = long.Parse((string)p_objDataRow[objColum]);
                            break;
                        case "First Name":
                            p_oContact.FirstName = p_objDataRow[objColum].ToString();
                            break;
                        // The "Appointment Reminder Time" column fills FlagDueBy, using the same
                        // parse path as the other dates.
                        case "Appointment Reminder Time":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.FlagDueBy = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "PR_FLAG_ICON":
                            p_oContact.FlagIcon = this.ConvertToInt(p_objDataRow, objColum);
                            break;
                        // The FollowUp text is stored in FlagRequest unchanged.
                        case "FollowUp":
                            p_oContact.FlagRequest = p_objDataRow[objColum].ToString();
                            break;
                        case "Flags":
                            // Flags is stored unchanged. Two fields are derived from it: UnRead is
                            // the opposite of the read bit, and Sent is false when bit 8 is set.
                            // For example, 9 gives UnRead false and Sent false, and 0 gives UnRead
                            // true and Sent true.
                            int iFlags = this.ConvertToInt(p_objDataRow, objColum);
                            int iTmpFlag = 0;
                            if ((iFlags & (int)(MessageFlag.MSGFLAG_READ)) == (int)(MessageFlag.MSGFLAG_READ))
                                iTmpFlag = iTmpFlag | (int)MessageFlag.MSGFLAG_READ;
                            p_oContact.UnRead = ((iFlags & (int)(MessageFlag.MSGFLAG_READ)) == (int)(MessageFlag.MSGFLAG_READ) ? false : true);
                            iTmpFlag = (iFlags & 8) == 8 ? (iTmpFlag | 8) : iTmpFlag;
                           p_oContact.Sent= ((iFlags & 8) == 8? false: true);
                           // Flags takes the whole column value, which replaces the read-bit
                           // default from initialize even when the read bit is clear. Flags and
                           // UnRead therefore still agree after this case.
                           p_oContact.Flags = iFlags;

                            break;
                        case "Ftp Site":
                            p_oContact.FTPSite = p_objDataRow[objColum].ToString();
                            break;
                        case "Full Name":
                            // The "Full Name" column fills FileAs, and "Folder Name" below fills
                            // FullName.
                            p_oContact.FileAs = p_objDataRow[objColum].ToString();
                            break;
                        case "Folder Name":
                            p_oContact.FullName = p_objDataRow[objColum].ToString();
                            break;
                        // The "Last First Space Only Company" column fills FullNameAndCompany,
                        // while "Last First Space Only" further down fills LastFirstSpaceOnly.
                        case "Last First Space Only Company":
                            p_oContact.FullNameAndCompany = p_objDataRow[objColum].ToString();
                            break;
                        case "Gender":
                            // Only 1 and 2 are kept, and every other number maps to 0. Text that
                            // is not a number throws and is logged.
                            p_oContact.Gender = int.Parse(p_objDataRow[objColum].ToString()) == 1 ? 1 : int.Parse(p_objDataRow[objColum].ToString()) == 2 ? 2 : 0;
                            break;
                        case "Government ID Number":
                            p_oContact.GovernmentIDNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Has Picture":
                            p_oContact.HasPicture = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Hide Attachments":
                            p_oContact.HidePaperClip = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Hobbies":
                            p_oContact.Hobby = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Home Phone2":
                            p_oContact.Home2TelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Address":
                            p_oContact.HomeAddress = p_objDataRow[objColum].ToString();
                            break;
                        case "Home City":
                            p_oContact.HomeAddressCity = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Country":
                            p_oContact.HomeAddressCountry = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Postal Code":
                            p_oContact.HomeAddressPostalCode = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Post Office Box":
                            p_oContact.HomeAddressPostOfficeBox = p_objDataRow[objColum].ToString();
                            break;
                        case "Home State":
                            p_oContact.HomeAddressState = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Street":
                            p_oContact.HomeAddressStreet = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Fax":
                            p_oContact.HomeFaxNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Home Telephone":
                            p_oContact.HomeTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "HTML Email Body":
                            // The column must be a byte array. Its bytes are read with the row's
                            // "Internet Code Page", or as ISO-8859-1 when there is none.
                            int iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? this.ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                            // Encoding.Convert re-encodes the bytes as UTF-8 and UTF8.GetString
                            // decodes them, so the stored text is the bytes read in the source
                            // encoding. A code page that Encoding.GetEncoding does not know, or a
                            // value that is not byte[], throws and leaves HTMLBody null.
                            p_oContact.HTMLBody = Encoding.UTF8.GetString(Encoding.Convert(iCodePage > 0 ? Encoding.GetEncoding(iCodePage) : Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, (byte[])p_objDataRow[objColum]));
                            break;
                        case "IM Address":
                            p_oContact.IMAddress = p_objDataRow[objColum].ToString();
                            break;
                        case "Importance Level":
                            int iImp = this.ConvertToInt(p_objDataRow, objColum);
                            // Levels outside the three known ones leave the default of normal.
                            switch (iImp)
                            {
                                case (int)ImportanceLevel.IMPORTANCE_HIGH:
                                case (int)ImportanceLevel.IMPORTANCE_NORMAL:
                                case (int)ImportanceLevel.IMPORTANCE_LOW:
                                    p_oContact.Importance = iImp;
                                    break;

                            }
                            break;
                        case "Initials":
                            p_oContact.Initials = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Internet Code Page":
                            p_oContact.InternetCodepage = this.ConvertToInt(p_objDataRow, objColum);
                            break;
                        case "Internet Free":
                            p_oContact.InternetFreeBusyAddress = p_objDataRow[objColum].ToString() ;
                            break;
                        case "ISDN Number":
                            p_oContact.ISDNNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Job Title":
                            p_oContact.JobTitle = p_objDataRow[objColum].ToString();
                            break;
                        case "Contact Is Journal":
                            p_oContact.Journal = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Language":
                            p_oContact.Language = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Last First And Suffix":
                            p_oContact.LastFirstAndSuffix = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Last First No Space":
                            p_oContact.LastFirstNoSpace = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Last First No Space Company":
                            p_oContact.LastFirstNoSpaceCompany = p_objDataRow[objColum].ToString();
                            break;
                        case "Last First Space Only":
                            p_oContact.LastFirstSpaceOnly = p_objDataRow[objColum].ToString();
                            break;
                        // Modification Date fills LastModificationTime. As with every date case, a
                        // failed parse keeps DateTime.MinValue.
                        case "Modification Date":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.LastModificationTime = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        // The "Surname" column fills LastName.
                        case "Surname":
                            p_oContact.LastName = p_objDataRow[objColum].ToString();
                            break;
                        case "Business City":
                            p_oContact.MailingAddressCity = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Country":
                            p_oContact.MailingAddressCountry = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Postal Code":
                            p_oContact.MailingAddressPostalCode = p_objDataRow[objColum].ToString();
                            break;
                        case "Business PO Box":
                            p_oContact.MailingAddressPostOfficeBox = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Business State":
                            p_oContact.MailingAddressState = p_objDataRow[objColum].ToString();
                            break;
                        case "Business Street":
                            p_oContact.MailingAddressStreet = p_objDataRow[objColum].ToString();
                            break;
                        case "Manager Name":
                            p_oContact.ManagerName = p_objDataRow[objColum].ToString();
                            break;
                        // Any non-empty text replaces the "IPM.Contact" default unchanged, with no
                        // check of its form.
                        case "IPM Class":
                            p_oContact.IPMClass = p_objDataRow[objColum].ToString();
                            break;
                        case "Middle Name":
                            p_oContact.MiddleName = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Mileage":
                            p_oContact.Mileage = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Mobile Phone":
                            p_oContact.MobileTelephoneNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Contact Conf Server Names":
                            sTmp1 = p_objDataRow[objColum].ToString();
                            if (sTmp1.StartsWith("callto://"))
                            {
                                // The full text, prefix included, goes into ConfServerNames before
                                // the prefix is cut off for splitting.
                                p_oContact.ConfServerNames = sTmp1;
                                sTmp1 = sTmp1.Substring("callto://".Length);
                                string[] strTemp1 = sTmp1.Split('/');
                                // Server and alias are set only when the rest splits into exactly
                                // two parts on '/'. For example, "srv/me" gives server "srv" and
                                // alias "me".
                                if (strTemp1.Length == 2)
                                {
                                    p_oContact.NetMeetingServer = strTemp1[0];
                                    p_oContact.NetMeetingAlias = strTemp1[1];
                                }
                            }
                            break;
                        case "Nickname":
                            p_oContact.NickName = p_objDataRow[objColum].ToString();
                            break;
                        case "No Aging":
                            p_oContact.NoAging = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Office Location":
                            p_oContact.OfficeLocation = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Organizational ID":
                            p_oContact.OrganizationalIDNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Global Delivery Report":
                            p_oContact.OriginatorDeliveryReportRequested = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Other Address":
                            p_oContact.OtherAddress = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other City":
                            p_oContact.OtherAddressCity = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other Country":
                            p_oContact.OtherAddressCountry = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other Postal Code":
                            p_oContact.OtherAddressPostalCode = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other Post Office Box":
                            p_oContact.OtherAddressPostOfficeBox = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other State":
                            p_oContact.OtherAddressState = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Other Street":
                            p_oContact.OtherAddressStreet = p_objDataRow[objColum].ToString() ;
                            break;
                        // The "Primary Fax" column fills OtherFaxNumber, while "Primary Telephone"
                        // further down fills PrimaryTelephoneNumber.
                        case "Primary Fax":
                            p_oContact.OtherFaxNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Other Phone":
                            p_oContact.OtherTelephoneNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Outllok Internal Version":
                            p_oContact.OutlookInternalVersion = this.ConvertToInt(p_objDataRow, objColum);
                            break;
                        case "Outlook Version":
                            p_oContact.OutlookVersion = p_objDataRow[objColum].ToString();
                            break;
                        case "Pager Phone":
                            p_oContact.PagerNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Personal Home Page":
                            p_oContact.PersonalHomePage = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Primary Telephone":
                            p_oContact.PrimaryTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "Profession":
                            p_oContact.Profession = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Radio Phone":
                            p_oContact.RadioTelephoneNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Read Receipt":
                            p_oContact.ReadReceiptRequested = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        // The plain "Date" column fills ReceivedTime.
                        case "Date":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.ReceivedTime = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "Reassignment Prohibited":
                            p_oContact.RecipientReassignmentProhibited = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        // The "Preferred By Name" column fills ReferredBy. The "Contact Referred
                        // By" column further down fills the separate ReferredBy2.
                        case "Preferred By Name":
                            p_oContact.ReferredBy = p_objDataRow[objColum].ToString() ;
                            break;
                        // "Reminder Alarm" fills ReminderSet. ReminderOverrideDefault,
                        // ReminderPlaySound and ReminderSoundFile have no column case, so they
                        // keep their defaults.
                        case "Reminder Alarm":
                            p_oContact.ReminderSet = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Reminder Time":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.ReminderTime = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "RTF Compressed Body":
                            #region Mapping Done
                                string strTemp = String.Empty;
                                // The compressed RTF bytes are decoded into text. The column must
                                // be a byte array.
                                LzfuDecoderVersion2((byte[])p_objDataRow[objColum], out strTemp);
                                // If LzfuDecoderVersion2 throws, or the value is not byte[], this
                                // assignment is skipped and RTFBody stays null from initialize.
                                p_oContact.RTFBody = strTemp;
                            break; 
                            #endregion
                        case "Selected Mailing Address":
                            int piSelectedMailingAddress = this.ConvertToInt(p_objDataRow, objColum);
                            // Values outside 0 to 3 leave the NONE default.
                            if (piSelectedMailingAddress >= 0 && piSelectedMailingAddress <= 3)
                            {
                                p_oContact.SelectedMailingAddress = piSelectedMailingAddress;
                            }
                            break;
                        // The "Second Sender ..." columns fill the Sender fields, while the plain
                        // "Sender ..." columns further down fill the SentOnBehalfOf fields.
                        case "Second Sender Address":
                            p_oContact.SenderEmailAddress = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Second Sender Access Method":
                            p_oContact.SenderEmailType = p_objDataRow[objColum].ToString();
                            break;
                        // The byte[] cast throws InvalidCastException for any other value type.
                        // That exception is logged and leaves SenderEntryID null.
                        case "Second Sender Structure":
                            // The bytes become hex without dashes, so an entry ID of { 0x00, 0x1F
                            // } becomes "001F".
                            p_oContact.SenderEntryID = (byte[])p_objDataRow[objColum] == null ? "" : BitConverter.ToString((byte[])p_objDataRow[objColum]).Replace("-", "");
                            break;
                        case "Second Sender Structure Name":
                            p_oContact.SenderName = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Sensitivity":
                            int iSen = this.ConvertToInt(p_objDataRow, objColum);
                            // Values that match none of the known sensitivities leave the NONE
                            // default.
                            switch (iSen)
                            {
                                case (int)Sensitivity.SENSITIVITY_CONFIDENTIAL:
                                case (int)Sensitivity.SENSITIVITY_NONE:
                                case (int)Sensitivity.SENSITIVITY_PERSONAL:
                                case (int)Sensitivity.SENSITIVITY_PRIVATE:
                                    p_oContact.Sensitivity = iSen;
                                    break;
                            }
                            break;
                        // The "Submit date" column, with a lower-case d, fills SentOn.
                        case "Submit date":
                            if (p_objDataRow[objColum] != DBNull.Value ? (p_objDataRow[objColum].ToString() != "") : false)
                                p_oContact.SentOn = DateTime.Parse(p_objDataRow[objColum].ToString());
                            break;
                        case "Sender Address":
                            p_oContact.SentOnBehalfOfEmailAddress = p_objDataRow[objColum].ToString();
                            break;
                        case "Sender Access Method":
                            p_oContact.SentOnBehalfOfEmailType = p_objDataRow[objColum].ToString();
                            break;
                        // Uses the same conversion as "Second Sender Structure": a byte array
                        // becomes upper-case hex with no dashes, stored in SentOnBehalfOfEntryID.
                        case "Sender Structure":
                            p_oContact.SentOnBehalfOfEntryID = (byte[])p_objDataRow[objColum] == null ? "" : BitConverter.ToString((byte[])p_objDataRow[objColum]).Replace("-", "");
                            break;
                        case "Sender Structure Name":
                            p_oContact.SentOnBehalfOfName = p_objDataRow[objColum].ToString();
                            break;
                        // Message Size fills Size through ConvertToInt, with no range check.
                        case "Message Size":
                            p_oContact.Size = this.ConvertToInt(p_objDataRow, objColum);
                            break;
                        case "Spouse Name":
                            p_oContact.Spouse = p_objDataRow[objColum].ToString();
                            break;
                        case "Email Subject":
                            // The subject goes through TrimString. Other text fields are copied as
                            // they are.
                            p_oContact.Subject = this.TrimString(p_objDataRow[objColum].ToString());
                            break;
                        case "Suffix":
                            p_oContact.Suffix = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Telex Number":
                            p_oContact.TelexNumber = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Title":
                            p_oContact.Title = p_objDataRow[objColum].ToString() ;
                            break;
                        // The "Sent To Address" column fills To. CC and BCC come from the "CC
                        // Addresses" and "BCC Addresses" columns.
                        case "Sent To Address":
                            p_oContact.To = p_objDataRow[objColum].ToString() ;
                            break;
                        case "TTY/TDD Phone":
                            p_oContact.TTYTDDTelephoneNumber = p_objDataRow[objColum].ToString();
                            break;
                        case "User Field 1":
                            p_oContact.User1 = p_objDataRow[objColum].ToString() ;
                            break;
                        case "User Field 2":
                            p_oContact.User2 = p_objDataRow[objColum].ToString() ;
                            break;
                        case "User Field 3":
                            p_oContact.User3 = p_objDataRow[objColum].ToString() ;
                            break;
                        case "User Field 4":
                            p_oContact.User4 = p_objDataRow[objColum].ToString();
                            break;
                        case "User Certificate":
                            p_oContact.UserCertificate = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Contact User Defined Property":
                            #region User Defined Property
                            // The list is replaced each time this column is read, so only the last
                            // parse is kept.
                            p_oContact.UserProperties = new ArrayList();
 
                            // Layout as read: 2 bytes skipped, an Int32 count, then for each
                            // property 10 bytes skipped, an Int16 name length, the UTF-16 name,
                            // and 18 + 3 × length bytes skipped. For example, a length of 4 reads
                            // 8 name bytes and then skips 30 bytes.
                            byte[] abudProp = (byte[])p_objDataRow[objColum];
                            UDefProp oPair = new UDefProp();
                            ArrayList userProp = p_oContact.UserProperties;
                            // The stream and reader wrap only this column's bytes, and nothing
                            // outside this case reads from them.
                            MemoryStream oMemStream = new MemoryStream(abudProp);
                            BinaryReader objReader = new BinaryReader(oMemStream);

                            int numProps = 0;
                            int lenStr = 0;
                            // The first two bytes are stepped over without being read, so the
                            // count starts at offset 2.
                            oMemStream.Position += 2;

                            // The count is a signed 32-bit value, so zero or a negative count runs
                            // the loop no times and leaves an empty list. Data too short to hold
                            // the count makes ReadInt32 throw EndOfStreamException, which the
                            // column catch logs.
                            numProps = objReader.ReadInt32();
                            for (int i1 = 0; i1 < numProps; i1++)
                            {
                                // Each record starts with 10 bytes that are stepped over before
                                // the name length is read.
                                oMemStream.Position += 10;
                                // Only the low byte of the length is used, so names are at most
                                // 255 characters.
                                lenStr = (int)objReader.ReadInt16() & 0x00FF;
                                // Encoding.Unicode is UTF-16 little-endian, two bytes per
                                // character, hence the 2 * lenStr bytes. Near the end of the data,
                                // ReadBytes returns fewer bytes instead of throwing, so the last
                                // name can come out short.
                                oPair.name = System.Text.Encoding.Unicode.GetString(objReader.ReadBytes(2 * lenStr));

                                // A property is added only if the row has a non-null column with
                                // the same name. Its value is that column's text.
                                if (p_objDataRow.Table.Columns.Contains(oPair.name)  && p_objDataRow[oPair.name] != DBNull.Value )
                                {
                                    // The value is taken from the other column's text in the row,
                                    // not from the encoded bytes.
                                    oPair.value = p_objDataRow[oPair.name].ToString();
                                    userProp.Add(oPair);
                                }

                                // For a name length of 4 this skips 30 bytes. A MemoryStream
                                // allows its position to be set past the end, so running off the
                                // data does not throw here. The next ReadInt16 then throws
                                // EndOfStreamException, and the column catch logs it while keeping
                                // the properties already added.
                                oMemStream.Position += (18 + lenStr * 3);
                            }
                            #endregion
                            break;
                        case "Webpage":
                            p_oContact.WebPage = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Yomi Company Name":
                            p_oContact.YomiCompanyName = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Yomi First Name":
                            p_oContact.YomiFirstName = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Yomi Last Name":
                            p_oContact.YomiLastName = p_objDataRow[objColum].ToString() ;
                            break;
                        case "Reply Requested":
                            p_oContact.ReplyRequested = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Response Requested":
                            p_oContact.ResponseRequested = p_objDataRow[objColum].ToString() == "1" ? true : false;
                            break;
                        case "Reminder Minutes Before Appointment Start":
                            // This needs a string value that long.Parse accepts. Anything else
                            // throws and is logged.
                            p_oContact.ReminderMinutesBeforeStart = long.Parse((string)p_objDataRow[objColum]);
                            break;
                        // Task Mode uses the same string-cast long.Parse, so it too needs a string
                        // column that holds a whole number.
                        case "Task Mode":
                            p_oContact.TaskMode = long.Parse((string)p_objDataRow[objColum]);
                            break;
                        // The fax, country code and Location cases cast straight to string. A
                        // column of any other type throws InvalidCastException, which is logged
                        // and leaves the field null.
                        case "Fax2 Email Address":
                            p_oContact.Fax2EmailAddress = (string)p_objDataRow[objColum];
                            break;
                        case "Fax3 Email Address":
                            p_oContact.Fax3EmailAddress = (string)p_objDataRow[objColum];
                            break;
                        case "Fax1 Email Address":
                            p_oContact.Fax1EmailAddress = (string)p_objDataRow[objColum];
                            break;
                        case "Fax2 Addr Type":
                            // Strings are used as they are. Other types go through
                            // Convert.ToString, so this case does not throw on a non-string.
                            if (p_objDataRow[objColum] is string)
                                p_oContact.Fax2AddrType = System.Convert.ToString((string)p_objDataRow[objColum]);
                            else
                                p_oContact.Fax2AddrType = System.Convert.ToString(p_objDataRow[objColum]);
                            break;
                        case "Fax3 Addr Type":
                            p_oContact.Fax3AddrType = (string)p_objDataRow[objColum];
                            break;
                        case "Fax1 Addr Type":
                            p_oContact.Fax1AddrType = (string)p_objDataRow[objColum];
                            break;
                        case "Fax2 Original Display Name":
                            p_oContact.Fax2OriginalDisplayName = (string)p_objDataRow[objColum];
                            break;
                        case "Fax3 Original Display Name":
                            p_oContact.Fax3OriginalDisplayName = (string)p_objDataRow[objColum];
                            break;
                        case "Fax1 Original Display Name":
                            p_oContact.Fax1OriginalDisplayName = (string)p_objDataRow[objColum];
                            break;
                        case "Contact Referred By":
                            p_oContact.ReferredBy2 = (string)p_objDataRow[objColum];
                            break;
                        case "Work Address Country Code":
                            p_oContact.WorkAddressCountryCode = (string)p_objDataRow[objColum];
                            break;
                        case "Home Address Country Code":
                            p_oContact.HomeAddressCountryCode = (string)p_objDataRow[objColum];
                            break;
                        case "Other Address Country Code":
                            p_oContact.OtherAddressCountryCode = (string)p_objDataRow[objColum];
                            break;
                        case "Address Country Code":
                            p_oContact.AddressCountryCode = (string)p_objDataRow[objColum];
                            break;
                        case "Location":
                            p_oContact.Location = (string)p_objDataRow[objColum];
                            break;
                        // Contact CharSet and the conference server index below use the same
                        // string-cast long.Parse. Text such as "12a" throws FormatException, and
                        // the field stays 0.
                        case "Contact CharSet":
                            p_oContact.ContactCharSet = long.Parse((string)p_objDataRow[objColum]);
                            break;
                        case "Contact Conf Def Server Index":
                            p_oContact.ConfDefServerIndex = long.Parse((string)p_objDataRow[objColum]);
                            break;
                        // Columns with no case end here. These include the per-property columns
                        // that the user-defined property case reads by name.
                        default:
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // The column name, message and stack trace are logged at Fatal level, and
                    // mapping then continues with the next column.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + objColum.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                    PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            // true is returned once every column has been visited, whatever happened inside the
            // loop, so it shows only that the row was not null.
            return true;
        } 
        #endregion


    }
}
