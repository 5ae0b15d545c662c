using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A reader made with its keyless constructor is no reader instance: Folder.GetItem builds
    /// each item from the recovered row with the item's own constructor (GenericMessageItem).
    /// </summary>
    public class DirectTests
    {
        /// <summary>
        /// md5 of the oracle's mails (ORACLE.md section 4) written as, by ascending node id,
        /// "id|subject", then "R name &lt;address&gt;" per recipient and "A file name, size
        /// (0x0E20), md5 of the data" per attachment, each set sorted ordinally, one per line.
        /// </summary>
        internal const string OracleMd5 = "e087f6ef7e20d57ced647f4632e67941";

        /// <summary>The mails' text that OracleMd5 is of.</summary>
        internal static string OracleText(Dictionary<long, (Folder, Mail)> p_objMails)
        {
            StringBuilder objText = new StringBuilder();
            foreach (long lId in p_objMails.Keys.Order())
            {
                Mail objMail = p_objMails[lId].Item2;
                objText.Append(lId.ToString("X") + "|" + objMail.Subject + "\n");
                foreach (string strLine in objMail.Recipients.Cast<DistListEntry>().Select(r => "R " + r.Name + " <" + r.EmailID + ">").Order(StringComparer.Ordinal))
                    objText.Append(strLine + "\n");
                foreach (string strLine in (objMail.Attachments ?? new ArrayList()).Cast<Attachment>().Select(a => "A " + a.FileName + " " + a.FileSize + " " + UnicodeTests.Md5(a.AsArray)).Order(StringComparer.Ordinal))
                    objText.Append(strLine + "\n");
            }
            return objText.ToString();
        }

        [Fact]
        public void ItemsCarrySubjectRecipientsAndAttachments()
        {
            PSTReader64Bit objReader = new PSTReader64Bit();
            Assert.True(objReader.Open(Samples.Get("enron.pst"), false, false));
            Dictionary<long, (Folder, Mail)> objMails = UnicodeTests.ReadMails(objReader, objReader.GetAllFolders(), new AttachFilterOptions());
            Assert.Equal(71, objMails.Count);
            Assert.All(objMails.Values, m => Assert.Equal("IPM.Note", m.Item2.IPMClass));
            string strText = OracleText(objMails);
            Assert.True(OracleMd5 == UnicodeTests.Md5(Encoding.UTF8.GetBytes(strText)), strText);
            objReader.Close();
        }
    }
}
