/*
 * Exercises the 32-bit (ANSI) PST reader on files that AnsiPstWriter builds in the temp folder.
 * Each test uses a fresh GUID-named path and deletes the file in finally. A test writes the file,
 * opens it through open, finds folders with GetAllFolders, and gathers items through items, which
 * counts failed GetItem calls separately from the objects they return. The offsets that Write
 * returns, keyed by node id, are used both to probe the allocation map and to choose the block to
 * damage.
 */
using System;
using System.IO;
using System.Linq;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>The ANSI reader on a file written by AnsiPstWriter.</summary>
    public class AnsiTests
    {
        /// <summary>A reader-instance PSTReader32Bit, made behind the key check, after a fast-scan Open.</summary>
        static PSTReader32Bit open(string p_strPath)
        {
            PSTReader32Bit reader = Readers.Instance<PSTReader32Bit>(Path.GetTempPath());
            // Open runs with both flags false, and the assert stops the test at once if the file
            // cannot be opened, instead of handing back an unusable reader.
            Assert.True(reader.Open(p_strPath, false, false));
            return reader;
        }

        /// <summary>The items of a folder that GetItem returns, and the number it fails on.</summary>
        static (object[] items, int failed) items(Folder p_folder, AttachFilterOptions p_filter = null)
        {
            // One GetItem call is made per index from 0 to TotalRecoverableEmails - 1, and a false
            // return becomes null so each index keeps its slot. For example, three indexes where
            // the second fails give {m0, null, m2}, and the result is ({m0, m2}, 1).
            object[] found = Enumerable.Range(0, p_folder.TotalRecoverableEmails).Select(i =>
            {
                int iType = 0;
                // iType is passed by ref, so it is reset to 0 for each call. The filter is passed
                // through unchanged and is null by default.
                return p_folder.GetItem(i, out object obj, ref iType, p_filter) ? obj : null;
            }).ToArray();
            return (found.Where(o => o != null).ToArray(), found.Count(o => o == null));
        }

        [Fact]
        public void FastScanReadsTreeAndItems()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "ansi-" + Guid.NewGuid() + ".pst");
            // Write returns a map from node id to the file offset of that node's block. Only the
            // first mail's offset is kept.
            long lMailOffset = AnsiPstWriter.Write(strPath)[AnsiPstWriter.NID_MAIL1];
            try
            {
                PSTReader32Bit reader = open(strPath);
                // The allocation map's bits follow 4 bytes of padding: the mail's block is held,
                // the space after the last block is free.
                Assert.False(reader.isItemDeletedPermanently(lMailOffset, 64));
                // The file length is one past the last byte, so this offset lies after every
                // written block.
                Assert.True(reader.isItemDeletedPermanently(new FileInfo(strPath).Length, 64));
                Folder[] folders = reader.GetAllFolders();
                // Both sides are compared after sorting, so the order in which GetAllFolders
                // returns folders does not matter.
                Assert.Equal(new[] { "IPMRoot", "IPMRoot\\Top of Personal Folders", "IPMRoot\\Top of Personal Folders\\Contacts",
                    "IPMRoot\\Top of Personal Folders\\Inbox" }, folders.Select(f => f.AbsolutePath).OrderBy(s => s));
                Folder inbox = folders.Single(f => f.FolderID == AnsiPstWriter.NID_INBOX);
                Assert.Equal("Inbox", inbox.Name);
                Assert.True(inbox.GetParentFolder(out Folder top));
                Assert.Equal("Top of Personal Folders", top.Name);
                // A subfolder whose GetFolder call fails becomes null, which makes this comparison
                // fail.
                Assert.Equal(new[] { "Contacts", "Inbox" }, Enumerable.Range(0, top.TotalRecoverableSubfolders)
                    .Select(i => top.GetFolder(i, out Folder sub) ? sub.Name : null).OrderBy(s => s));

                (object[] mails, int failed) = items(inbox);
                Assert.Equal(0, failed);
                Mail first = mails.Cast<Mail>().Single(m => m.Subject == "Quarterly report");
                Assert.Equal("Alice Sender", first.SenderName);
                Assert.Equal("Alice Sender <alice@example.com>", first.SenderEmailAddress);
                Assert.Equal("The figures are in.", first.Body);
                // Both dates are converted to UTC before comparing, so the result does not depend
                // on the machine's time zone.
                Assert.Equal(AnsiPstWriter.Sent, first.SentOn.ToUniversalTime());
                Assert.Equal(AnsiPstWriter.Received, first.ReceivedDateTime.ToUniversalTime());

                Mail second = mails.Cast<Mail>().Single(m => m.Subject == "Minutes attached");
                // Assert.Single checks that there is exactly one recipient and returns it, and
                // IsType then checks and casts it.
                DistListEntry recip = Assert.IsType<DistListEntry>(Assert.Single(second.Recipients));
                Assert.Equal("Bob Receiver", recip.Name);
                Assert.Equal("bob@example.com", recip.EmailID);
                Attachment attach = Assert.IsType<Attachment>(Assert.Single(second.Attachments));
                Assert.Equal("minutes.txt", attach.FileName);
                Assert.Equal(AnsiPstWriter.AttachData, attach.AsArray);

                Folder contactsFolder = folders.Single(f => f.FolderID == AnsiPstWriter.NID_CONTACTS);
                // The Contacts folder's type is read from the file, and items are then expected to
                // come back as ContactItem.
                Assert.Equal("IPF.Contact", contactsFolder.DefaultFolderType);
                (object[] contacts, _) = items(contactsFolder);
                ContactItem contact = Assert.IsType<ContactItem>(Assert.Single(contacts));
                Assert.Equal("Carol Contact", contact.FullName);
                Assert.Equal("Carol", contact.FirstName);
                Assert.Equal("Contact", contact.LastName);
                Assert.Equal("Example Ltd", contact.CompanyName);
                Assert.Equal("+1 555 0100", contact.BusinessTelephoneNumber);
                Assert.Equal("carol@example.com", contact.Email1Address);
                Assert.Equal("Friends", contact.Categories);
            }
            finally
            {
                // Deleting in finally removes the temp file even when an assert throws.
                File.Delete(strPath);
            }
        }

        [Fact]
        public void NamelessAttachmentPassesAnExtensionFilter()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "ansi-" + Guid.NewGuid() + ".pst");
            // Write is called with its second argument true. Under an .exe exclusion filter, the
            // test expects the attachment's data to come back whole and no item to fail.
            AnsiPstWriter.Write(strPath, true);
            try
            {
                Folder inbox = open(strPath).GetAllFolders().Single(f => f.FolderID == AnsiPstWriter.NID_INBOX);
                (object[] mails, int failed) = items(inbox, new AttachFilterOptions { ExcludeSpecific = true, ExtToExclude = ".exe" });
                Assert.Equal(0, failed);
                Mail second = mails.Cast<Mail>().Single(m => m.Subject == "Minutes attached");
                Assert.Equal(AnsiPstWriter.AttachData, Assert.IsType<Attachment>(Assert.Single(second.Attachments)).AsArray);
            }
            finally
            {
                File.Delete(strPath);
            }
        }

        [Fact]
        public void EveryEmbeddedMessageIsAnAttachment()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "ansi-" + Guid.NewGuid() + ".pst");
            // Write is called with its third argument true. The test expects exactly two embedded
            // messages on the second mail.
            AnsiPstWriter.Write(strPath, false, true);
            try
            {
                Folder inbox = open(strPath).GetAllFolders().Single(f => f.FolderID == AnsiPstWriter.NID_INBOX);
                (object[] mails, int failed) = items(inbox);
                Assert.Equal(0, failed);
                Mail second = mails.Cast<Mail>().Single(m => m.Subject == "Minutes attached");
                // Only attachments that carry an EmbeddedMessage are kept, and their subjects are
                // sorted so the comparison ignores attachment order.
                Assert.Equal(new[] { "First forwarded", "Second forwarded" }, second.Attachments.Cast<Attachment>()
                    .Where(a => a.EmbeddedMessage != null).Select(a => ((Mail)a.EmbeddedMessage).Subject).OrderBy(s => s));
            }
            finally
            {
                File.Delete(strPath);
            }
        }

        [Fact]
        public void DamagedBlockIsSkippedAndTheOtherItemsRead()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "ansi-" + Guid.NewGuid() + ".pst");
            // The second mail's block offset is where the damage goes.
            long lOffset = AnsiPstWriter.Write(strPath)[AnsiPstWriter.NID_MAIL2];
            try
            {
                using (FileStream fs = new FileStream(strPath, FileMode.Open))
                {
                    fs.Position = lOffset;
                    // Sixty-four bytes of 0xA5 overwrite the start of that block. The stream is
                    // disposed before the reader opens the file, so the write is complete by then.
                    fs.Write(Enumerable.Repeat((byte)0xA5, 64).ToArray());
                }
                Folder[] folders = open(strPath).GetAllFolders();
                (object[] mails, int failed) = items(folders.Single(f => f.FolderID == AnsiPstWriter.NID_INBOX));
                // Exactly one inbox item fails, the damaged one. The first mail must still be
                // returned whole.
                Assert.Equal(1, failed);
                Assert.Equal("Quarterly report", Assert.IsType<Mail>(Assert.Single(mails)).Subject);
                (object[] contacts, _) = items(folders.Single(f => f.FolderID == AnsiPstWriter.NID_CONTACTS));
                Assert.Equal("Carol Contact", Assert.IsType<ContactItem>(Assert.Single(contacts)).FullName);
            }
            finally
            {
                File.Delete(strPath);
            }
        }
    }
}
