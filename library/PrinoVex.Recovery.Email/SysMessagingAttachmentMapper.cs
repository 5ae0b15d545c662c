/*
 * Builds an Attachment from one DataRow whose column names join a property ID and a type code with
 * a comma, such as "3001,001f". The constructor takes the target by ref, replaces it with a new
 * Attachment, resets every field through initialize, then walks the row's columns and copies each
 * non-null value into the matching property. After that loop it applies the hidden-flag override,
 * names embedded items after their subject (cleaned by TrimString), and fills in the display name
 * and extension from the file name. Failures are caught per column and per stage, so a bad value
 * leaves its property at the reset value and the remaining steps still run.
 */
using System;

namespace PrinoVex.Recovery.Email
{
    using System.Text;
    using System.Data;

    using TORTEZA.SysMessagingItems;

    /// <summary>
    /// Holds no fields of its own. The mapped result leaves only through the constructor's ref
    /// parameter, so the mapper instance itself carries nothing useful after construction.
    /// </summary>
    [Serializable]
    public class SysMessagingAttachmentMapper
    {
        /// <summary>
        /// Strips leading control characters by shifting the remaining characters to the front of a
        /// copied array. For example, "\t\nHi" stops with i = 2, moves "Hi" to index 0 and returns
        /// a string of length 2. An all-control string gives i equal to the length, skips the copy
        /// and returns an empty string. Null comes back as null, and trailing control characters
        /// are kept.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string TrimString(string p_strToTrim)
        {
            int i = 0;
            char[] arrayChar = null;
            try
            {
                if (p_strToTrim != null)
                {
                    arrayChar = p_strToTrim.ToCharArray();

                    while (i < arrayChar.Length)
                    {
                        if (!char.IsControl(arrayChar[i]))
                        {
                            break;
                        }
                        i++;
                    }

                    // When every character is a control character, i equals the length and there
                    // is nothing to move, so the copy is skipped.
                    if (i < arrayChar.Length)
                        Array.Copy(arrayChar, i, arrayChar, 0, arrayChar.Length - i);

                    return new string(arrayChar, 0, arrayChar.Length - i);
                }
                return p_strToTrim;
            }
            catch (System.Exception)
            {
                return p_strToTrim;
            }
        }
        /// <summary>
        /// Fills the attachment in a fixed order: reset, per-column mapping, hidden override,
        /// embedded naming, display name fallback, then extension. The fallbacks come last so they
        /// can use a file name set by either the columns or the embedded subject. Any value the
        /// caller passed in through p_objAttach is discarded and replaced.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SysMessagingAttachmentMapper(ref Attachment p_objAttach, DataRow p_attach)
        {
            p_objAttach = new Attachment();
            // Gives every property a known starting value, so any column that is absent, DBNull or
            // fails to parse leaves a predictable default.
            initialize(p_objAttach);
            
            DataColumn col;
            string ColumnName = string.Empty;
            string[] arrayForSplit;
            string strPropertyID;
            string type;
            int count=0;
            System.Exception ex;
            // Each column is handled inside its own try. An exception from a parse or cast affects
            // only that column's property, and the properties already set are kept.
            while (count < p_attach.Table.Columns.Count)
            {
                try
                {
                    col = p_attach.Table.Columns[count];
                    ColumnName = col.ColumnName;
                    arrayForSplit = null;
                    strPropertyID = null;
                    type = null;
                    // DBNull cells are skipped, so their properties keep the values from
                    // initialize.
                    if (p_attach[ColumnName] != System.DBNull.Value)
                    {
                        // Names without a comma leave the property ID null, so no case matches.
                        // This includes "Embedded" and "EmbeddedMessageObj" when they appear
                        // without a type suffix.
                        arrayForSplit = ColumnName.Split(',');
                        // Only the first two comma-separated parts are used, so any further parts
                        // of the name are ignored.
                        if (arrayForSplit != null && arrayForSplit.Length >= 2)
                        {
                            strPropertyID = arrayForSplit[0];
                            type = arrayForSplit[1];
                        }
                        // Some IDs are listed in both lower and upper case because the comparison
                        // is case-sensitive. IDs made only of digits need one spelling.
                        switch (strPropertyID)
                        {
                            case "0e20":
                            case "0E20":
                                //"PR_ATTACH_SIZE":
                                p_objAttach.FileSize = Int32.Parse((string)p_attach[col]);
                                break;

                            case "0e21":
                            case "0E21":
                                //"PR_ATTACH_NUM":
                                p_objAttach.AttachmentNo = Int32.Parse((string)p_attach[col]);
                                break;

                            case "3001":
                                //"PR_DISPLAY_NAME":
                                p_objAttach.DisplayName = (string)p_attach[col];
                                break;

                            case "3007":
                                //"PR_CREATION_TIME":
                                p_objAttach.CreationTime = System.DateTime.Parse((string)p_attach[col]);
                                break;

                            case "3008":
                                p_objAttach.LastModificationTime = System.DateTime.Parse((string)p_attach[col]);
                                break;

                            case "3701":
                                //"PR_ATTACH_DATA_BIN":
                                if (type == "0102")
                                    p_objAttach.IsOLEObject = false;
                                else if (type == "000d")
                                    p_objAttach.IsOLEObject = true;

                                // These two type codes hold the data as a byte array and are
                                // stored as they are.
                                if (type == "0102" || type == "000d")
                                    p_objAttach.AsArray = (byte[])p_attach[col];
                                else if (type == "001f" || type == "001F" || type == "001e" || type == "001E")
                                    p_objAttach.AsArray = Encoding.ASCII.GetBytes((string)p_attach[col]);
                                break;

                            case "3703":
                                //"PR_ATTACH_EXTENSION":
                                p_objAttach.Extension = (string)p_attach[col];
                                break;

                            case "3704":
                                //"PR_ATTACH_FILENAME":
                                p_objAttach.FileName = (string)p_attach[col];
                                break;

                            case "3705":
                                //"PR_ATTACH_METHOD":
                                p_objAttach.Type = Int32.Parse((string)p_attach[col]);
                                break;

                            // The long file name also overwrites the short one. Which name wins
                            // depends on column order, because "3704" can run before or after this
                            // case.
                            case "3707":
                                //"PR_ATTACH_LONG_FILENAME":
                                p_objAttach.FileName = (string)p_attach[col];
                                p_objAttach.FileNameLong = (string)p_attach[col];
                                break;

                            case "370b":
                            case "370B":
                                //"PR_RENDERING_POSITION":
                                p_objAttach.Position = Int32.Parse((string)p_attach[col]);
                                break;

                            case "370d":
                            case "370D":
                                //"PR_ATTACH_LONG_PATHNAME":
                                p_objAttach.PathNameLong = (string)p_attach[col];
                                break;

                            case "370e":
                            case "370E":
                                p_objAttach.MIMEEncoding = (string)p_attach[col];
                                break;

                            case "370f":
                            case "370F":
                                //"PR_ATTACH_ADDITIONAL_INFO":
                                p_objAttach.AdditionalInfo = (byte[])p_attach[col];
                                break;

                            case "3710":
                                //"PR_ATTACH_MIME_SEQUENCE":
                                p_objAttach.MIMESeq = Int32.Parse((string)p_attach[col]);
                                break;

                            case "3711":
                                //"PR_ATTACH_CONTENT_BASE":
                                p_objAttach.ContentBase = (string)p_attach[col];
                                break;

                            case "3712":
                                //"PR_ATTACH_CONTENT_ID":
                                p_objAttach.ContentID = (string)p_attach[col];
                                break;

                            case "3713":
                                //"PR_ATTACH_CONTENT_LOCATION":
                                p_objAttach.ContentLocation = (string)p_attach[col];
                                break;

                            case "3714":
                                // Any nonzero number counts as true, so "0" gives false and "2"
                                // gives true.
                                p_objAttach.Hidden = (Int32.Parse((string)p_attach[col]) == 0 ? false : true);
                                break;

                            case "7ffa":
                            case "7FFA":
                                // "PR_ATTACHMENT_LINKID":
                                p_objAttach.AttachmentLinkID = Int32.Parse((string)p_attach[col]);
                                break;

                            case "7ffb":
                            case "7FFB":
                                //"PR_EXCEPTION_STARTTIME":
                                p_objAttach.ExceptionStartTime = DateTime.Parse((string)p_attach[col]);
                                break;

                            case "7ffc":
                            case "7FFC":
                                //"PR_EXCEPTION_ENDTIME":
                                p_objAttach.ExceptionEndTime = DateTime.Parse((string)p_attach[col]);
                                break;

                            case "7ffd":
                            case "7FFD":
                                //"PR_ATTACHMENT_FLAGS":
                                p_objAttach.Flags = long.Parse((string)p_attach[col]);
                                break;

                            case "7fff":
                            case "7FFF":
                                //"PR_ATTACHMENT_CONTACTPHOTO":
                                p_objAttach.AttachmentContactPhoto = (Int32.Parse((string)p_attach[col]) == 0 ? false : true);
                                break;

                            case "Embedded":
                                //"Embedded":
                                p_objAttach.IsEmbedded = ((bool)p_attach[col] ? true : false);
                                break;

                            case "EmbeddedMessageType":
                                // Unboxing with (int) works only if the cell holds exactly an int.
                                // A long or a string throws, which leaves the type at 0, and then
                                // the embedded naming below does nothing.
                                p_objAttach.EmbeddedMessageType = (int)p_attach[col];
                                break;

                            case "EmbeddedMessageObj":
                                //"EmbeddedMessageObj":
                                p_objAttach.EmbeddedMessage = p_attach[col];
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (System.Exception exx)
                {
                    ex = exx;
                }

                // The counter moves forward outside the try, so a column that throws cannot make
                // the loop repeat it.
                count++;
            }

            try
            {
                string strKey = "7ffe,000b";
                // This is checked after the column loop, so it overrides any value set by "3714".
                // The lowercase key is tried first, then the uppercase key.
                if (p_attach.Table.Columns.Contains(strKey) && p_attach[strKey] != System.DBNull.Value)
                {
                    p_objAttach.Hidden = (Int32.Parse((string)p_attach[strKey]) == 0 ? false : true);
                }
                else
                {
                    strKey = "7FFE,000B";
                    if (p_attach.Table.Columns.Contains(strKey) && p_attach[strKey] != System.DBNull.Value)
                    {
                        p_objAttach.Hidden = (Int32.Parse((string)p_attach[strKey]) == 0 ? false : true);
                    }
                }

                // strPropertyID is reused here to hold the full column name of the embedded item
                // object.
                strPropertyID = (string)"EmbeddedMessageObj,object";
                // Embedded items are named from their subject. When the subject is empty the name
                // is "Untitled". Only mail gets a ".msg" extension.
                switch (p_objAttach.EmbeddedMessageType)
                {
                    case 4: //mail
                        Mail oMail;
                        // The cast runs before the Contains check, so a missing column throws to
                        // the catch below and the file name is left unset.
                        oMail = (Mail)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oMail.Subject))
                                p_objAttach.FileName = TrimString(oMail.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        p_objAttach.Extension = ".msg";
                        break;

                    // Contact, appointment, note, task and journal items follow the mail pattern
                    // but set no extension. The extension step at the end then takes it from the
                    // subject-based name, so a subject "Q3.review" gives ".review".
                    case 1: //contact
                        ContactItem oContact;
                        oContact = (ContactItem)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oContact.Subject))
                                p_objAttach.FileName = TrimString(oContact.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        break;

                    case 2: //appointment
                        AppointmentItem oAppointment;
                        oAppointment = (AppointmentItem)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oAppointment.Subject))
                                p_objAttach.FileName = TrimString(oAppointment.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        break;

                    case 5: //note
                        NoteItem oNote;
                        oNote = (NoteItem)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oNote.Subject))
                                p_objAttach.FileName = TrimString(oNote.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        break;

                    case 6: // task
                        TaskItem oTask;
                        oTask = (TaskItem)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oTask.Subject))
                                p_objAttach.FileName = TrimString(oTask.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        break;
                    case 13: //journal
                        JournalItem oJournal;
                        oJournal = (JournalItem)p_attach[strPropertyID];
                        if (p_attach.Table.Columns.Contains(strPropertyID))
                        {
                            if (!string.IsNullOrEmpty(oJournal.Subject))
                                p_objAttach.FileName = TrimString(oJournal.Subject);
                            else
                                p_objAttach.FileName = "Untitled";
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception exx)
            {
                // An exception here stops the hidden override or the embedded naming at that
                // point, but the display name and extension fallbacks below still run.
                ex = exx;
            }

            // The display name falls back to the file name.
            if (string.IsNullOrEmpty(p_objAttach.DisplayName) && !string.IsNullOrEmpty(p_objAttach.FileName))
                p_objAttach.DisplayName = p_objAttach.FileName;

            // Without a stored extension, it is taken from the last "." onward, for example
            // "report.v2.pdf" gives ".pdf".
            if (string.IsNullOrEmpty(p_objAttach.Extension))
            {
                Int32 i = -1;
                // The assignment inside the condition captures the index of the last dot. A name
                // with no dot, such as "README", leaves Extension null, and "archive." gives ".".
                if (!string.IsNullOrEmpty(p_objAttach.FileName) && -1 != (i = p_objAttach.FileName.LastIndexOf(".")))
                {
                    p_objAttach.Extension = p_objAttach.FileName.Substring(i);
                }
            }
        }

