/*
 * Reads the sample Unicode PST through a fresh reader and checks it against expected data. That
 * data is the Mails table with one row per mail and the Tree string built in the same shape that
 * walk builds. walk checks, while it recurses, that subfolder enumeration, parent links and index
 * lookup all agree. ReadMails indexes every item by its node id, and the tree, mail,
 * attachment-filter and example-printing tests build on it. Another test fills a reader's folder
 * table by hand and calls the private setFolderPath through reflection, to check path building
 * when ids sort differently as text than as numbers. The last tests cover refused lookups and the
 * example host's printed output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrinoVex.Recovery.Email;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// enron.pst (Unicode PST, permuted blocks) read as the host reads it: a reader-instance
    /// PSTReader64Bit, a fast scan, and each item mapped to a Mail through the mappers
    /// (ORACLE.md section 4).
    /// </summary>
    public class UnicodeTests
    {
        /// <summary>
        /// The oracle's 71 mails: node id | folder (M MLOKAY (Non-Privileged), T TW-Commercial
        /// Group, S Systems, E Sent Items, P Personal) | subject | sender name | sender address
        /// (0x0C1F; empty when it is the name) | sent = received, UTC | recipients To, CC, BCC |
        /// bytes of the plain body (UTF-8).
        /// </summary>
        internal const string Mails = """
            200024|T|New OBA's|Lee  Dennis|Dennis.Lee@ENRON.com|20011022200622|210|678
            200044|T|I/B Link Capacity for November and December 2001|Reames Julie|JReames@br-inc.com|20011024170737|100|661
            200064|T|West Texas Capacity|dlsmith@pplweb.com||20011024171937|120|677
            200084|T|EOL Confirmation -Transwestern Pipeline Company|Buehler  Craig|Craig.Buehler@ENRON.com|20011025164649|330|1615
            2000A4|T|EOL Confirmation -Transwestern Pipeline Company|Buehler  Craig|Craig.Buehler@ENRON.com|20011025212255|330|1770
            2000C4|T|New PNR points for Transwestern|Brostad  Karen|Karen.Brostad@ENRON.com|20011025221600|200|737
            2000E4|T|RR expansion contracts.|Frazier  Perry|Perry.Frazier@ENRON.com|20011026145920|100|365
            200104|T|TW EOLs|Buehler  Craig|Craig.Buehler@ENRON.com|20011025213142|100|378
            200124|T|Bullets 10/26/01|Lokay||20011026205043|200|955
            200144|T|Verify RR expansion cr's for ROFR.|Frazier  Perry|Perry.Frazier@ENRON.com|20011026210712|100|501
            200164|T|Red Rock Adm. cr # 27698 revisions.|Frazier  Perry|Perry.Frazier@ENRON.com|20011029174845|210|1058
            200184|T|TW Weekly Report for October 26, 2001|Moore||20011026215803|400|495
            2001A4|T|FW: New PNR points for Transwestern|Cabrera  Reyna|Reyna.Cabrera@ENRON.com|20011029182840|100|2044
            2001C4|T|TW administrative contract # 27698|Lee  Dennis|Dennis.Lee@ENRON.com|20011029220902|200|846
            2001E4|S|How to prepare your expense report|ETS General Announcement/ET&S/Enron@ENRON|IMCEANOTES-ETS+20General+20Announcement_ET+26S_Enron+40ENRON@ENRON.com|20010830060303|100|1623
            200204|S|eRequest|Carl Carter|Carl Carter/NA/Enron@Enron|20010130124400|210|757
            200224|S|EnronOnline -Stack Manager Changes|Puthigai  Savita|Savita.Puthigai@ENRON.com|20010924225815|220|1797
            200244|S|LIM Software Upgrade Notice|Enron Announcements/Corp/Enron@ENRON|IMCEANOTES-Enron+20Announcements_Corp_Enron+40ENRON@ENRON.com|20010928042005|100|1153
            200264|S|Sending customer information from ENVISION|Lee  Dennis|Dennis.Lee@ENRON.com|20010906222334|210|1051
            200284|S|Email Retention Policy|Enron Global Technology@ENRON||20011006001418|100|1041
            2002A4|S|Supported Internet Email Addresses|Enron Messaging Administration|/O=ENRON/OU=NA/CN=RECIPIENTS/CN=NOTESADDR/CN=ENRON|20011016091523|100|2601
            2002C4|E|Cirque du Soleil - Dralion|Lokay||20011030035240|420|746
            2002E4|E|Accepted: Updated: Finalize Transwestern Presentations|Lokay||20011030061628|200|353
            200304|P|Fwd: Enjoy fall in an Alamo midsize car -- just $169 a week!|Jim Lokay jimbomania@hotmail.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3Cjimbomania+40hotmail+2Ecom+3E+40ENRON@ENRON.com|20001006150306|100|7988
            200324|P|TRIP INFO|cbulf|cbulf@oneok.com|20010207050900|200|518
            200344|P|Check out page 7!|Michelle Lokay||20010202063100|100|353
            200364|P|ClickAtHome is Coming Soon!|ClickAtHome|ClickAtHome@Enron|20010216164300|100|756
            200384|P|contact|Lisa Norwood|ljnorwood@calpine.com|20010217052800|100|688
            2003A4|P|[Fwd: New email address - again!]|Jim Lokay jimboman@bigfoot.com@ENRON|IMCEANOTES-Jim+20Lokay+20+3Cjimboman+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010227023807|100|612
            2003C4|P|file|Jim Lokay jimboman@bigfoot.com@ENRON|IMCEANOTES-Jim+20Lokay+20+3Cjimboman+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010227225703|100|387
            2003E4|P|An Opportunity to Change Your Electricity Provider|Enron Announcements/Corp/Enron@ENRON|IMCEANOTES-Enron+20Announcements_Corp_Enron+40ENRON@ENRON.com|20010307142158|100|1829
            200404|P|Fwd: RE: Party Request-the Galleria - Sat 8/11/2001 4:00 PM|James Lokay jlokay@yahoo.com@ENRON|IMCEANOTES-James+20Lokay+20+3Cjlokay+40yahoo+2Ecom+3E+40ENRON@ENRON.com|20010312221202|100|4637
            200424|P|links|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-Jim+20Lokay+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010313152237|100|617
            200444|P|Re: Time Warner Cable question|Clickathome,|Clickathome@ENRON.com|20010321005111|100|998
            200464|P|RE: Good Web|Ramirez  Pilar|Pilar.Ramirez@ENRON.com|20010321173435|300|948
            200484|P|Wedding|Schoolcraft  Darrell|Darrell.Schoolcraft@ENRON.com|20010326212636|200|1387
            2004A4|P|Dilbert Strip from Jim is waiting for you!|PostOffice@DILBERT.COM@ENRON|IMCEANOTES-PostOffice+40DILBERT+2ECOM+40ENRON@ENRON.com|20010327172541|100|738
            2004C4|P|eBay item 576466888 (Ends Apr-10-01 104814 PDT) - !!!!Green Is In!!!!! Erin Bud|Lokay||20010410003643|100|425
            2004E4|P|eBay item 576853567 (Ends Apr-09-01 134449 PDT) - TY Beanie Buddies ERIN Buddy!|Lokay||20010410010159|100|425
            200504|P|eBay item 577532611 (Ends Apr-09-01 175133 PDT) - VALENTINA BUDDY beanie buddie|Lokay||20010410010756|100|425
            200524|P|eBay item 577242315 (Ends Apr-12-01 175442 PDT) - Ty Beanie Buddy & Baby - Vale|Lokay||20010410011027|100|425
            200544|P|scans|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010410145501|100|908
            200564|P|Re: VALENTINA BUDDY beanie buddies RETIRED  Item #577532611|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010410155603|100|1392
            200584|P|Job Opportunity?|Lokay||20010411201056|100|1224
            2005A4|P|Quickie|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010417143026|100|905
            2005C4|P|In case you needed to know...|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010419155333|100|377
            2005E4|P|graphic|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010422165548|100|370
            200604|P|RE:FIESTA|Hitschel  Bonnie V. BHitschel@tesoropetroleum.com@ENRON|IMCEANOTES-+22Hitschel+2C+20Bonnie+20V+2E+22+20+3CBHitschel+40tesoropetroleum+2Ecom+3E+40ENRON@ENRON.com|20010423174149|100|753
            200624|P|Houston|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010425144427|200|4064
            200644|P|California Sing-along|Fawcett  Jeffery|Jeffery.Fawcett@ENRON.com|20010430171711|200|1536
            200664|P|FW: ONEOK ski trip|Loe  David DLoe@UtiliCorp.com@ENRON|IMCEANOTES-+22Loe+2C+20David+22+20+3CDLoe+40UtiliCorp+2Ecom+3E+40ENRON@ENRON.com|20010316191553|100|727
            200684|P|FW: ONEOK ski trip|Loe  David DLoe@UtiliCorp.com@ENRON|IMCEANOTES-+22Loe+2C+20David+22+20+3CDLoe+40UtiliCorp+2Ecom+3E+40ENRON@ENRON.com|20010316191453|100|829
            2006A4|P|unit for sale|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010430183140|100|458
            2006C4|P|FW: Even For You|Hitschel  Bonnie V. BHitschel@tesoropetroleum.com@ENRON|IMCEANOTES-+22Hitschel+2C+20Bonnie+20V+2E+22+20+3CBHitschel+40tesoropetroleum+2Ecom+3E+40ENRON@ENRON.com|20010501202833|200|4945
            2006E4|P|Learn Technical Analysis, Early Bird Special for Houston Class|Jennifer Smith @ENRON|jennifersmith@kaseco.comIMCEANOTES-jennifersmith+40kaseco+2Ecom+20+28Jennifer+20Smith+29+40ENRON@ENRON.com|20010506010652|100|2804
            200704|P|Lindy's B-day|Watson  Kimberly|Kimberly.Watson@ENRON.com|20010507152914|200|417
            200724|P|FW: Breast Cancer|Ramirez  Pilar|Pilar.Ramirez@ENRON.com|20010507173425|300|4293
            200744|P|unverified news report|Jim Lokay Lokay@bigfoot.com@ENRON|IMCEANOTES-+22Jim+20Lokay+22+20+3CLokay+40bigfoot+2Ecom+3E+40ENRON@ENRON.com|20010508175133|200|2831
            200764|P|Accomplishments for Year 2001, as of 05/10|Lokay||20010511010454|220|1497
            200784|P|Rose Rec|Lokay||20010601195634|100|353
            2007A4|P|Voluntary Spyware|Hitschel  Bonnie V. BHitschel@tesoropetroleum.com@ENRON|IMCEANOTES-+22Hitschel+2C+20Bonnie+20V+2E+22+20+3CBHitschel+40tesoropetroleum+2Ecom+3E+40ENRON@ENRON.com|20010601224325|200|3231
            2007C4|P|Possible Spreadsheet|Yee  Danny danny.yee@sap.com@ENRON|IMCEANOTES-+22Yee+2C+20Danny+22+20+3Cdanny+2Eyee+40sap+2Ecom+3E+40ENRON@ENRON.com|20010604054536|100|840
            2007E4|P|<<Concur Expense Document>> - Expense060501|eserver@enron.com@ENRON|IMCEANOTES-eserver+40enron+2Ecom+40ENRON@ENRON.com|20010606211637|100|763
            200804|P|Just for fun|Hitschel  Bonnie V. BHitschel@tesoropetroleum.com@ENRON|IMCEANOTES-+22Hitschel+2C+20Bonnie+20V+2E+22+20+3CBHitschel+40tesoropetroleum+2Ecom+3E+40ENRON@ENRON.com|20010608215443|200|373
            200824|P|RE: Enron Efforts to the Flood victims|Stevens  Missy|Missy.Stevens@ENRON.com|20010612205306|110|2365
            200844|P|RE: OPEN ENROLLMENT FOR ENRON KIDS' CENTER IS UNDERWAY!!!|Stuart  Charla|Charla.Stuart@ENRON.com|20010612212629|100|3201
            200864|P||Goradia||20010614032757|200|379
            200884|P|Invitation to Golf Outing|jacammarano@pplweb.com@ENRON|IMCEANOTES-jacammarano+40pplweb+2Ecom+40ENRON@ENRON.com|20010619204929|100|483
            2008A4|P|GOOD JOB!|Horton  Stanley|Stanley.Horton@ENRON.com|20010620165758|220|1411
            2008C4|P|PPL EnergyPlus Golf Outing|tsschuler@pplweb.com@ENRON|IMCEANOTES-tsschuler+40pplweb+2Ecom+40ENRON@ENRON.com|20010622152212|100|859
            2008E4|M|Power Mart '01 - Register online for your FREE exhibition pass!|Mailbox - Ftenergy1|ftenergy1@FTENERGY.COM|20010823224951|100|3892
            """;

        /// <summary>
        /// Each folder is written as its name and item count, followed by its subfolders in braces
        /// when it has any. This is the exact text that walk returns from the root.
        /// </summary>
        private const string Tree = "IPMRoot 0 {Top of Personal Folders 0 {Deleted Items 0, lokay-m 0 {MLOKAY (Non-Privileged) 1 "
            + "{TW-Commercial Group 14, Systems 7, Sent Items 2, Personal 47}}}, Search Root 0}";

        /// <summary>
        /// Each call opens a new reader on the temp directory, so tests never share reader state.
        /// </summary>
        internal static PSTReader64Bit OpenEnron()
        {
            PSTReader64Bit objReader = Readers.Instance<PSTReader64Bit>(Path.GetTempPath());
            Assert.True(objReader.Open(Samples.Get("enron.pst"), false, false));
            return objReader;
        }

        /// <summary>
        /// Gives the MD5 as 32 lowercase hex characters, the form that the expected hash in
        /// DirectTests is compared in.
        /// </summary>
        internal static string Md5(byte[] p_bytData)
        {
            return Convert.ToHexString(MD5.HashData(p_bytData)).ToLowerInvariant();
        }

        /// <summary>The folder tree through the Folder navigation, with each folder's item count.</summary>
        private static string walk(Folder p_objFolder, List<Folder> p_objAll)
        {
            // The folder is added before its children, so the list is in pre-order.
            p_objAll.Add(p_objFolder);
            List<string> objSubs = new List<string>();
            Folder objSub, objParent;
            // The reader keeps the enumeration position inside the folder. GetNextSubFolder
            // continues from the previous call and returns false after the last subfolder.
            for (bool bNext = p_objFolder.GetFirstSubFolder(out objSub); bNext; bNext = p_objFolder.GetNextSubFolder(out objSub))
            {
                // Each enumerated child must point back to this very folder object, not merely to
                // an equal one.
                Assert.True(objSub.GetParentFolder(out objParent));
                Assert.Same(p_objFolder, objParent);
                Folder objByIndex;
                // objSubs.Count is the index of the current child, because the child is added only
                // after this check. Index lookup must therefore return the children in the same
                // order that enumeration does.
                Assert.True(p_objFolder.GetFolder(objSubs.Count, out objByIndex));
                Assert.Same(objSub, objByIndex);
                objSubs.Add(walk(objSub, p_objAll));
            }
            // A folder with no subfolders gets no braces. For example "Systems 7" appears bare,
            // while a parent gets " {child, child}".
            return p_objFolder.Name + " " + p_objFolder.TotalRecoverableEmails + (objSubs.Count > 0 ? " {" + string.Join(", ", objSubs) + "}" : "");
        }

        /// <summary>Every mail of the file through Folder.GetItem, by node id, with its folder.</summary>
        internal static Dictionary<long, (Folder, Mail)> ReadMails(PSTReaderManager p_objReader, Folder[] p_arrFolders, AttachFilterOptions p_objFilter)
        {
            // Dictionary.Add throws on a repeated key, so two items with the same node id fail the
            // test.
            Dictionary<long, (Folder, Mail)> objMails = new Dictionary<long, (Folder, Mail)>();
            foreach (Folder objFolder in p_arrFolders)
                for (int i = 0; i < objFolder.TotalRecoverableEmails; i++)
                {
                    object objItem;
                    int iType = 0;
                    BTreeDescLeafNode objNode;
                    // Every index below the folder's count must read successfully, with the given
                    // attachment filter applied.
                    Assert.True(objFolder.GetItem(i, out objItem, ref iType, p_objFilter));
                    // Every item in this file must come back with type code 4.
                    Assert.Equal(4, iType);
                    // The node id comes from the item's descriptor and becomes the dictionary key,
                    // which is the id the Mails table lists in hex.
                    Assert.True(objFolder.GetItemDescriptor(i, out objNode));
                    // Assert.IsType requires exactly Mail, so a derived type fails as well.
                    objMails.Add(objNode.Id, (objFolder, Assert.IsType<Mail>(objItem)));
                }
            return objMails;
        }

        /// <summary>
        /// Folder ids are kept as text; a child whose id has more digits than its parent's
        /// ("10001" before "9000" as text) still gets its parent's path.
        /// </summary>
        [Fact]
        public void FolderPathsFollowTheIdsAsNumbers()
        {
            // The reader is never opened. The test builds its folder table and descriptors by
            // hand, so only path building runs.
            PSTReader64Bit objReader = Readers.Instance<PSTReader64Bit>(Path.GetTempPath());
            objReader.m_dTblFolders = new System.Data.DataTable();
            objReader.m_dTblFolders.Columns.Add("Folder ID", typeof(string));
            // Each folder's name goes into the "3001" column, and the expected path is built from
            // those names.
            objReader.m_dTblFolders.Columns.Add("3001", typeof(string));
            // Folder 290 is its own parent, which makes it the root. The expected path shows the
            // root as IPMRoot even though its name here is empty.
            foreach ((long lId, long lParent, string strName) in new[] { (290L, 290L, ""), (9000L, 290L, "Top"), (10000L, 9000L, "Inbox"), (10001L, 10000L, "Sub") })
            {
                objReader.m_dTblFolders.Rows.Add(lId.ToString(), strName);
                // The descriptor carries the parent id that setFolderPath follows upward from each
                // folder.
                objReader.Add(lId, new BTreeDescLeafNode { Id = lId, ParentID = lParent });
            }
            // setFolderPath is private, so it is called through reflection, and its bool result
            // must be true.
            Assert.True((bool)typeof(PSTReader64Bit).GetMethod("setFolderPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(objReader, null));
            // As text, "10001" sorts before "9000" because '1' comes before '9'. A path built in
            // text order would reach Sub before its ancestors.
            Assert.Equal(@"IPMRoot\Top\Inbox\Sub", objReader.m_dTblFolders.Select("[Folder ID] = '10001'")[0]["Absolute Path"]);
        }

        [Fact]
        public void ReadsTheTreeAndEveryMailAsTheOracle()
        {
            PSTReader64Bit objReader = OpenEnron();
            Folder[] arrFolders = objReader.GetAllFolders();
            // The root is the only folder that is its own parent. Single fails if no folder or
            // more than one folder qualifies.
            Folder objRoot = arrFolders.Single(f => f.GetParentFolder(out Folder p) && p == f);
            List<Folder> objWalked = new List<Folder>();
            Assert.Equal(Tree, walk(objRoot, objWalked));
            // A second pass over the same folders starts again from their first subfolder.
            Assert.Equal(Tree, walk(objRoot, new List<Folder>()));
            // Both sides are sorted by id, so this holds only if the walk reached every listed
            // folder exactly once.
            Assert.Equal(arrFolders.OrderBy(f => f.FolderID), objWalked.OrderBy(f => f.FolderID));
            foreach (Folder objFolder in arrFolders)
            {
                Folder objFound;
                // Lookup by the id as text and lookup by absolute path must both return the same
                // object that GetAllFolders gave.
                Assert.True(objReader.GetFolderObject(out objFound, objFolder.FolderID.ToString()));
                Assert.Same(objFolder, objFound);
                Assert.True(objReader.GetFolderByFolderPath(out objFound, objFolder.AbsolutePath));
                Assert.Same(objFolder, objFound);
            }

            Dictionary<long, (Folder, Mail)> objMails = ReadMails(objReader, arrFolders, new AttachFilterOptions());
            // Recipients (names, addresses) and attachments (names, sizes, md5) as DirectTests has them.
            string strText = DirectTests.OracleText(objMails);
            // Assert.True carries the whole oracle text as its message, so a hash mismatch shows
            // what was read.
            Assert.True(DirectTests.OracleMd5 == Md5(Encoding.UTF8.GetBytes(strText)), strText);
            // The raw string literal drops the shared indentation and the final newline, so
            // splitting gives exactly one row per mail, 71 in all.
            string[] arrLines = Mails.Split('\n');
            // Node ids are hex, for example "200024" becomes 0x200024 = 2097188. Both sides are
            // sorted, so the set of ids and their count must match exactly.
            Assert.Equal(arrLines.Select(l => Convert.ToInt64(l.Split('|')[0], 16)).Order(), objMails.Keys.Order());
            foreach (string strLine in arrLines)
            {
                string[] arrField = strLine.Split('|');
                (Folder objFolder, Mail objMail) = objMails[Convert.ToInt64(arrField[0], 16)];
                // The folder letter is the first letter of the folder name. Sent Items is the
                // exception and maps to 'E', because 'S' already stands for Systems.
                Assert.Equal(arrField[1][0], objFolder.Name == "Sent Items" ? 'E' : objFolder.Name[0]);
                Assert.Equal(arrField[2], objMail.Subject);
                Assert.Equal(arrField[3], objMail.SenderName);
                // The mail mapper writes the sender as "name <address>" when only the address is
                // one, and as the name otherwise.
                string strAddress = arrField[4] == "" ? arrField[3] : arrField[4];
                // For example, a name "A B" with address "a@x" gives "A B <a@x>". A name that
                // contains '@' stays as it is. An empty address falls back to the name, which then
                // contains no '@', so the result is just the name.
                Assert.Equal(!arrField[3].Contains('@') && strAddress.Contains('@') ? arrField[3] + " <" + strAddress + ">" : arrField[3], objMail.SenderEmailAddress);
                // ParseExact leaves the Kind unspecified. DateTime equality ignores Kind, so the
                // mail's time converted to UTC is compared by ticks alone.
                DateTime dtSent = DateTime.ParseExact(arrField[5], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                Assert.Equal(dtSent, objMail.SentOn.ToUniversalTime());
                Assert.Equal(dtSent, objMail.ReceivedDateTime.ToUniversalTime());
                // Each digit counts the recipients in one field, so "210" means two To, one CC and
                // no BCC. A null field counts as empty, and blank entries between semicolons are
                // dropped.
                Assert.Equal(arrField[6], string.Concat(new[] { objMail.To, objMail.CC, objMail.BCC }.Select(s => (s ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length)));
                // The body is compared by its UTF-8 byte count, not by its characters.
                Assert.Equal(int.Parse(arrField[7]), Encoding.UTF8.GetByteCount(objMail.Body));
            }
        }

        /// <summary>Each attachment of the file in node-id order, read with the filter given.</summary>
        private static Attachment[] attachments(PSTReader64Bit p_objReader, AttachFilterOptions p_objFilter)
        {
            // Ordering by node id lines up the arrays from different filter runs index by index. A
            // mail whose Attachments is null adds nothing.
            return ReadMails(p_objReader, p_objReader.GetAllFolders(), p_objFilter).OrderBy(kv => kv.Key)
                .SelectMany(kv => (kv.Value.Item2.Attachments ?? new System.Collections.ArrayList()).Cast<Attachment>()).ToArray();
        }

        /// <summary>
        /// A filtered-out attachment is still listed from its own properties, but the data in its
        /// subnode is not read; data small enough to sit among those properties (the short .url
        /// and .gif ones here, up to 204 bytes) comes with them. ExcludeSpecific names extensions
        /// as ".doc" (matched without case); with none named it admits nothing.
        /// </summary>
        [Fact]
        public void AttachmentFiltersLeaveOutTheDataTheyName()
        {
            PSTReader64Bit objReader = OpenEnron();
            Attachment[] arrAll = attachments(objReader, new AttachFilterOptions());
            Attachment[] arrNone = attachments(objReader, new AttachFilterOptions { ExcludeAll = true });
            // Extensions are separated by semicolons and include the dot. The case of ".JPG" does
            // not matter, per the summary above.
            Attachment[] arrSome = attachments(objReader, new AttachFilterOptions { ExcludeSpecific = true, ExtToExclude = ".doc;.JPG" });
            Attachment[] arrNoneNamed = attachments(objReader, new AttachFilterOptions { ExcludeSpecific = true });
            // The sample file has 70 attachments in total, and each filtered run must list the
            // same 70 in the same order.
            Assert.Equal(70, arrAll.Length);
            for (int i = 0; i < arrAll.Length; i++)
            {
                // Filtering never changes the listing; only the data read from the subnode
                // differs.
                Assert.Equal(arrAll[i].FileName, arrNone[i].FileName);
                Assert.Equal(arrAll[i].FileName, arrSome[i].FileName);
                // For example, a 150-byte attachment keeps its 150 bytes under any filter, while a
                // 53935-byte one comes back empty.
                int iKept = arrAll[i].AsArray.Length <= 204 ? arrAll[i].AsArray.Length : 0;
                Assert.Equal(iKept, arrNone[i].AsArray.Length);
                Assert.Equal(iKept, arrNoneNamed[i].AsArray.Length);
                bool bNamed = arrAll[i].Extension.ToLowerInvariant() is ".doc" or ".jpg";
                // Attachments with a named extension come back with no data, even small ones.
                // Every other attachment keeps all of its data.
                Assert.Equal(bNamed ? new byte[0] : arrAll[i].AsArray, arrSome[i].AsArray);
            }
            // 39 of the 70 attachments are .doc or .jpg, so the specific filter has real data to
            // exclude.
            Assert.Equal(39, arrAll.Count(a => a.Extension.ToLowerInvariant() is ".doc" or ".jpg"));
        }

        [Fact]
        public void UnknownFolderAndItemPastTheLastAreRefused()
        {
            PSTReader64Bit objReader = OpenEnron();
            Folder objFolder;
            // An id with no matching folder returns false and sets the out value to null.
            Assert.False(objReader.GetFolderObject(out objFolder, "12345"));
            Assert.Null(objFolder);
            // Sent Items holds 2 items according to Tree, so only indexes 0 and 1 are valid here.
            Assert.True(objReader.GetFolderByFolderPath(out objFolder, @"IPMRoot\Top of Personal Folders\lokay-m\MLOKAY (Non-Privileged)\Sent Items"));
            object objItem;
            int iType = 0;
            // The first bounds check lets an index equal to the count through; the second stops it.
            foreach (int iIndex in new[] { 2, 3, -1 })
            {
                Assert.False(objFolder.GetItem(iIndex, out objItem, ref iType, new AttachFilterOptions()));
                // A refused read sets the out item to null rather than leaving an earlier value in
                // place.
                Assert.Null(objItem);
            }
        }

        /// <summary>The example host's printing, on a reader begun behind the key check.</summary>
        [Fact]
        public void ExamplePrintsTheTreeAndTheMails()
        {
            // With NewLine set to "\n", the output matches the "\n" literals below on any
            // platform.
            StringWriter objOut = new StringWriter { NewLine = "\n" };
            Example.Program.Print(OpenEnron(), objOut);
            string strText = objOut.ToString();
            // Each level of depth adds two spaces of indent, and every folder prints its item
            // count in parentheses, in the same pre-order as Tree.
            Assert.StartsWith("IPMRoot (0 items)\n  Top of Personal Folders (0 items)\n    Deleted Items (0 items)\n    lokay-m (0 items)\n"
                + "      MLOKAY (Non-Privileged) (1 items)\n        TW-Commercial Group (14 items)\n        Systems (7 items)\n"
                + "        Sent Items (2 items)\n        Personal (47 items)\n  Search Root (0 items)\n", strText);
            // Splitting gives one more piece than there are separators. The 71 mail headers match
            // the Mails table, and the 70 attachment lines match the filter test's count.
            Assert.Equal(71, strText.Split("\n  [Mail] ").Length - 1);
            Assert.Equal(70, strText.Split("\n    attachment: ").Length - 1);
            // The sender is printed in the same "name <address>" form that the Mails test checks.
            Assert.Contains("\n  [Mail] New OBA's\n    from: Lee  Dennis <Dennis.Lee@ENRON.com>  sent: ", strText);
            Assert.Contains("\n    attachment: OBA_27602_Citizens.doc (53935 bytes)\n", strText);
        }
    }
}
