/*
 * Tests the contact search of a 2013-format reader. One reader is opened lazily on a sample OST
 * and shared by both tests. GetContactTable builds the contact table, and GetContacts filters that
 * table by first letters, by a search term, or by "#ALL#". The second test adds its own rows to an
 * empty copy of the table. It checks that percent signs, apostrophes and asterisks in a term are
 * matched as plain text. Results are compared through the "Folder Name" column.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using PrinoVex.Recovery.Email;
using Xunit;

namespace Tests
{
    /// <summary>The contact table of mtnman's OST and its filters (ORACLE.md section 7).</summary>
    public class ContactTests
    {
        /// <summary>
        /// The file is opened only once, on first use, and both tests share the reader. If the Open
        /// assert throws, Lazy in its default mode caches that exception, so every later use throws
        /// it again.
        /// </summary>
        private static readonly Lazy<PSTReader2013> m_objReader = new Lazy<PSTReader2013>(() =>
        {
            PSTReader2013 objReader = Readers.Instance<PSTReader2013>(Path.GetTempPath());
            Assert.True(objReader.Open(Samples.Get("mtnman1965@outlook.com.ost"), false, false));
            return objReader;
        });

        /// <summary>The display names (PR_DISPLAY_NAME, the column the readers call "Folder Name").</summary>
        private static string[] names(DataTable p_dTbl)
        {
            // The `as string` cast turns a DBNull display name into null instead of throwing.
            return p_dTbl.Rows.Cast<DataRow>().Select(objRow => objRow["Folder Name"] as string).ToArray();
        }

        [Fact]
        public void ContactsFilteredByFirstLettersTermOrAll()
        {
            PSTReader2013 objReader = m_objReader.Value;
            DataTable dTblContacts = objReader.GetContactTable();

            // All IPM.Contact items, the recipient cache's among them, sorted by first name (the
            // recipient cache's have none, so they come first).
            string[] arrAll = names(objReader.GetContacts(null, "#ALL#", dTblContacts));
            // Both sides are sorted case-insensitively, so this checks the full set and its
            // duplicates regardless of the order GetContacts returns.
            Assert.Equal(new[] { "Author", "Echo / Sound Test Service", "Ed Pfromer", "Ed Pfromer", "epfromer/Git104", "epfromer/Java101", "epfromer@gmail.com",
                "GitHub", "GitHub", "GitKraken", "Kyle Pfromer", "Microsoft account team", "Mountain Man", "mtnman1965@outlook.com", "Push" },
                arrAll.OrderBy(strName => strName, StringComparer.OrdinalIgnoreCase));
            // Eleven of the fifteen entries have no first name and sort first. The last four come
            // in first-name order, with "Ec…" before "Ed…" because c is less than d.
            Assert.Equal(new[] { "Echo / Sound Test Service", "Ed Pfromer", "Kyle Pfromer", "Mountain Man" }, arrAll.Skip(11));

            // With a null term, the letter alone filters the table, and only one contact here
            // matches "K".
            Assert.Equal(new[] { "Kyle Pfromer" }, names(objReader.GetContacts("K", null, dTblContacts)));
            // "Klonzo, LLC" is both Pfromers' company.
            Assert.Equal(new[] { "Ed Pfromer", "Kyle Pfromer" }, names(objReader.GetContacts(null, "Klonzo", dTblContacts)));
        }

        [Fact]
        public void TermWildcardsAndQuotesMatchAsText()
        {
            PSTReader2013 objReader = m_objReader.Value;
            // Clone copies the schema without rows, so only the four rows added below are
            // searched, and the shared table stays unchanged.
            DataTable dTblContacts = objReader.GetContactTable().Clone();
            foreach (string strCompany in new[] { "100% sure", "100 sure", "O'Brien & Co", "Other" })
            {
                DataRow objRow = dTblContacts.NewRow();
                // The term is matched against the company, and the result is read back through the
                // display name.
                objRow["Company Name"] = objRow["Folder Name"] = strCompany;
                dTblContacts.Rows.Add(objRow);
            }

            // "100 sure" must not match, which shows that % in the term is not a wildcard.
            Assert.Equal(new[] { "100% sure" }, names(objReader.GetContacts(null, "0% s", dTblContacts)));
            Assert.Equal(new[] { "O'Brien & Co" }, names(objReader.GetContacts(null, "O'B", dTblContacts)));
            // No company contains a literal "*", so the result is empty rather than every row.
            Assert.Empty(objReader.GetContacts(null, "*", dTblContacts).Rows);
        }
    }
}
