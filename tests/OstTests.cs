using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The three 4K-page OSTs read as the host reads them: PSTReader2013 in reader-instance mode,
    /// fast scan, every item through Folder.GetItem and the mappers (ORACLE.md sections 5 to 7).
    /// </summary>
    public class OstTests
    {
        /// <summary>
        /// Prefix of every mail folder's absolute path. Counts strips it and Items adds it back, so
        /// the tests name folders relative to the IPM subtree.
        /// </summary>
        private const string Ipm = @"IPMRoot\Root - Mailbox\IPM_SUBTREE\";

        /// <summary>Every folder by its path, with the items GetItem gives for it.</summary>
        internal static Dictionary<string, List<object>> Read(string p_strPath, bool p_bRecoverDeletedItems)
        {
            PSTReader2013 objReader = Readers.Instance<PSTReader2013>(Path.GetTempPath());
            Assert.True(objReader.Open(p_strPath, false, p_bRecoverDeletedItems));
            Dictionary<string, List<object>> objFolders = new Dictionary<string, List<object>>();
            foreach (Folder objFolder in objReader.GetAllFolders())
            {
                // Each folder must also be found by its own path, and as the same instance, so no
                // two folders may share an absolute path.
                Assert.True(objReader.GetFolderByFolderPath(out Folder objFound, objFolder.AbsolutePath), objFolder.AbsolutePath);
                Assert.Same(objFolder, objFound);
                List<object> arrItems = new List<object>();
                // Indexes run up to TotalRecoverableEmails, but an item whose GetItem fails is
                // left out. A list can therefore be shorter than that count, which
                // BlockThatFailsToInflateGivesNoItem depends on.
                for (int i = 0; i < objFolder.TotalRecoverableEmails; i++)
                {
                    object objItem;
                    int iType = 0;
                    if (objFolder.GetItem(i, out objItem, ref iType, new AttachFilterOptions()))
                        arrItems.Add(objItem);
                }
                // Add throws on a repeated path, which checks a second time that paths are unique.
                objFolders.Add(objFolder.AbsolutePath, arrItems);
            }
            // The items are read before Close and kept in the lists, and the tests use them after
            // the reader is closed.
            objReader.Close();
            return objFolders;
        }

        /// <summary>The folders that hold items, below the IPM subtree, with their item counts.</summary>
        internal static Dictionary<string, int> Counts(Dictionary<string, List<object>> p_objFolders)
        {
            // Empty folders are dropped, so a folder missing from the expected counts has lost all
            // its items. The prefix is removed wherever it occurs in the key, and paths outside
            // the subtree keep their full form.
            return p_objFolders.Where(f => f.Value.Count > 0).ToDictionary(f => f.Key.Replace(Ipm, ""), f => f.Value.Count);
        }

        /// <summary>
        /// Every item in the folder must be a T, or Cast throws. Folders that mix item kinds, such
        /// as Contacts and MeContact, are indexed directly instead. An unknown folder name throws
        /// KeyNotFoundException.
        /// </summary>
        internal static List<T> Items<T>(Dictionary<string, List<object>> p_objFolders, string p_strFolder)
        {
            return p_objFolders[Ipm + p_strFolder].Cast<T>().ToList();
        }

        /// <summary>An attachment as name, PR_ATTACH_SIZE, data length and md5 of the data.</summary>
        private static string Att(object p_objAttachment)
        {
            Attachment objAtt = (Attachment)p_objAttachment;
            // FileSize is the PR_ATTACH_SIZE property and need not equal the data length, so both
            // are compared. For example, the PDF in these samples reports 87379 but has 87069
            // bytes of data.
            return objAtt.FileName + " " + objAtt.FileSize + " " + objAtt.AsArray.Length + " " + Convert.ToHexString(MD5.HashData(objAtt.AsArray)).ToLowerInvariant();
        }

        private static string Mail(Mail p_objMail)
        {
            // A missing HTML body or attachment list counts as 0, as in "IPM.Note 1312 0".
            return p_objMail.IPMClass + " " + (p_objMail.ByteArrHtmlBody?.Length ?? 0) + " " + (p_objMail.Attachments?.Count ?? 0);
        }

        private static string Appointment(AppointmentItem p_objApp)
        {
            // The "u" format appends Z but does not convert, so these strings hold Start and End
            // exactly as the reader returns them. The recurrence type is shown only for recurring
            // items, and "-" otherwise.
            return p_objApp.Subject + "|" + p_objApp.Start.ToString("u") + "|" + p_objApp.End.ToString("u") + "|" + p_objApp.AllDayEvent
                + "|" + p_objApp.BusyStatus + "|" + (p_objApp.IsRecurring ? p_objApp.RecurrenceType.ToString() : "-") + "|" + p_objApp.Location;
        }

        private static void Holidays(List<AppointmentItem> p_arrItems, int p_iCount, int p_iRecurring, string p_strFirst, string p_strLast)
        {
            Assert.Equal(p_iCount, p_arrItems.Count);
            // Every holiday must be an all-day, free-time item located in "United States".
            Assert.All(p_arrItems, a => Assert.True(a.AllDayEvent && "United States" == a.Location && olBusyStatus.olFree == a.BusyStatus));
            Assert.Equal(p_iRecurring, p_arrItems.Count(a => a.IsRecurring));
            // First and last follow the folder's item order, not date order: this sample lists a
            // 2026 holiday first and a 2012 one last.
            Assert.Equal(p_strFirst, p_arrItems.First().Subject + " " + p_arrItems.First().Start.ToString("u"));
            Assert.Equal(p_strLast, p_arrItems.Last().Subject + " " + p_arrItems.Last().Start.ToString("u"));
        }

        [Fact]
        public void PstExtractorTestOst()
        {
            // Deleted-item recovery is off, so only live items are read.
            var objFolders = Read(Samples.Get("pstextractortest@outlook.com.ost"), false);

            // 57 folders, of which the 6 search folders have no folder node of their own kind.
            Assert.Equal(51, objFolders.Count);
            Assert.Equal(new Dictionary<string, int> { { "Deleted Items", 1 }, { "Inbox", 10 }, { "Sent Items", 2 }, { "Calendar", 9 },
                { @"Calendar\United States holidays", 160 }, { "Sync Issues", 1 } }, Counts(objFolders));

            // Mails and meeting messages: class, HTML body bytes, attachments.
            List<Mail> arrInbox = Items<Mail>(objFolders, "Inbox");
            // Each entry is class, HTML body length and attachment count, in the folder's item
            // order. For example, the second mail has 16025 HTML bytes and 11 attachments.
            Assert.Equal(new[] { "IPM.Note 52425 0", "IPM.Note 16025 11", "IPM.Note 1312 0", "IPM.Note 1310 1", "IPM.Note 1310 1", "IPM.Note 1310 1",
                "IPM.Note 1310 3", "IPM.Schedule.Meeting.Request 8093 1", "IPM.Schedule.Meeting.Request 9381 3", "IPM.Schedule.Meeting.Resp.Pos 7259 1" },
                arrInbox.Select(Mail));
            Assert.Equal("text, jpg, pdf attachments", arrInbox[6].Subject);
            Assert.Equal("Ed", arrInbox[6].SenderName);
            Assert.StartsWith("<html", arrInbox[6].HTMLBody);
            Assert.Equal(new[] { "Clinometer Usage.pdf 87379 87069 2387f89cb08cd1b2b9297c60d95928cc",
                "primoz-roglic-of-slovenia-and-team-jumbo-visma-red-leader-news-photo-1628610563.jpg 80214 79653 176b924aac03816d0a478534a33a55d7",
                "text.txt 262 18 fc4357358a1355a7005f719edfd64169" }, arrInbox[6].Attachments.Cast<object>().Select(Att));
            // The third of that mail's 11 attachments.
            Assert.Equal("devices.png 94355 94183 b3fa480079d37d3f29777b84b06f01f6", Att(arrInbox[1].Attachments[2]));
            Assert.Equal(new[] { "IPM.Schedule.Meeting.Resp.Pos 183 0", "IPM.Schedule.Meeting.Request 1874 3" }, Items<Mail>(objFolders, "Sent Items").Select(Mail));
            Mail objDeleted = Items<Mail>(objFolders, "Deleted Items").Single();
            Assert.Equal("IPM.Schedule.Meeting.Request 9363 1", Mail(objDeleted));
            Assert.Equal("invite.ics 1702 1436 1cee0bb9778f6df26ff3a701c8117fe4", Att(objDeleted.Attachments[0]));
            // The sync log has only a compressed RTF body.
            Mail objLog = Items<Mail>(objFolders, "Sync Issues").Single();
            Assert.Equal("Synchronization Log: ", objLog.Subject);
            Assert.StartsWith(@"{\rtf1", objLog.RTFBody);

            Assert.Equal(new[] {
                "repeats every monday for 10 weeks|2021-08-09 17:00:00Z|2021-08-09 18:00:00Z|False|olBusy|olRecursWeekly|",
                "repeats for 3 days|2021-08-10 19:00:00Z|2021-08-10 19:30:00Z|False|olBusy|olRecursDaily|",
                "just a regular meeting|2021-08-13 21:00:00Z|2021-08-13 21:30:00Z|False|olBusy|-|",
                "Occurs every August 13 effective 8/13/2021 from 10:00 AM to 10:30 AM|2021-08-13 17:00:00Z|2021-08-13 17:30:00Z|False|olBusy|olRecursYearly|",
                "meeting from Ed|2021-08-13 22:00:00Z|2021-08-13 22:30:00Z|False|olBusy|-|",
                "unanswered meeting|2021-08-14 00:00:00Z|2021-08-15 00:00:00Z|True|olFree|-|",
                "all day event for 3 days|2021-08-15 07:00:00Z|2021-08-18 07:00:00Z|True|olFree|-|",
                "meeting with attachments|2021-08-17 00:00:00Z|2021-08-18 00:00:00Z|True|olFree|-|",
                "meeting with attachments (jpg, pdf, text)|2021-08-24 17:00:00Z|2021-08-24 18:00:00Z|False|olBusy|-|home office" },
                Items<AppointmentItem>(objFolders, "Calendar").Select(Appointment));
            // 160 holidays, 13 of them recurring.
            Holidays(Items<AppointmentItem>(objFolders, @"Calendar\United States holidays"), 160, 13,
                "Day After Thanksgiving Day 2026-11-27 07:00:00Z", "New Year's Day 2012-01-01 07:00:00Z");
        }

        [Fact]
        public void PstExtractorTestPdfOst()
        {
            var objFolders = Read(Samples.Get("pstextractortestpdf@outlook.com.ost"), false);

            // 53 folders less 3 search folders.
            Assert.Equal(50, objFolders.Count);
            Assert.Equal(new Dictionary<string, int> { { "Inbox", 2 }, { @"Calendar\United States holidays", 160 } }, Counts(objFolders));
            List<Mail> arrInbox = Items<Mail>(objFolders, "Inbox");
            Assert.Equal(new[] { "IPM.Note 1310 1", "IPM.Note 16025 11" }, arrInbox.Select(Mail));
            Assert.Equal("single PDF", arrInbox[0].Subject);
            Assert.Equal("Clinometer Usage.pdf 87379 87069 2387f89cb08cd1b2b9297c60d95928cc", Att(arrInbox[0].Attachments[0]));
            Holidays(Items<AppointmentItem>(objFolders, @"Calendar\United States holidays"), 160, 13,
                "Day After Thanksgiving Day 2026-11-27 07:00:00Z", "New Year's Day 2012-01-01 07:00:00Z");
        }

        [Fact]
        public void MtnmanOst()
        {
            var objFolders = Read(Samples.Get("mtnman1965@outlook.com.ost"), false);

            // 60 folders less 6 search folders; only the live items (the Inbox once held 26 nodes,
            // the Tasks folder 5).
            Assert.Equal(54, objFolders.Count);
            Assert.Equal(new Dictionary<string, int> { { "Deleted Items", 1 }, { "Inbox", 5 }, { "Sent Items", 2 }, { "MeContact", 2 },
                { "Skype Contacts", 1 }, { "PersonMetadata", 14 }, { "Contacts", 3 }, { @"Contacts\Recipient Cache", 11 }, { "Calendar", 2 },
                { @"Calendar\United States holidays", 168 }, { "Journal", 1 }, { "Notes", 1 }, { "Tasks", 2 }, { "Sync Issues", 1 } }, Counts(objFolders));

            List<Mail> arrInbox = Items<Mail>(objFolders, "Inbox");
            // Subjects in folder order. The last three carry one attachment each, which Skip(2)
            // selects below.
            Assert.Equal(new[] { "Re: test", "test", "word attachment", "excel attachment", "never gonna give you up" }, arrInbox.Select(m => m.Subject));
            Assert.Equal(new[] { "OBA_2760.doc 54044 53760 4ff0483aac3aec2cf405fad22ed5bae3", "RedRockA.xls 31016 30720 56bfda74f8d080d7454187452a480bae",
                "rickroll.jpg 5020 4796 26870f661de41fe08f0344d76dacc4f8" }, arrInbox.Skip(2).Select(m => Att(m.Attachments[0])));
            Mail objAgenda = Items<Mail>(objFolders, "Deleted Items").Single();
            // An agenda note with 5 attachments; index 4 is the last of them.
            Assert.Equal("IPM.Note.Agenda 14184 5", Mail(objAgenda));
            Assert.Equal("defaultCalendar.png 29876 29663 30fe6f33b243902b9cd4c55b29fe2d61", Att(objAgenda.Attachments[4]));
            List<Mail> arrSent = Items<Mail>(objFolders, "Sent Items");
            Assert.Equal(new[] { "hey!", "hey man" }, arrSent.Select(m => m.Subject));
            Assert.Equal(1633, arrSent[0].ByteArrHtmlBody.Length);
            Assert.StartsWith(@"{\rtf1", arrSent[1].RTFBody);

            // Contacts and the distribution list.
            List<object> arrContacts = objFolders[Ipm + "Contacts"];
            ContactItem objEd = (ContactItem)arrContacts[0];
            Assert.Equal("Ed Pfromer|Ed|Pfromer|Pfromer, Ed|epfromer@gmail.com|Klonzo, LLC|President|(720) 666-9776|300 Edison Place|Superior|CO|80027|United States of America",
                string.Join("|", objEd.FullName, objEd.FirstName, objEd.LastName, objEd.FileAs, objEd.Email1Address, objEd.CompanyName, objEd.JobTitle,
                    objEd.BusinessTelephoneNumber, objEd.BusinessAddressStreet, objEd.BusinessAddressCity, objEd.BusinessAddressState,
                    objEd.BusinessAddressPostalCode, objEd.BusinessAddressCountry));
            // The same image has 4796 data bytes in both places but reports 5020 as a mail
            // attachment and 8447 here. The property size depends on the item, not on the data.
            Assert.Equal(new[] { "rickroll.jpg 8447 4796 26870f661de41fe08f0344d76dacc4f8", "ContactPicture.jpg 14055 10404 dd55f8a41e53682313fb520b06e045c3" },
                objEd.Attachments.Cast<object>().Select(Att));
            ContactItem objKyle = (ContactItem)arrContacts[1];
            Assert.Equal("Kyle Pfromer|kpfromer2@gmail.com|Klonzo, LLC|Softare Engineer", string.Join("|", objKyle.FullName, objKyle.Email1Address, objKyle.CompanyName, objKyle.JobTitle));
            DistListItem objStaff = (DistListItem)arrContacts[2];
            Assert.Equal("Staff", objStaff.DLName);
            Assert.Equal(2, objStaff.MemberCount);
            Assert.Equal(new[] { "Ed Pfromer (epfromer@gmail.com) epfromer@gmail.com", "Kyle Pfromer (kpfromer2@gmail.com) kpfromer2@gmail.com" },
                objStaff.Members.Cast<DistListEntry>().Select(m => m.Name + " " + m.EmailID));
            // MeContact holds a contact and a mail of class IPM.Network, so it too is read from
            // the raw list.
            ContactItem objMe = (ContactItem)objFolders[Ipm + "MeContact"][0];
            Assert.Equal("Mountain Man|Man, Mountain|live:mtnman1965", string.Join("|", objMe.FullName, objMe.FileAs, objMe.NickName));
            Assert.Equal("IPM.Network", ((Mail)objFolders[Ipm + "MeContact"][1]).IPMClass);
            Assert.Equal("echo123", Items<ContactItem>(objFolders, "Skype Contacts").Single().NickName);
            Assert.Equal(14, Items<Mail>(objFolders, "PersonMetadata").Count(m => "IPM.AbchPerson" == m.IPMClass));
            // Where keeps indexes 0 and 10, the first and last of the 11 recipient-cache contacts.
            Assert.Equal("Git104@noreply.github.com epfromer@gmail.com", string.Join(" ", Items<ContactItem>(objFolders, @"Contacts\Recipient Cache")
                .Select(c => c.Email1Address).Where((c, i) => 0 == i || 10 == i)));

            // Appointments, tasks, the sticky note and the journal entry.
            List<AppointmentItem> arrCalendar = Items<AppointmentItem>(objFolders, "Calendar");
            Assert.Equal(new[] { "get lunch|2018-03-04 19:00:00Z|2018-03-04 20:00:00Z|False|olBusy|-|",
                "workout|2018-03-05 17:00:00Z|2018-03-05 18:00:00Z|False|olBusy|olRecursDaily|" }, arrCalendar.Select(Appointment));
            Assert.Equal("every day from 10:00 AM to 11:00 AM", arrCalendar[1].RecurrenceString);
            // 168 holidays, 10 recurring; in this sample the folder order starts with a 2022 date
            // and ends with a 2023 one.
            Holidays(Items<AppointmentItem>(objFolders, @"Calendar\United States holidays"), 168, 10,
                "Christmas Holiday (Observed) 2022-12-26 07:00:00Z", "Tax Day 2023-04-17 06:00:00Z");
            // Subject, status, percent complete, start, due, owner, importance and attachment
            // count; a null attachment list counts as 0.
            Assert.Equal(new[] { "basic task|NotStarted|0|2018-03-06|2018-03-06|Mountain Man|1|0", "fully loaded task|Inprogress|75|2018-04-01|2018-04-01|Mountain Man|2|1" },
                Items<TaskItem>(objFolders, "Tasks").Select(t => string.Join("|", t.Subject, t.Status, t.PercentComplete, t.StartDate.ToString("yyyy-MM-dd"),
                    t.DueDate.ToString("yyyy-MM-dd"), t.Owner, t.Importance, t.Attachments?.Count ?? 0)));
            NoteItem objNote = Items<NoteItem>(objFolders, "Notes").Single();
            Assert.Equal("a pretty yellow sticky note|3|200|166", string.Join("|", objNote.Subject, objNote.Color, objNote.Width, objNote.Height));
            Assert.StartsWith(@"{\rtf1", objNote.RTFBody);
            JournalItem objJournal = Items<JournalItem>(objFolders, "Journal").Single();
            Assert.Equal("called Ed|Phone Call|2018-03-06 21:09:00Z|2018-03-06 21:09:00Z", string.Join("|", objJournal.Subject, objJournal.Type,
                objJournal.Start.ToString("u"), objJournal.End.ToString("u")));
        }

        [Fact]
        public void BlockThatFailsToInflateGivesNoItem()
        {
            // A copy of mtnman's OST whose "get lunch" appointment (node 0x201E04) has its deflated
            // data block, at 0xB3800, damaged after the zlib header.
            string strCopy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ost");
            // The sample is copied so the damage never reaches the shared file; finally removes
            // the copy even when an assertion fails.
            File.Copy(Samples.Get("mtnman1965@outlook.com.ost"), strCopy);
            try
            {
                // The using block closes the stream before the reader opens the file, so the
                // reader sees the damaged bytes and no second handle stays open.
                using (FileStream objFile = new FileStream(strCopy, FileMode.Open, FileAccess.ReadWrite))
                {
                    byte[] arrHeader = new byte[2];
                    objFile.Position = 0xB3800;
                    objFile.ReadExactly(arrHeader);
                    // The two bytes at the offset must still be the zlib header. If the sample
                    // ever changes, the test fails here instead of overwriting unrelated data.
                    Assert.Equal(new byte[] { 0x78, 0x9C }, arrHeader);
                    objFile.Position = 0xB3800 + 40;
                    // 200 bytes of 0xFF starting 40 bytes in leave the header intact, so inflation
                    // begins and then fails inside the stream.
                    objFile.Write(Enumerable.Repeat((byte)0xFF, 200).ToArray());
                }

                PSTReader2013 objReader = Readers.Instance<PSTReader2013>(Path.GetTempPath());
                Assert.True(objReader.Open(strCopy, false, false));
                Folder objCalendar = objReader.GetAllFolders().Single(f => Ipm + "Calendar" == f.AbsolutePath);
                // The damaged item is still counted; only GetItem reports the failure.
                Assert.Equal(2, objCalendar.TotalRecoverableEmails);
                object objItem;
                int iType = 0;
                Assert.False(objCalendar.GetItem(0, out objItem, ref iType, new AttachFilterOptions()));
                // The failure stays with its own item, and the next one reads normally.
                Assert.True(objCalendar.GetItem(1, out objItem, ref iType, new AttachFilterOptions()));
                Assert.Equal("workout", ((AppointmentItem)objItem).Subject);
                objReader.Close();
            }
            finally
            {
                File.Delete(strCopy);
            }
        }
    }
}
