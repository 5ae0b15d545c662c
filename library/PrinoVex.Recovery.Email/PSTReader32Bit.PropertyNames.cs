/*
 * Turns a numeric property identifier into a readable property name through one override on the
 * partial PSTReader32Bit class, which extends PSTReaderManager. Only the low 16 bits of the
 * incoming integer choose a case in one large switch. The chosen text goes back through a ref
 * string. The bool result tells the caller whether that text is a known name (true) or a hex
 * rendering of the raw input (false). The method reads no instance fields, and its only shared
 * state is the static log on PSTReaderManager, which it writes only when an exception is caught.
 */
using System;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// This class deals with For getting PST Building Blockes From Particular PST File, 
    /// using this class individule block size from any specific block location can be found.
    /// </summary>
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// This Function return value of item id
        /// </summary>
        /// <param name="p_iItemID">this parameter hold item id</param>
        /// <param name="p_strRet">this parameter hold item name</param>
        /// <returns>if function success return true else return false</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override bool getItemNameFrmItemType(int p_iItemID, ref string p_strRet)
        {
            // Every path that leaves normally writes the caller's p_strRet, so any value the
            // caller passed in is overwritten whatever the outcome. A matched case stores a fixed
            // name, breaks out of the switch and reaches the final return true. An unmatched value
            // stores a hex string and returns false directly from the default branch. Callers
            // therefore have to check the bool before treating p_strRet as a name. The NoInlining
            // attribute above keeps the JIT from inlining this method into its callers, so it
            // appears as its own frame in stack traces.
            try
            {
                // Masking keeps the low 16 bits and discards the high 16, so the switch only ever
                // sees values from 0 to 0xFFFF. Two inputs that differ only in their upper half
                // get the same name: 0x00010037 and 0x001F0037 both mask to 0x0037 and both return
                // "Email Subject". The mask result is never negative, because bit 31 is cleared. A
                // sign bit in the input therefore cannot stop the labels at 0x8000 and above from
                // matching.
                switch ((p_iItemID & 0x0000FFFF)) 
                {
                        //
                        // Message Properties
                        //
                    case 0x0002:
                        // This first group holds labels from 0x0002 up to 0x0FFF in ascending
                        // order. The ordering is only for reading: C# matches a switch by exact
                        // value, so the position of a label does not affect the result. The
                        // language rejects the same constant appearing twice in one switch. Adding
                        // a label that already exists anywhere in this long list will not compile,
                        // which protects against silently shadowing an existing name.
                        p_strRet = "PrAlternate Recipient Allowed";
                            // C# does not let a non-empty case section fall through into the next
                            // one. Each assignment therefore needs its break, and removing one is
                            // a compile error rather than a change in behaviour. The break leaves
                            // the switch, then leaves the try block with no exception, and ends at
                            // the final return true. That final return is how every matched
                            // identifier reports success.
                            break;
                    case 0x0003:
                        p_strRet = "Extended Attribute Table";
                            break;
                    case 0x0017:
                        p_strRet = "Importance Level";
                            break;
                    case 0x001A:
                        p_strRet = "IPM Class";
                            break;
                    case 0x0023:
                        p_strRet = "Global Delivery Report";
                            break;
                    case 0x0026:
                        p_strRet = "Priority";
                            break;
                    case 0x0029:
                        p_strRet = "Read Receipt";
                            break;
                    case 0x002B:
                        p_strRet = "Reassignment Prohibited";
                            break;
                    case 0x002E:
                        p_strRet = "Original Sensitivity";
                            break;
                    case 0x0032:
                        p_strRet = "Report Time";
                            break;
                    case 0x0036:
                        p_strRet = "Sensitivity";
                            break;
                    case 0x0037:
                        // Worked trace: an input of 0x00370000 masks to 0x0000 and does not land
                        // here. An input of 0x12340037 masks to 0x0037 and lands here. Only the
                        // low half selects a case, so the caller must put the identifier in the
                        // low 16 bits for the lookup to hit.
                        p_strRet = "Email Subject";
                            break;
                    case 0x0039: 
                        p_strRet = "Submit date";
                            break;
                    case 0x003B:
                        p_strRet = "Sender Outlook Address";
                            break;
                    case 0x003D:
                        p_strRet = "Email Subject Prefix";
                            break;
                    case 0x003F:
                        p_strRet = "Outlook Recipient Structure";
                            break;
                    case 0x0040:
                        p_strRet = "Outlook Recipient Structure Name";
                            break;
                    case 0x0041:
                        p_strRet = "Sender Structure";
                            break;
                    case 0x0042:
                        p_strRet = "Sender Structure Name";
                            break;
                    case 0x0043:
                        p_strRet = "Second Outlook Recipient Structure";
                            break;
                    case 0x0044:
                        p_strRet = "Second Outlook Recipient Structure Name";
                            break;
                    case 0x004F:
                        p_strRet = "Reply-To Structure";
                            break;
                    case 0x0050:
                        p_strRet = "Reply-To Structure Name";
                            break;
                    case 0x0051:
                        p_strRet = "Outlook Name of Recipient";
                            break;
                    case 0x0052:
                        p_strRet = "Second Outlook Name of Recipient";
                            break;
                    case 0x0057:
                        p_strRet = "My Address In TO Field";
                            break;
                    case 0x0058:
                        p_strRet = "My Address In CC Field";
                            break;
                    case 0x0059:
                        // The three labels 0x0057, 0x0058 and 0x0059 are consecutive. Any value in
                        // the gap between 0x0059 and the next label at 0x0063, such as 0x005A,
                        // matches nothing. It falls through to the default branch and comes back
                        // as hex with a false result.
                        p_strRet = "Message Addressed To Me";
                            break;
                    case 0x0063:
                        p_strRet = "Response Requested";
                            break;
                    case 0x0064:
                        p_strRet = "Sender Access Method";
                            break;
                    case 0x0065:
                        p_strRet = "Sender Address";
                            break;
                    case 0x0070:
                        p_strRet = "Conversation Topic";
                            break;
                    case 0x0071:
                        p_strRet = "Conversation Index";
                            break;
                    case 0x0072:
                        p_strRet = "Original Display BCC";
                            break;
                    case 0x0073:
                        p_strRet = "Original Display CC ";
                            break;
                    case 0x0074:
                        p_strRet = "Original Display TO";
                            break;
                    case 0x0075:
                        p_strRet = "Recipient Access Method";
                            break;
                    case 0x0076:
                        p_strRet = "Recipient Address";
                            break;
                    case 0x0077:
                        p_strRet = "Second Recipient Access Method";
                            break;
                    case 0x0078:
                        p_strRet = "Second Recipient Address";
                            break;
                    case 0x007D:
                        // After 0x007D the labels jump straight to 0x0C04. Every masked value from
                        // 0x007E through 0x0C03 therefore gets the hex fallback and a false
                        // result, not a name.
                        p_strRet = "Email Header";
                            break;
                    case 0x0C04:
                        p_strRet = "NDR Reason Code";
                            break;
                    case 0x0C05:
                        p_strRet = "NDR Diag Code";
                            break;
                    case 0x0C06:
                        p_strRet = "NonReceipt Notification Requested";
                            break;
                    case 0x0C15:
                        p_strRet = "Recipient Type";
                            break;
                    case 0x0C17:
                        p_strRet = "Reply Requested";
                            break;
                    case 0x0C19:
                        p_strRet = "Second Sender Structure";
                            break;
                    case 0x0C1A:
                        p_strRet = "Second Sender Structure Name";
                            break;
                    case 0x0C1D:
                        p_strRet = "Second Sender Name";
                            break;
                    case 0x0C1E:
                        p_strRet = "Second Sender Access Method";
                            break;
                    case 0x0C1F:
                        p_strRet = "Second Sender Address";
                            break;
                    case 0x0C20:
                        p_strRet = "NDR Status Code";
                            break;
                    case 0x0E01:
                        p_strRet = "Delete After Submit";
                            break;
                    case 0x0E02:
                        p_strRet = "BCC Addresses";
                            break;
                    case 0x0E03:
                        p_strRet = "CC Addresses";
                            break;
                    case 0x0E04:
                        p_strRet = "Sent To Address";
                            break;
                    case 0x0E06:
                        p_strRet = "Date";
                            break;
                    case 0x0E07:
                        p_strRet = "Flags";
                            break;
                    case 0x0E08:
                        p_strRet = "Message Size";
                            break;
                    case 0x0E09:
                        // Some names in this table are written as upper-case constant-style text,
                        // like this one, while most are spaced phrases. The returned string is
                        // exactly the literal shown, so any code that compares names must use the
                        // same spelling, spacing and case.
                        p_strRet = "PR_PARENT_ENTRYID";
                            break;
                    case 0x0E0A:
                        p_strRet = "Sent Mail EntryID";
                            break;
                    case 0x0E0F:
                        p_strRet = "Recipient Responsibility";
                            break;
                    case 0x0E13:
                        p_strRet = "PR_MESSAGE_ATTACHMENTS";
                            break;
                    case 0x0E1B:
                        p_strRet = "Has Attachment";
                            break;
                    case 0x0E1D:
                        p_strRet = "PrNormalized Subject";
                            break;
                    case 0x0E1F:
                        p_strRet = "Compressed RTF In Sync";
                            break;
                    case 0x0E20:
                        p_strRet = "Attachment Size";
                            break;
                    case 0x0E21:
                        p_strRet = "Attachment Number";
                            break;
                    case 0x0E28:
                        p_strRet = "Email PrimarySendAcct";
                            break;
                    case 0x0E29:
                        p_strRet = "Email NextSendAcct";
                            break;
                    case 0x0FF4:
                        p_strRet = "Access Specifier";
                            break;
                    case 0x0FF6:
                        p_strRet = "Recipient Instance Key";
                            break;
                    case 0x0FF7:
                        p_strRet = "Access levels";
                            break;
                    case 0x0FF8:
                        p_strRet = "Pr Mapping Signature";
                            break;
                    case 0x0FF9:
                        p_strRet = "Pr Record Key";
                            break;
                    case 0x0FFA:
                        p_strRet = "PR_STORE_RECORD_KEY";
                            break;
                    case 0x0FFB:
                        p_strRet = "PR_STORE_ENTRYID";
                            break;
                    case 0x0FFE:
                        p_strRet = "Pr Object Type";
                            break;
                    case 0x0FFF:
                        // Three different identifiers here give three separate strings that differ
                        // only in spacing or letter case: 0x0FFF gives "PrEntry ID", 0x3A12 gives
                        // "Entry Id" and 0x65E3 gives "Entry ID". An exact comparison can tell
                        // them apart. A case-insensitive comparison merges the last two.
                        p_strRet = "PrEntry ID";
                            break;

                    //
                    // Body related properties
                    //
                    case 0x1000:
                        // The body-related group begins here and runs from 0x1000 to 0x1096 with
                        // many gaps. For example, 0x1002 to 0x1005 and 0x1012 have no label. Those
                        // values return the hex fallback and false even though they sit between
                        // listed values.
                        p_strRet = "Plain Text Email Body";
                            break;
                    case 0x1001:
                        p_strRet = "Report Text";
                            break;
                    case 0x1006:
                        p_strRet = "RTF Sync Body CRC";
                            break;
                    case 0x1007:
                        p_strRet = "RTF Sync Body Character Count";
                            break;
                    case 0x1008:
                        p_strRet = "RTF Sync Body Tag";
                            break;
                    case 0x1009:
                        p_strRet = "RTF Compressed Body";
                            break;
                    case 0x1010:  
                        p_strRet = "RTF Whitespace Prefix Count";
                            break;
                    case 0x1011:
                        p_strRet = "RTF Whitespace Tailing Count";
                            break;
                    case 0x1013:
                        // Worked trace: an input of 0x10130000 masks to 0x0000 and misses this
                        // label. An input of 0x00001013 masks to 0x1013 and returns "HTML Email
                        // Body" with true. As everywhere in this method, the match depends only on
                        // the low half.
                        p_strRet = "HTML Email Body";
                            break;         
                    case 0x1035:
                        p_strRet = "Message ID";
                            break;
                    case 0x1042:
                        p_strRet = "In-Reply-To / Parent Message ID";
                            break;
                    case 0x1045:
                        p_strRet = "PR_LIST_UNSUBSCRIBE_W";
                            break;
                    case 0x1046:
                        p_strRet = "Return Path";
                            break; 
                    case 0x1080:
                        p_strRet = "PR_ICON_INDEX";
                            break;    
                    case 0x1090:
                        p_strRet = "PR_FLAG_STATUS";
                            break;
                    case 0x1095:
                        p_strRet = "PR_FLAG_ICON";
                            break;  
                    case 0x1096:
                        // This is the last label of the body-related group. The next listed value
                        // is 0x3000, so everything from 0x1097 to 0x2FFF goes to the default
                        // branch.
                        p_strRet = "Body Format";
                            break; 
                    //
                    // Recipient Table
                    //
                    case 0x3000:
                        // The group headed as the recipient table covers 0x3000 to 0x300B, with
                        // 0x3005, 0x3006, 0x3009 and 0x300A left unlisted. The method has no
                        // context beyond the integer. Each identifier therefore gets one fixed
                        // name whether it came from a recipient row, a folder or a message.
                        p_strRet = "Recipient Rowid";
                            break;
                    case 0x3001:
                        // The name for 0x3001 does not depend on which group heading it sits
                        // under. A caller that reads this value from a recipient row still
                        // receives this same folder-style text, because nothing else is passed in
                        // to choose between meanings.
                        p_strRet = "Folder Name";
                            break;
                    case 0x3002:
                        p_strRet = "Address Type";
                            break;
                    case 0x3003:
                        p_strRet = "Contact Address / Email Address";
                            break;
                    case 0x3004:
                        p_strRet = "Comment";
                            break;
                    case 0x3007:
                        // 0x3007 and 0x3008 are adjacent date names. The method only names them;
                        // how the stored value behind either identifier is decoded is left
                        // entirely to the caller.
                        p_strRet = "Creation Date";
                            break;
                    case 0x3008:
                        p_strRet = "Modification Date";
                            break;
                    case 0x300B:
                        p_strRet = "Binary Record Header";
                            break;		
                    //
                    // Message store
                    //
                    case 0x340D:
                        // The message store group starts here. It has three low labels, 0x340D,
                        // 0x340F and 0x3414, then a run from 0x35DF to 0x35E7 in which 0x35E1 is
                        // absent. An input masking to 0x35E1 therefore returns the hex fallback
                        // and false.
                        p_strRet = "PR_STORE_SUPPORT_MASK";
                            break;
                    case 0x340F:
                        p_strRet = "PR_STORE_UNICODE_MASK";
                            break;
                    case 0x3414:
                        p_strRet = "PR_MDB_PROVIDER";
                            break;
                    case 0x35DF:
                        p_strRet = "Valid Folder Mask";
                            break;
                    case 0x35E0:
                        // The backslash-quote sequences put real double-quote characters into the
                        // returned name, so the result reads Reference To "Top Of Personal"
                        // Folder. This matters to any caller that writes names into a quoted or
                        // delimited output. The same applies to the other Reference To entries in
                        // this run.
                        p_strRet = "Reference To \"Top Of Personal\" Folder";
                            break;
                    case 0x35E2:
                        p_strRet = "Reference To \"Default Outbox\"";
                            break;
                    case 0x35E3:
                        p_strRet = "Reference To \"Deleted Items\"";
                            break;
                    case 0x35E4:
                        p_strRet = "Reference To \"Sent Items\"";
                            break;
                    case 0x35E5:
                        p_strRet = "Reference To \"User Views\"";
                            break;
                    case 0x35E6:
                        p_strRet = "Reference To \"Common Views\"";
                            break;
                    case 0x35E7:
                        p_strRet = "Reference To \"Search Root\"";
                            break;

                    //
                    // Folder Properties
                    //          
                    case 0x3602:
                        // The folder group starts here and holds only 0x3602, 0x3603, 0x360A,
                        // 0x3613 and 0x3617. Other values in the 0x36xx range, such as 0x3604 or
                        // 0x3614, are not named and come back as hex with false.
                        p_strRet = "No Of Emails In Folder";
                            break;
                    case 0x3603:
                        p_strRet = "No Of Unread Emails In Folder";
                            break;
                    case 0x360A:
                        p_strRet = "Has Subfolders";
                            break;
                    case 0x3613:
                        p_strRet = "Folder Content Description";
                            break;
                    case 0x3617:
                        p_strRet = "Associate Content Count";
                            break;
                    //
                    // Attachment Table
                    //           
                    case 0x3701:
                        // The attachment table group covers 0x3701 to 0x3713. 0x3702, 0x3706,
                        // 0x3709 and 0x370C are missing from it, so those four masked values fall
                        // to the default branch.
                        p_strRet = "Binary Data Attachment";
                            break;
                    case 0x3703:
                        p_strRet = "Attahment Extension";
                            break;
                    case 0x3704:
                        // Two different identifiers, 0x3704 and the later 0x3708, return exactly
                        // the same string. A caller that keys anything on the returned name cannot
                        // tell them apart. A caller that needs to separate them has to keep the
                        // numeric identifier as well.
                        p_strRet = "Attachment Filename";
                            break;
                    case 0x3705:
                        p_strRet = "Attachement Method";
                            break;
                    case 0x3707:
                        p_strRet = "Attachment Filename Long";
                            break;
                    case 0x3708:
                        // This assignment repeats the text used for 0x3704. The bool result is
                        // true for both, so neither the result nor the name shows which of the two
                        // identifiers was matched.
                        p_strRet = "Attachment Filename";
                            break;
                    case 0x370A:
                        p_strRet = "Attachment Tag";
                            break;
                    case 0x370B:
                        p_strRet = "Attachment Rendering Position";
                            break;
                    case 0x370D:
                        p_strRet = "Attachment Pathname Long";
                            break;
                    case 0x370E:
                        p_strRet = "Attachment MIME Encoding";
                            break;
                    case 0x370F:
                        p_strRet = "Attachment Additional Info";
                            break;
                    case 0x3710:
                        p_strRet = "Attachment MIME Sequence";
                            break;
                    case 0x3711:
                        p_strRet = "Attachment Content Base";
                            break;
                    case 0x3712:
                        p_strRet = "Attachment Content ID";
                            break;
                    case 0x3713:
                        p_strRet = "Attachment Content Location";
                            break;             
                    //
                    // Address Book
                    //

                    case 0x3900:
                        // The group headed as address book starts here. The labels that follow
                        // under this heading run up to 0x7C07 and include values outside the
                        // 0x39xx to 0x3Axx contact fields. Examples are the code-page labels
                        // 0x3FDE and 0x3FFD and the body-related 0x6F02 and 0x6F04. The heading
                        // marks a position in the list, not a rule about which values belong to
                        // it.
                        p_strRet = "PrDisplay Type";
                            break;
                    case 0x39FF:
                        // 0x39FF sits just below the dense run that starts at 0x3A00. That run is
                        // contiguous from 0x3A05 to 0x3A30, while 0x3A04 is absent and would
                        // return the hex fallback.
                        p_strRet = "Attachment 7bit Display name";
                            break;
                    case 0x3A00:
                        p_strRet = "Contact Account Name";
                            break;
                    case 0x3A01:
                        p_strRet = "Contact Alternate Recipient";
                            break;
                    case 0x3A02:
                        p_strRet = "Callback Telephone";
                            break;
                    case 0x3A03:
                        p_strRet = "Message Conversion Prohibited";
                            break;
                    case 0x3A05: 
                        p_strRet = "Suffix";
                            break;
                    case 0x3A06:
                        p_strRet = "First Name";
                            break;
                    case 0x3A07:
                        p_strRet = "Government ID Number";
                            break;
                    case 0x3A08:
                        p_strRet = "Business Telephone";
                            break;
                    case 0x3A09:
                        p_strRet = "Home Telephone";
                            break;
                    case 0x3A0A:
                        p_strRet = "Initials";
                            break;
                    case 0x3A0B:
                        p_strRet = "Contact Keywords";
                            break;
                    case 0x3A0C:
                        p_strRet = "Language";
                            break;
                    case 0x3A0D:
                        p_strRet = "Location";
                            break;
                    case 0x3A0E:
                        p_strRet = "Permission";
                            break;
                    case 0x3A0F:
                        p_strRet = "MHS Common Name";
                            break;
                    case 0x3A10:
                        p_strRet = "Organizational ID";
                            break;
                    case 0x3A11:
                        p_strRet = "Surname";
                            break;
                    case 0x3A12:
                        // This is the second of the three entry-identifier names. This one ends in
                        // a lower-case d, unlike the "PrEntry ID" text for 0x0FFF and the "Entry
                        // ID" text for 0x65E3.
                        p_strRet = "Entry Id";
                            break;
                    case 0x3A13:
                        p_strRet = "Display Name";
                            break;
                    case 0x3A14:
                        p_strRet = "Search Key";
                            break;
                    case 0x3A15:
                        p_strRet = "Postal Address";
                            break;                   
                    case 0x3A16:
                        p_strRet = "Company Name";
                            break;
                    case 0x3A17:
                        p_strRet = "Job Title";
                            break;
                    case 0x3A18:
                        p_strRet = "Department";
                            break;
                    case 0x3A19:
                        p_strRet = "Office Location";
                            break;
                    case 0x3A1A:
                        p_strRet = "Primary Telephone";
                            break;
                    case 0x3A1B:
                        p_strRet = "Business Phone2";
                            break;
                    case 0x3A1C:
                        p_strRet = "Mobile Phone";
                            break;
                    case 0x3A1D:
                        p_strRet = "Radio Phone";
                            break;
                    case 0x3A1E:
                        p_strRet = "Car Phone";
                            break;
                    case 0x3A1F:
                        p_strRet = "Other Phone";
                            break;
                    case 0x3A20:
                        p_strRet = "Transmittable Display Name";
                            break;
                    case 0x3A21:
                        p_strRet = "Pager Phone";
                            break;
                    case 0x3A22:
                        p_strRet = "User Certificate";
                            break;
                    case 0x3A23:
                        p_strRet = "Primary Fax";
                            break;
                    case 0x3A24:
                        p_strRet = "Business Fax";
                            break;
                    case 0x3A25:
                        p_strRet = "Home Fax";
                            break;
                    case 0x3A26:
                        p_strRet = "Business Country";
                            break;
                    case 0x3A27:
                        p_strRet = "Business City";
                            break;
                    case 0x3A28:
                        p_strRet = "Business State";
                            break;
                    case 0x3A29:
                        p_strRet = "Business Street";
                            break;
                    case 0x3A2A:
                        p_strRet = "Business Postal Code";
                            break;
                    case 0x3A2B:
                        p_strRet = "Business PO Box";
                            break;
                    case 0x3A2C:
                        p_strRet = "Telex Number";
                            break;
                    case 0x3A2D:
                        p_strRet = "ISDN Number";
                            break;
                    case 0x3A2E:
                        p_strRet = "Assistant Phone";
                            break;
                    case 0x3A2F:
                        p_strRet = "Home Phone2";
                            break;
                    case 0x3A30:
                        p_strRet = "Assistant Name";
                            break;
                    // Labels resume at 0x3A40 after the contiguous block that ends at 0x3A30.
                    // Every masked value from 0x3A31 to 0x3A3F matches nothing and returns false
                    // with the hex string.
                    case 0x3A40:
                        p_strRet = "Can Receive Rich Text";
                            break;
                    case 0x3A41:
                        p_strRet = "Anniversary";
                            break;
                    case 0x3A42:
                        p_strRet = "Birthday";
                            break;
                    case 0x3A43:
                        p_strRet = "Hobbies";
                            break;
                    case 0x3A44:
                        p_strRet = "Middle Name";
                            break;
                    case 0x3A45:
                        p_strRet = "Title";
                            break;
                    case 0x3A46:
                        p_strRet = "Profession";
                            break;
                    case 0x3A47:
                        p_strRet = "Preferred By Name";
                            break;
                    case 0x3A48:
                        p_strRet = "Spouse Name";
                            break;
                    case 0x3A49:
                        p_strRet = "Computer Network Name";
                            break;
                    case 0x3A4A:
                        p_strRet = "Customer ID";
                            break;
                    case 0x3A4B:
                        p_strRet = "TTY/TDD Phone";
                            break;
                    case 0x3A4C:
                        p_strRet = "Ftp Site";
                            break;
                    case 0x3A4D:
                        p_strRet = "Gender";
                            break;
                    case 0x3A4E:
                        p_strRet = "Manager Name";
                            break;
                    case 0x3A4F:
                        p_strRet = "Nickname";
                            break;
                    case 0x3A50:
                        p_strRet = "Personal Home Page";
                            break;
                    case 0x3A51:
                        p_strRet = "Business Home Page";
                            break;
                    case 0x3A57:
                        // After 0x3A51 the labels skip to 0x3A57, leaving 0x3A52 through 0x3A56
                        // unnamed. The home and other address names then form a contiguous run
                        // from 0x3A59 to 0x3A64.
                        p_strRet = "Company Main Phone";
                            break;
                    case 0x3A58:
                        p_strRet = "childrens Names";
                            break;
                    case 0x3A59:
                        p_strRet = "Home City";
                            break;
                    case 0x3A5A:
                        p_strRet = "Home Country";
                            break;
                    case 0x3A5B:
                        p_strRet = "Home Postal Code";
                            break;
                    case 0x3A5C:
                        p_strRet = "Home State";
                            break;
                    case 0x3A5D:
                        p_strRet = "Home Street";
                            break;
                    case 0x3A5E:
                        p_strRet = "Home Post Office Box";
                            break;
                    case 0x3A5F:
                        p_strRet = "Other City";
                            break;
                    case 0x3A60:
                        p_strRet = "Other Country";
                            break;
                    case 0x3A61:
                        p_strRet = "Other Postal Code";
                            break;
                    case 0x3A62:
                        p_strRet = "Other State";
                            break;
                    case 0x3A63:
                        p_strRet = "Other Street";
                            break;
                    case 0x3A64:
                        p_strRet = "Other Post Office Box";
                            break;
                    case 0x3A71:
                        // 0x3A71 is the last label in the 0x3Axx range. The list then jumps to
                        // 0x3FDE, so values from 0x3A72 up to 0x3FDD all go to the default branch.
                        p_strRet = "PrSend Internet Encoding";
                            break;
                    case 0x3FDE:
                        p_strRet = "Internet Code Page";
                            break;
                    case 0x3FFD:
                        p_strRet = "Message Code Page";
                            break;
                    case 0x65E3:
                        // This is the third entry-identifier name, spelled with an upper-case D.
                        // It differs from the 0x3A12 text only in that letter's case.
                        p_strRet = "Entry ID";
                            break;
                    case 0x6619:
                        p_strRet = "Body Prefix";
                            break;
                    case 0x67F2:
                        p_strRet = "Attachment ID2 Value";
                            break;
                    case 0x67FF:
                        p_strRet = "Password Checksum";
                            break;
                    case 0x6F02:
                        p_strRet = "Secure HTML Body";
                            break;
                    case 0x6F04:
                        p_strRet = "Secure Text Body";
                            break;
                    case 0x7C07:
                        // This is the last label before the attachment object group. Everything
                        // from 0x7C08 to 0x7FF9 is unlisted and returns the hex fallback.
                        p_strRet = "Top Of Folders RecID";
                            break;

                    //
                    // Attachment Object
                    //
                    case 0x7FFA:
                        // The attachment object group is the only fully contiguous run of six
                        // labels in this stretch, 0x7FFA to 0x7FFF. Every masked value in that
                        // range gets a name.
                        p_strRet = "Attachment Linkid";
                            break;
                    case 0x7FFB:
                        p_strRet = "Attachment Exception Starttime";
                            break;
                    case 0x7FFC:
                        p_strRet = "Attachment Exception Endtime";
                            break;
                    case 0x7FFD:
                        p_strRet = "Attachment Flags";
                            break;
                    case 0x7FFE:
                        p_strRet = "Attachment Hidden";
                            break;
                    case 0x7FFF:
                        p_strRet = "Attachment ContactPhoto";
                            break;
                    //
                    // Contact Rest and Non-Rest Folder
                    //
                    case 0x8001:
                        // Labels from here on are 0x8000 or higher, so bit 15 is set in the masked
                        // value. Because the mask clears everything above bit 15, the result stays
                        // positive. An input such as unchecked((int)0x80018001), which is negative
                        // as an int, masks to 0x8001 and still reaches this label.
                        p_strRet = "Remider Set";
                            break;
                    case 0x8003:
                        p_strRet = "Side Effects";
                            break;
                    case 0x8005:
                        p_strRet = "Full Name";
                            break;
                    case 0x8006:
                        p_strRet = "Contact File UnderId";
                            break;
                    case 0x8007:
                        p_strRet = "ContactItemData";
                            break;
                    case 0x800E:
                        p_strRet = "Contact Referred By";
                            break;
                    case 0x8010:
                        p_strRet = "Contact Department";
                            break;
                    case 0x8015:
                        p_strRet = "Has Picture";
                            break;
                    case 0x801A:
                        p_strRet = "Home Address";
                            break;
                    case 0x801B:
                        p_strRet = "Business Address";
                            break;
                    case 0x801C:
                        p_strRet = "Other Address";
                            break;
                    case 0x8022:
                        p_strRet = "Selected Mailing Address";
                            break;
                    case 0x8023:
                        p_strRet = "Contact CharSet";
                            break;
                    case 0x8025:
                        p_strRet = "Contact Is Journal";
                            break;
                    case 0x8026:
                        p_strRet = "Contact File UnderList";
                            break;
                    case 0x8027:
                        // 0x8026 to 0x8029 form a short run of list and array names. After them
                        // 0x802A is skipped before the web and Yomi names at 0x802B to 0x802E.
                        // 0x802F is also skipped before the name-ordering run from 0x8030 to
                        // 0x8036.
                        p_strRet = "Contact Email List";
                            break;
                    case 0x8028:
                        p_strRet = "ABP EmailList";
                            break;
                    case 0x8029:
                        p_strRet = "ABP ArrayType";
                            break;
                    case 0x802B:
                        p_strRet = "Webpage";
                            break;
                    case 0x802C:
                        p_strRet = "Yomi First Name";
                            break;
                    case 0x802D:
                        p_strRet = "Yomi Last Name";
                            break;
                    case 0x802E:
                        p_strRet = "Yomi Company Name";
                            break;
                    case 0x8030:
                        p_strRet = "Last First No Space";
                            break;
                    case 0x8031:
                        p_strRet = "Last First Space Only";
                            break;
                    case 0x8032:
                        p_strRet = "Company Last First No Space";
                            break;
                    case 0x8033:
                        p_strRet = "Company Last First Space Only";
                            break;
                    case 0x8034:
                        p_strRet = "Last First No Space Company";
                            break;
                    case 0x8035:
                        p_strRet = "Last First Space Only Company";
                            break;
                    case 0x8036:
                        p_strRet = "Last First And Suffix";
                            break;
                    case 0x8045:
                        // The work address run 0x8045 to 0x804A is contiguous. 0x804B and 0x804D
                        // to 0x804E are not listed, so they sit between named values and still
                        // return false.
                        p_strRet = "Work Street";
                            break;
                    case 0x8046:
                        p_strRet = "Work City";
                            break;
                    case 0x8047:
                        p_strRet = "Work State";
                            break;
                    case 0x8048:
                        p_strRet = "Work Postal Code";
                            break;
                    case 0x8049:
                        p_strRet = "Work Country";
                            break;
                    case 0x804A:
                        p_strRet = "Work Post Office Box";
                            break;
                    case 0x804C:
                        p_strRet = "Distlist CheckSum";
                            break;
                    case 0x804F:
                        p_strRet = "User Field 1";
                            break;
                    case 0x8050:
                        p_strRet = "User Field 2";
                            break;
                    case 0x8051:
                        p_strRet = "User Field 3";
                            break;
                    case 0x8052:
                        p_strRet = "User Field 4";
                            break;
                    case 0x8053:
                        p_strRet = "DistList DLName";
                            break;
                    case 0x8054:
                        p_strRet = "DistList OneOffMembers";
                            break;
                    case 0x8055:
                        p_strRet = "DistList Members";
                            break;
                    case 0x8056:
                        p_strRet = "Contact Conf Server Names";
                            break;
                    case 0x8057:
                        p_strRet = "Contact Conf Def Server Index";
                            break;
                    case 0x8062:
                        p_strRet = "IM Address";
                            break;
                    case 0x8080:
                        // The three email slots follow one layout, with bases 0x8080, 0x8090 and
                        // 0x80A0, each 0x10 apart. Display name is at base, transport at base+2,
                        // address at base+3, description at base+4 and record at base+5. Base+1 is
                        // never listed, so 0x8081, 0x8091 and 0x80A1 all return the hex fallback.
                        p_strRet = "Email 1 Display Name";
                            break;
                    case 0x8082:
                        p_strRet = "Email Address 1 Transport";
                            break;
                    case 0x8083:
                        p_strRet = "Email Address 1 Address";
                            break;
                    case 0x8084:
                        p_strRet = "Email Address 1 Description";
                            break;
                    case 0x8085:
                        p_strRet = "Email Address 1 Record";
                            break;
                    case 0x8090:
                        p_strRet = "Email 2 Display Name";
                            break;
                    case 0x8092:
                        p_strRet = "Email Address 2 Transport";
                            break;
                    case 0x8093:
                        p_strRet = "Email Address 2 Address";
                            break;
                    case 0x8094:
                        p_strRet = "Email Address 2 Description";
                            break;
                    case 0x8095:
                        p_strRet = "Email Address 2 Record";
                            break;

                    case 0x80A0:
                        // This is the third slot, base 0x80A0. Example: 0x80A3 is 0x80A0 plus 3
                        // and maps to the slot's address text, just as 0x8083 and 0x8093 do for
                        // slots one and two.
                        p_strRet = "Email 3 Display Name";
                            break;
                    case 0x80A2:
                        p_strRet = "Email Address 3 Transport";
                            break;
                    case 0x80A3:
                        p_strRet = "Email Address 3 Address";
                            break;
                    case 0x80A4:
                        p_strRet = "Email Address 3 Description";
                            break;
                    case 0x80A5:
                        p_strRet = "Email Address 3 Record";
                            break;
                    case 0x80B2:
                        // The fax names use the same kind of stride. Slots start at 0x80B2, 0x80C2
                        // and 0x80D2, and each has three consecutive labels for address type,
                        // address and original display name. Offsets 0 and 1 from each 0x10
                        // boundary are not named.
                        p_strRet = "Fax1 Addr Type";
                            break;
                    case 0x80B3:
                        p_strRet = "Fax1 Email Address";
                            break;
                    case 0x80B4:
                        p_strRet = "Fax1 Original Display Name";
                            break;
                    case 0x80C2:
                        p_strRet = "Fax2 Addr Type";
                            break;
                    case 0x80C3:
                        p_strRet = "Fax2 Email Address";
                            break;
                    case 0x80C4:
                        p_strRet = "Fax2 Original Display Name";
                            break;
                    case 0x80D2:
                        p_strRet = "Fax3 Addr Type";
                            break;
                    case 0x80D3:
                        p_strRet = "Fax3 Email Address";
                            break;
                    case 0x80D4:
                        p_strRet = "Fax3 Original Display Name";
                            break;
                    case 0x80D8:
                        p_strRet = "Internet Free";
                            break;
                    case 0x80DA:
                        // 0x80DA to 0x80DD is a contiguous run of country-code names. 0x80D9,
                        // between 0x80D8 and this run, is absent and falls to the default branch.
                        p_strRet = "Home Address Country Code";
                            break;
                    case 0x80DB:
                        p_strRet = "Work Address Country Code";
                            break;
                    case 0x80DC:
                        p_strRet = "Other Address Country Code";
                            break;
                    case 0x80DD:
                        p_strRet = "Address Country Code";
                            break;
                    //
                    // Outlook Task Tag Properties
                    //
                    case 0x8101:
                        // The task group starts at 0x8101 and ends at 0x812C. It has several
                        // holes, such as 0x8106, 0x810A to 0x810E, 0x8114, 0x8115 and 0x8120, and
                        // each of them returns false with hex.
                        p_strRet = "Task Status";
                            break;
                    case 0x8102:
                        p_strRet = "Task Percent Complete";
                            break;
                    case 0x8103:
                        p_strRet = "Task TeamTask";
                            break;
                    case 0x8104:
                        p_strRet = "Task Start Date";
                            break;
                    case 0x8105:
                        p_strRet = "Task Due Date";
                            break;
                    case 0x8107:
                        p_strRet = "Task Reset Reminder";
                            break;
                    case 0x8108:
                        p_strRet = "Task Accepted";
                            break;
                    case 0x8109:
                        p_strRet = "Task Dead Occur";
                            break;
                    case 0x810F:
                        p_strRet = "Task Date Completed";
                            break;
                    case 0x8110:
                        p_strRet = "Task Actual work";
                            break;
                    case 0x8111:
                        p_strRet = "Task Total Work";
                            break;
                    case 0x8112:
                        p_strRet = "Task ChangeCount";
                            break;
                    case 0x8113:
                        p_strRet = "Task TaskState";
                            break;
                    case 0x8116:
                        p_strRet = "Task Recurrence";
                            break;
                    case 0x8119:
                        p_strRet = "Task TaskSOC";
                            break;
                    case 0x811A:
                        p_strRet = "Task History";
                            break;
                    case 0x811B:
                        p_strRet = "Task TaskUpdates";
                            break;
                    case 0x811C:
                        p_strRet = "Task Complete";
                            break;
                    case 0x811E:
                        p_strRet = "Task FCreator";
                            break;
                    case 0x811F:
                        p_strRet = "Task Owner";
                            break;
                    case 0x8121:
                        p_strRet = "Task Delegator";
                            break;
                    case 0x8123:
                        p_strRet = "Task Ordinal";
                            break;
                    case 0x8124:
                        p_strRet = "Task TaskNoCompute";
                            break;
                    case 0x8127:
                        p_strRet = "Task Role";
                            break;
                    case 0x8129:
                        p_strRet = "Task Ownership";
                            break;
                    case 0x812A:
                        p_strRet = "Task Delegation State";
                            break;
                    case 0x812C:
                        // This is the last task label. The next listed value is 0x8200, so
                        // everything from 0x812D to 0x81FF goes to the default branch.
                        p_strRet = "Task TaskFFixOffline";
                            break;
                    //
                    // Outlook Appointment Tag Properties
                    //
                    case 0x8200:
                        // The group headed as appointment properties runs from 0x8200 to 0x825A.
                        // The labels after it, in the 0x85xx, 0x87xx, 0x8Bxx and 0x8Fxx ranges,
                        // carry no heading of their own and so appear under this one. They include
                        // reminder, journal and note names.
                        p_strRet = "Appointment send as ICal";
                            break;
                    case 0x8201:
                        p_strRet = "Appointment sequence number";
                            break;
                    case 0x8205:
                        p_strRet = "Appointment Shows As";
                            break;
                    case 0x8207:
                        p_strRet = "Appointment auxillary flags";
                            break;
                    case 0x8208:
                        p_strRet = "Appointment Location";
                            break;
                    case 0x820D:
                        p_strRet = "Appointment Start";
                            break;
                    case 0x820E:
                        p_strRet = "Appointment End";
                            break;
                    case 0x8213:
                        p_strRet = "Appointment Duration";
                            break;
                    case 0x8214:
                        p_strRet = "Label For Appointment";
                            break;
                    case 0x8215:
                        p_strRet = "All Day Appointment";
                            break;
                    case 0x8216:
                        p_strRet = "Appointment Recurrence";
                            break;
                    case 0x8217:
                        p_strRet = "Appointment Meeting Status";
                            break;
                    case 0x8218:
                        p_strRet = "Appointment response status";
                            break;
                    case 0x8223:
                        p_strRet = "Appointment Is Recurring";
                            break;
                    case 0x8224:
                        p_strRet = "Intended busy status";
                            break;
                    case 0x8229:
                        p_strRet = "Appointment meeting request was sent";
                            break;
                    case 0x8231:
                        p_strRet = "Appointment Recurrence type";
                            break;
                    case 0x8232:
                        p_strRet = "Appointment Recurrence Description";
                            break;
                    case 0x8233:
                        p_strRet = "Appointment Timezone structure";
                            break;
                    case 0x8234:
                        p_strRet = "Time Zone";
                            break;
                    case 0x8235:
                        p_strRet = "Recurrence Start Time";
                            break;
                    case 0x8236:
                        p_strRet = "Recurrence End Time";
                            break;
                    case 0x823A:
                        p_strRet = "Appointment auto fill location";
                            break;
                    case 0x823D:
                        p_strRet = "Appointment ApptUnsendableRecips";
                            break;
                    case 0x8240:
                        // 0x8240 to 0x8249 is a contiguous run of meeting-related names. After it
                        // the labels jump to 0x8256, leaving 0x824A to 0x8255 unnamed.
                        p_strRet = "Appointment Is Online Meeting";
                            break;
                    case 0x8241:
                        p_strRet = "Appointment net meeting type";
                            break;
                    case 0x8242:
                        p_strRet = "Appointment net meeting server";
                            break;
                    case 0x8243:
                        p_strRet = "Appointment net meeting organizer alias";
                            break;
                    case 0x8244:
                        p_strRet = "Appointment net meeting auto start";
                            break;
                    case 0x8245:
                        p_strRet = "Appointment auto start when";
                            break;
                    case 0x8246:
                        p_strRet = "Appointment conference server allow external";
                            break;
                    case 0x8247:
                        p_strRet = "Appointment net meeting document pathname";
                            break;
                    case 0x8248:
                        p_strRet = "Appointment net show URL";
                            break;
                    case 0x8249:
                        p_strRet = "Appointment Conference server password";
                            break;
                    case 0x8256:
                        p_strRet = "Appointment counter proposal duration";
                            break;
                    case 0x8257:
                        p_strRet = "Appointment counter proposal";
                            break;
                    case 0x8259:
                        p_strRet = "Appointment proposal number";
                            break;
                    case 0x825A:
                        p_strRet = "Appointment allow new time proposal";
                            break;
                    case 0x8501:
                        // The 0x85xx labels start here, after a large unlisted gap from 0x825B to
                        // 0x8500. Within this range the labels are sparse. For example, 0x8504,
                        // 0x8505 and 0x8507 to 0x850D have no names.
                        p_strRet = "Reminder Minutes Before Appointment Start";
                            break;
                    case 0x8502:
                        p_strRet = "Reminder Time";
                            break;
                    case 0x8503:
                        p_strRet = "Reminder Alarm";
                            break;
                    case 0x8506:
                        p_strRet = "Private flag";
                            break;
                    case 0x850E:
                        p_strRet = "No Aging";
                            break;
                    case 0x8510:
                        p_strRet = "Side Effect";
                            break;
                    case 0x8514:
                        p_strRet = "Hide Attachments";
                            break;
                    case 0x8516:
                        p_strRet = "Common Time Start";
                            break;
                    case 0x8517:
                        p_strRet = "Common Time End";
                            break;
                    case 0x8518:
                        p_strRet = "Task Mode";
                            break;
                    case 0x851F:
                        p_strRet = "Play Reminder Sound Filename";
                            break;
                    case 0x8530:
                        p_strRet = "FollowUp";
                            break;
                    case 0x8534:
                        p_strRet = "Mileage";
                            break;
                    case 0x8535:
                        p_strRet = "Billing Information";
                            break;
                    case 0x8539:
                        p_strRet = "Task Companies";
                            break;
                    case 0x853A:
                        p_strRet = "Contacts";
                            break;
                    case 0x8540:
                        p_strRet = "Contact User Defined Property";
                            break;
                    case 0x8552:
                        p_strRet = "Outllok Internal Version";
                            break;
                    case 0x8554:
                        p_strRet = "Outlook Version";
                            break;
                    case 0x8560:
                        p_strRet = "Appointment Reminder Time";
                            break;
                    case 0x8580:
                        p_strRet = "Email InetAcctName";
                            break;
                    case 0x8581:
                        p_strRet = "Email InetAcctID";
                            break;
                    case 0x8584:
                        p_strRet = "Contact Link SearchKey";
                            break;
                    case 0x8585:
                        p_strRet = "Contact Link Entry";
                            break;
                    case 0x8586:
                        p_strRet = "Contact link name";
                            break;
                    case 0x8700:
                        // The journal names span 0x8700 to 0x8712. 0x8701 to 0x8705, 0x8709 to
                        // 0x870B and 0x870D are absent.
                        p_strRet = "Journal Entry Type";
                            break;
                    case 0x8706:
                        p_strRet = "Start Time stamp";
                            break;
                    case 0x8707:
                        p_strRet = "Journal Duration";
                            break;
                    case 0x8708:
                        p_strRet = "End Time stamp";
                            break;
                    case 0x870C:
                        p_strRet = "Journal LogFlags";
                            break;
                    case 0x870E:
                        p_strRet = "Journal DocPrinted";
                            break;
                    case 0x870F:
                        p_strRet = "Journal DocSaved";
                            break;
                    case 0x8710:
                        p_strRet = "Journal DocRouted";
                            break;
                    case 0x8711:
                        p_strRet = "Journal DocPosted";
                            break;
                    case 0x8712:
                        p_strRet = "Journal Entry Type Description";
                            break;
                    case 0x8B00:
                        // The note names are 0x8B00 and 0x8B02 to 0x8B05. 0x8B01 is not listed and
                        // returns the hex fallback.
                        p_strRet = "Note Color";
                            break;
                    case 0x8B02:
                        p_strRet = "Note Width";
                            break;
                    case 0x8B03:
                        p_strRet = "Note Height";
                            break;
                    case 0x8B04:
                        p_strRet = "Note Left";
                            break;
                    case 0x8B05:
                        p_strRet = "Note Top";
                            break;
                    case 0x8F01:
                        // 0x8F01 is the highest label in the switch. Any masked value from 0x8F02
                        // up to 0xFFFF always reaches the default branch.
                        p_strRet = "Email RemoteEID";
                            break;
                    default:
                        // The fallback formats the original, unmasked p_iItemID, not the masked
                        // value that the switch tested. "x" gives lower-case hex with no leading
                        // zeros. For example, 0x00011234 masks to 0x1234, which is unlisted, and
                        // produces "0x11234". A negative input such as -1 is formatted as its
                        // two's-complement bits and gives "0xffffffff".
                        p_strRet = "0x" + p_iItemID.ToString("x");
                            // This is the only place that returns false. Returning here skips the
                            // final return true, so the caller can tell that p_strRet holds a hex
                            // rendering and not a name from the table.
                            return false;
                }
            }
            catch (Exception ex)
            {
                // Both the exception message and its stack trace are written at Fatal level
                // through the static logger shared on PSTReaderManager. The exception is not
                // rethrown, so the caller never sees it and control continues past the catch.
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
            }
            // This is reached after any matched case's break, and also after the catch block logs
            // an exception.
            return true;
        }
    }
}
