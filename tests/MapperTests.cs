/*
 * Builds one-row DataTables that stand in for recovered items. They pass through
 * SysItemMapperParams, with optional attachment and recipient tables, to the mail, contact,
 * appointment, journal and note mappers. Each mapper's constructor does the work and fills the
 * matching object on the params, which the tests then read. The cases cover subject cleanup,
 * joining recipient names to addresses, falling back to the header for the sender, body format,
 * code pages, a non-Gregorian culture, and columns that fail to convert.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using PrinoVex.Recovery.Email;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>Recovered rows through the mail mapper, as Folder.GetItem passes them for a factory reader.</summary>
    public class MapperTests
    {
        /// <summary>
        /// Each column is typed by its value, so a string gives a string column and a byte array a
        /// byte[] column. A null value would throw at GetType.
        /// </summary>
        private static DataRow Row(params (string Name, object Value)[] p_cols)
        {
            DataTable objTbl = new DataTable();
            foreach (var col in p_cols)
                objTbl.Columns.Add(col.Name, col.Value.GetType());
            DataRow objRow = objTbl.NewRow();
            foreach (var col in p_cols)
                objRow[col.Name] = col.Value;
            // The row is added to its table so that callers can take .Table as a recipient or
            // attachment table, and can add more rows to it.
            objTbl.Rows.Add(objRow);
            return objRow;
        }

        [Fact]
        public void MailRowWithRecipientsAndAttachmentMapsToMail()
        {
            // All values are strings, even size, flags and date, so the mapper converts them. The
            // two leading control characters in the subject are removed, as the assertion on the
            // subject expects.
            DataRow objRow = Row(("IPM Class", "IPM.Note"), ("Email Subject", "\u0001\u0004RE: Gas report"),
                ("Second Sender Structure Name", "Jeff Dasovich"), ("Second Sender Address", "jeff.dasovich@enron.com"),
                ("Sent To Address", "Sara Shackleton"), ("Submit date", "2001-05-14 16:39:00"),
                ("Message Size", "2048"), ("Flags", "1"));
            // Columns are named by MAPI property id in hex: 3001 display name, 3002 address type,
            // 3003 address and 5FFD recipient flags. The display name in To is joined with 3003 to
            // give "name <address>;".
            DataTable objRecipients = Row(("3001", "Sara Shackleton"), ("3002", "SMTP"),
                ("3003", "sara.shackleton@enron.com"), ("5FFD", "1")).Table;
            byte[] arrData = { 0x68, 0x65, 0x6c, 0x6c, 0x6f };
            // Attachment columns are "property,type": long file name as a Unicode string (001F),
            // data as binary (0102) and size as a 32-bit integer (0003). The extension comes from
            // the file name, and the ID becomes the attachment id text.
            DataTable objAttachments = Row(("3707,001f", "report.txt"), ("3701,0102", arrData),
                ("0e20,0003", "5"), ("ID", 0x8025L)).Table;

            SysItemMapperParams objParams = new SysItemMapperParams(objRow, objAttachments, objRecipients);
            // The mapper object itself is discarded, because its result lands in objParams.
            new SysMessagingMailMapper(objParams);
            Mail objMail = objParams.m_objMail;

            Assert.Equal("RE: Gas report", objMail.Subject);
            Assert.Equal("Jeff Dasovich <jeff.dasovich@enron.com>", objMail.SenderEmailAddress);
            Assert.Equal("Sara Shackleton <sara.shackleton@enron.com>;", objMail.To);
            Assert.Equal(new DateTime(2001, 5, 14, 16, 39, 0), objMail.SentOn);
            Assert.Equal(2048, objMail.Size);
            Assert.False(objMail.UnRead);
            Assert.Equal(IPMClassType.IPM_NOTE, objMail.m_objIPMClassType);
            // Only the form of the hash is checked, 32 uppercase hex digits, not its value.
            Assert.Matches("^[0-9A-F]{32}$", objMail.MD5);
            DistListEntry objRecipient = Assert.IsType<DistListEntry>(Assert.Single(objMail.Recipients));
            Assert.Equal("sara.shackleton@enron.com", objRecipient.EmailID);
            Attachment objAttach = Assert.IsType<Attachment>(Assert.Single(objMail.Attachments));
            Assert.Equal("report.txt", objAttach.FileName);
            Assert.Equal(".txt", objAttach.Extension);
            Assert.Equal(5, objAttach.FileSize);
            Assert.Equal(arrData, objAttach.AsArray);
            Assert.Equal(0x8025L.ToString(), objAttach.Attachment_ID.m_strAttachmentID);
        }

        [Fact]
        public void MailWithoutBodyFormatOrSenderName()
        {
            // The body format follows the body that is present; an address with no name is kept.
            SysItemMapperParams objParams = new SysItemMapperParams(Row(("Plain Text Email Body", "hello"),
                ("Second Sender Address", "ann@example.com")), null, null);
            // Only a plain-text body is present, which gives body format 1.
            new SysMessagingMailMapper(objParams);
            Assert.Equal(1, objParams.m_objMail.BodyFormat);
            Assert.Equal("ann@example.com", objParams.m_objMail.SenderEmailAddress);

            // With no sender in the row, the header's From line gives it, also as the last line.
            objParams = new SysItemMapperParams(Row(("Email Header", "Received: by x\r\nFrom: bob@example.com")), null, null);
            // The header is split into lines and the From line is found even with no line break
            // after it.
            new SysMessagingMailMapper(objParams);
            Assert.Equal("bob@example.com", objParams.m_objMail.SenderEmailAddress);
        }

        [Fact]
        public void AttachmentIsMappedUnderACultureWithAnotherCalendar()
        {
            CultureInfo objCulture = CultureInfo.CurrentCulture;
            // ar-SA uses a non-Gregorian calendar by default, so culture-sensitive formatting
            // differs. The finally block restores the culture for the other tests on this thread.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            try
            {
                DataTable objAttachments = Row(("3707,001f", "report.txt"), ("3701,0102", new byte[] { 1 }), ("ID", 0x8025L)).Table;
                SysItemMapperParams objParams = new SysItemMapperParams(Row(("Email Subject", "Budget")), objAttachments, null);
                new SysMessagingMailMapper(objParams);
                Assert.Equal("report.txt", Assert.IsType<Attachment>(Assert.Single(objParams.m_objMail.Attachments)).FileName);
            }
            finally
            {
                CultureInfo.CurrentCulture = objCulture;
            }
        }

        [Fact]
        public void ContactServerAndAttendeesKeepEveryName()
        {
            // The server name is the host part of the callto URL.
            SysItemMapperParams objParams = new SysItemMapperParams(Row(("Contact Conf Server Names", "callto://callserver/me")), null, null);
            new SysMessagingContactMapper(objParams);
            Assert.Equal("callserver", objParams.m_objContact.NetMeetingServer);

            // The organizer is a recipient with flag 2; the others of To are the attendees.
            DataTable objRecipients = Row(("3001", "Bob"), ("5FFD", "1")).Table;
            // Values go in by column order, so "Org" gets flags 3, which has the 2 bit set, while
            // "Bob" has 1.
            objRecipients.Rows.Add("Org", "3");
            objParams = new SysItemMapperParams(Row(("Sent To Address", "Bob;Org;Carl")), null, objRecipients);
            new SysAppointmentMapper(objParams);
            Assert.Equal("Org", objParams.m_objCalendar.Organizer);
            // The organizer is dropped from the To list, and the others keep their order.
            Assert.Equal("Bob;Carl", objParams.m_objCalendar.RequiredAttendees);
        }

        [Fact]
        public void HtmlBodyIsReadWithItsCodePage()
        {
            // Code page 65001 is UTF-8, so the multibyte é and € decode correctly. A fresh params
            // object is used for each mapper because it holds one result.
            DataRow objRow = Row(("HTML Email Body", Encoding.UTF8.GetBytes("<p>café €</p>")), ("Internet Code Page", "65001"));
            SysItemMapperParams objParams = new SysItemMapperParams(objRow, null, null);
            new SysMessagingJournalMapper(objParams);
            Assert.Equal("<p>café €</p>", objParams.m_objJournal.HTMLBody);
            objParams = new SysItemMapperParams(objRow, null, null);
            new SysMessagingNoteMapper(objParams);
            Assert.Equal("<p>café €</p>", objParams.m_objNote.HTMLBody);
        }

        [Fact]
        public void ColumnThatFailsToConvertIsSkipped()
        {
            DataRow objRow = Row(("Submit date", "not a date"), ("Email Subject", "Budget"), ("Message Size", "10"));

            SysItemMapperParams objParams = new SysItemMapperParams(objRow, null, null);
            new SysMessagingMailMapper(objParams);

            // The failed date leaves SentOn at its default, while the columns after it still map.
            Assert.Equal(DateTime.MinValue, objParams.m_objMail.SentOn);
            Assert.Equal("Budget", objParams.m_objMail.Subject);
            Assert.Equal(10, objParams.m_objMail.Size);
        }
    }
}
