/*
 * Opens a PST or OST mailbox with a reader from the factory and prints its folder tree, then every
 * readable item of each folder. Main checks the three arguments, creates the destination folder
 * and gets a reader. When there is no reader, it reads the file's first four bytes to tell a
 * refused key from a file that is not a mailbox. Print gets the folder list from the concrete
 * reader type and prints each root's subtree through PrintTree. It then walks each non-empty
 * folder's items through PrintItem, and Main closes the reader at the end. The exit code is 2 for
 * wrong usage, 1 for any failure and 0 for success.
 */
using System;
using System.Collections;
using System.IO;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;

namespace Example
{
    /// <summary>
    /// Plays the host's part: creates a reader through the factory, opens the mailbox and prints
    /// its folder tree and items.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example <mailbox.pst|.ost> <destination folder> <product key>");
                return 2;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine("not found: " + args[0]);
                return 1;
            }
            // The destination must exist before the factory gets it, and this call does nothing
            // when the folder is already there.
            Directory.CreateDirectory(args[1]);
            // The factory detects the format from the file's header; it gives no reader when the
            // key is refused or the file is not a mailbox it knows.
            IReader objReader = new OSTReaderFactory().CreateInstance(args[0], args[1], args[2]);
            if (objReader == null)
            {
                // Every PST and OST starts with the magic "!BDN"; with it, the key was refused.
                byte[] arrMagic = new byte[4];
                using (FileStream objFile = File.OpenRead(args[0]))
                    objFile.ReadExactly(arrMagic, 0, Math.Min(4, (int)objFile.Length));
                Console.Error.WriteLine(System.Text.Encoding.ASCII.GetString(arrMagic) == "!BDN"
                    ? "the product key was refused" : "not a PST/OST mailbox: " + args[0]);
                return 1;
            }
            // Open only fails here after the factory accepted the key, so this message means the
            // mailbox itself could not be read.
            if (!objReader.Open(args[0], false, false))
            {
                Console.Error.WriteLine("could not read: " + args[0]);
                return 1;
            }
            // Print works on the reader engine type that the readers made by CheckFileFormat
            // share, and Close comes only after all printing is done.
            Print((PSTReaderManager)objReader, Console.Out);
            objReader.Close();
            return 0;
        }

        /// <summary>Prints the folder tree of an opened reader, then each folder's items.</summary>
        public static void Print(PSTReaderManager p_objReader, TextWriter p_objOut)
        {
            // Each concrete reader declares its own GetAllFolders, so the reader's type picks the
            // call; the first arm that matches wins, and any other type gives null, so nothing is
            // printed.
            Folder[] arrFolders = p_objReader switch
            {
                PSTReader64Bit objUnicode => objUnicode.GetAllFolders(),
                PSTReader2013 objOst => objOst.GetAllFolders(),
                PSTReader32Bit objAnsi => objAnsi.GetAllFolders(),
                _ => null
            };
            if (arrFolders == null)
                return;
            // A folder counts as a root when it names no readable parent or names itself, and each
            // root is printed with its whole subtree, so sub-folders are not printed at the top
            // level again.
            foreach (Folder objFolder in arrFolders)
            {
                Folder objParent;
                // The root folder is its own parent.
                if (objFolder != null && (!objFolder.GetParentFolder(out objParent) || objParent == objFolder))
                    PrintTree(objFolder, 0, p_objOut);
            }
            // The second pass lists only folders with at least one recoverable item, each headed
            // by its absolute path.
            foreach (Folder objFolder in arrFolders)
            {
                if (objFolder == null || objFolder.TotalRecoverableEmails == 0)
                    continue;
                p_objOut.WriteLine();
                p_objOut.WriteLine(objFolder.AbsolutePath + ":");
                for (int i = 0; i < objFolder.TotalRecoverableEmails; i++)
                {
                    object objItem;
                    int iType = 0;
                    // GetItem fills iType and the item; an index whose item cannot be made is
                    // skipped silently.
                    if (objFolder.GetItem(i, out objItem, ref iType, new AttachFilterOptions()) && objItem != null)
                        PrintItem(objItem, p_objOut);
                }
            }
        }

        private static void PrintTree(Folder p_objFolder, int p_iDepth, TextWriter p_objOut)
        {
            // The indent is two spaces per level, so a folder at depth 2 starts with four spaces.
            p_objOut.WriteLine(new string(' ', 2 * p_iDepth) + p_objFolder.Name + " (" + p_objFolder.TotalRecoverableEmails + " items)");
            Folder objSub;
            // Sub-folder indexes are asked for from 0 until GetFolder returns false; a null
            // sub-folder is skipped, but counting goes on.
            for (int i = 0; p_objFolder.GetFolder(i, out objSub); i++)
                if (objSub != null)
                    PrintTree(objSub, p_iDepth + 1, p_objOut);
        }

        private static void PrintItem(object p_objItem, TextWriter p_objOut)
        {
            // dynamic reads Subject, SenderName, SentOn and the other shared members from any item
            // type; a member the item lacks throws at run time.
            dynamic objItem = p_objItem;
            string strKind = p_objItem.GetType().Name;
            // The title is the contact's full name, the distribution list's name, or otherwise the
            // Subject read through dynamic.
            string strTitle = p_objItem switch
            {
                ContactItem objContact => objContact.FullName,
                DistListItem objList => objList.DLName,
                _ => (string)objItem.Subject
            };
            p_objOut.WriteLine("  [" + strKind + "] " + strTitle);
            // The mail mapper already writes a mail's sender as "name <address>" (or the name).
            string strFrom = p_objItem is Mail ? objItem.SenderEmailAddress : objItem.SenderName + " <" + objItem.SenderEmailAddress + ">";
            // Mail keeps its received time in ReceivedDateTime, while every other type is read
            // through ReceivedTime.
            p_objOut.WriteLine("    from: " + strFrom + "  sent: " + objItem.SentOn + "  received: " + (p_objItem is Mail objReceived ? objReceived.ReceivedDateTime : objItem.ReceivedTime));
            // Only these five types print a detail line; notes and distribution lists print none.
            switch (p_objItem)
            {
                case Mail objMail:
                    p_objOut.WriteLine("    to: " + objMail.To + "  cc: " + objMail.CC + "  bcc: " + objMail.BCC);
                    break;
                case AppointmentItem objAppointment:
                    p_objOut.WriteLine("    start: " + objAppointment.Start + "  end: " + objAppointment.End + "  location: " + objAppointment.Location);
                    break;
                case TaskItem objTask:
                    p_objOut.WriteLine("    start: " + objTask.StartDate + "  due: " + objTask.DueDate + "  owner: " + objTask.Owner);
                    break;
                case JournalItem objJournal:
                    p_objOut.WriteLine("    start: " + objJournal.Start + "  end: " + objJournal.End + "  type: " + objJournal.Type);
                    break;
                case ContactItem objContact:
                    p_objOut.WriteLine("    e-mail: " + objContact.Email1Address + "  company: " + objContact.CompanyName);
                    break;
            }
            // Every item is treated as a GenericMessageItem for its attachments, and a null list
            // prints no attachment lines.
            ArrayList arrAttachments = ((GenericMessageItem)p_objItem).Attachments;
            if (arrAttachments != null)
                foreach (Attachment objAttachment in arrAttachments)
                    p_objOut.WriteLine("    attachment: " + objAttachment.FileName + " (" + objAttachment.FileSize + " bytes)");
        }
    }
}