        /// <summary>
        /// Sets every property to a default: 0 or false for numbers and flags, null for strings and
        /// byte arrays, and DateTime.MinValue for times. Later code treats null or empty strings as
        /// unset, so the display name and extension fallbacks depend on these nulls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void initialize(Attachment p_objAttach)
        {
            p_objAttach.IsEmbedded = false;
            p_objAttach.EmbeddedMessage = null;
            p_objAttach.FileSize = 0;
            p_objAttach.Position = 0;
            p_objAttach.Type = 0;
            p_objAttach.AttachmentNo = 0;
            p_objAttach.MIMESeq = 0;
            p_objAttach.AttachmentLinkID = 0;
            p_objAttach.Flags = 0;
            p_objAttach.Hidden = false;
            p_objAttach.AttachmentContactPhoto = false;
            p_objAttach.IsOLEObject = false;

            p_objAttach.AsArray = null;
            p_objAttach.AdditionalInfo = null;
            p_objAttach.DisplayName = null;
            p_objAttach.FileName = null;
            p_objAttach.FileNameLong = null;
            p_objAttach.MIMEEncoding = null;
            p_objAttach.PathName = null;
            p_objAttach.PathNameLong = null;
            p_objAttach.ContentID = null;
            p_objAttach.ContentBase = null;
            p_objAttach.ContentLocation = null;
            p_objAttach.Extension = null;
            // DateTime.MinValue marks a time that no column supplied, because a DateTime field
            // cannot be null.
            p_objAttach.CreationTime = DateTime.MinValue;
            p_objAttach.LastModificationTime = DateTime.MinValue;
            p_objAttach.ExceptionEndTime = DateTime.MinValue;
            p_objAttach.ExceptionStartTime = DateTime.MinValue;
        }

    }
}
