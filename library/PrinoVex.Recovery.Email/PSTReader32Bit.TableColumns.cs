/*
 * Arranges the columns of a DataTable into one fixed leading layout and appends one row per
 * MessageItem. Both reorder methods walk the same 46 column names in the same order. Each existing
 * column is moved to its slot, and a missing one is added as an empty string column there. After
 * either call, ordinals 0 to 45 hold exactly those names and any other columns follow.
 * addRowToTable builds a row from the table's current schema, passes it to
 * ReadDataRowFromMessageItem, then attaches it, and it logs and swallows any exception through
 * m_objLogFile. The reorder methods work with rows already present, because SetOrdinal moves
 * values together with their columns.
 */
#region Using Directives
using System.Data;
using System;
using System.Runtime.CompilerServices;
#endregion
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Forces a fixed leading column layout on the table in place. Each block looks a name up
        /// and either moves that column to the next ordinal or adds it and then moves it. Ordinals
        /// are filled in ascending order, and SetOrdinal(i) only shifts columns at i and above, so
        /// every name already placed stays put. On return, ordinals 0 to 45 hold the 46 names in
        /// order and the table has at least 46 columns. The attribute keeps the JIT from inlining
        /// the method, so it keeps its own stack frame. A null table throws NullReferenceException
        /// to the caller, since nothing here catches it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void reorderEmailTblColumn(DataTable m_dTblObj)
        {
            #region Column_Manipulation
            // IndexOf returns -1 for an absent name, which selects the add branch. Worked example
            // with columns [Subject, First Name, Title]: Title sits at 2 and moves to 0, giving
            // [Title, Subject, First Name]. The next block moves First Name from 2 to 1, giving
            // [Title, First Name, Subject]. Nickname is missing, so it is appended at 3 and moved
            // to 2, giving [Title, First Name, Nickname, Subject]. By the end, Subject is at
            // ordinal 46.
            if (m_dTblObj.Columns.IndexOf("Title") != -1)
                m_dTblObj.Columns["Title"].SetOrdinal(0);
            else
            {
                // Columns.Add with only a name creates a string column at the last ordinal, so the
                // SetOrdinal that follows moves it left or leaves it in place. Rows already in the
                // table get DBNull in the new column. The IndexOf guard means the name is absent,
                // so Add cannot raise a duplicate-name error here.
                m_dTblObj.Columns.Add("Title");
                m_dTblObj.Columns["Title"].SetOrdinal(0);
            }

            // SetOrdinal(1) needs at least two columns. That holds because Title is now at 0 and
            // this column is at 1 or later. Title is not shifted, since only columns from ordinal
            // 1 upward move.
            if (m_dTblObj.Columns.IndexOf("First Name") != -1)
                m_dTblObj.Columns["First Name"].SetOrdinal(1);
            else
            {
                m_dTblObj.Columns.Add("First Name");
                m_dTblObj.Columns["First Name"].SetOrdinal(1);
            }

            if (m_dTblObj.Columns.IndexOf("Nickname") != -1)
                m_dTblObj.Columns["Nickname"].SetOrdinal(2);
            else
            {
                m_dTblObj.Columns.Add("Nickname");
                m_dTblObj.Columns["Nickname"].SetOrdinal(2);
            }

            if (m_dTblObj.Columns.IndexOf("Job Title") != -1)
                m_dTblObj.Columns["Job Title"].SetOrdinal(3);
            else
            {
                m_dTblObj.Columns.Add("Job Title");
                m_dTblObj.Columns["Job Title"].SetOrdinal(3);
            }

            if (m_dTblObj.Columns.IndexOf("Profession") != -1)
                m_dTblObj.Columns["Profession"].SetOrdinal(4);
            else
            {
                m_dTblObj.Columns.Add("Profession");
                m_dTblObj.Columns["Profession"].SetOrdinal(4);
            }

            if (m_dTblObj.Columns.IndexOf("Company Name") != -1)
                m_dTblObj.Columns["Company Name"].SetOrdinal(5);
            else
            {
                m_dTblObj.Columns.Add("Company Name");
                m_dTblObj.Columns["Company Name"].SetOrdinal(5);
            }

            if (m_dTblObj.Columns.IndexOf("Department") != -1)
                m_dTblObj.Columns["Department"].SetOrdinal(6);
            else
            {
                m_dTblObj.Columns.Add("Department");
                m_dTblObj.Columns["Department"].SetOrdinal(6);
            }

            if (m_dTblObj.Columns.IndexOf("Manager Name") != -1)
                m_dTblObj.Columns["Manager Name"].SetOrdinal(7);
            else
            {
                m_dTblObj.Columns.Add("Manager Name");
                m_dTblObj.Columns["Manager Name"].SetOrdinal(7);
            }

            if (m_dTblObj.Columns.IndexOf("Assistant Name") != -1)
                m_dTblObj.Columns["Assistant Name"].SetOrdinal(8);
            else
            {
                m_dTblObj.Columns.Add("Assistant Name");
                m_dTblObj.Columns["Assistant Name"].SetOrdinal(8);
            }

            // From here on, each target ordinal i is valid. Ordinals 0 to i-1 already hold the
            // earlier names, and this column, whether found or just added, sits at i or beyond, so
            // the column count is at least i+1. For ordinal 9 that means at least 10 columns.
            if (m_dTblObj.Columns.IndexOf("Business Postal Code") != -1)
                m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9);
            else
            {
                m_dTblObj.Columns.Add("Business Postal Code");
                m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9);
            }

            if (m_dTblObj.Columns.IndexOf("Home Postal Code") != -1)
                m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10);
            else
            {
                m_dTblObj.Columns.Add("Home Postal Code");
                m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10);
            }

            if (m_dTblObj.Columns.IndexOf("Other Postal Code") != -1)
                m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11);
            else
            {
                m_dTblObj.Columns.Add("Other Postal Code");
                m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11);
            }

            if (m_dTblObj.Columns.IndexOf("Business Telephone") != -1)
                m_dTblObj.Columns["Business Telephone"].SetOrdinal(12);
            else
            {
                m_dTblObj.Columns.Add("Business Telephone");
                m_dTblObj.Columns["Business Telephone"].SetOrdinal(12);
            }

            // Matching is by name, so a column spelled differently in the table, for example
            // Business Phone 2 with a space, is not found. A new empty column is then added at 13,
            // and the differently spelled one ends up after ordinal 45 with its values intact.
            if (m_dTblObj.Columns.IndexOf("Business Phone2") != -1)
                m_dTblObj.Columns["Business Phone2"].SetOrdinal(13);
            else
            {
                m_dTblObj.Columns.Add("Business Phone2");
                m_dTblObj.Columns["Business Phone2"].SetOrdinal(13);
            }

            if (m_dTblObj.Columns.IndexOf("Assistant Phone") != -1)
                m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14);
            else
            {
                m_dTblObj.Columns.Add("Assistant Phone");
                m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14);
            }

            if (m_dTblObj.Columns.IndexOf("Company Main Phone") != -1)
                m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15);
            else
            {
                m_dTblObj.Columns.Add("Company Main Phone");
                m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15);
            }

            if (m_dTblObj.Columns.IndexOf("Home Telephone") != -1)
                m_dTblObj.Columns["Home Telephone"].SetOrdinal(16);
            else
            {
                m_dTblObj.Columns.Add("Home Telephone");
                m_dTblObj.Columns["Home Telephone"].SetOrdinal(16);
            }

            if (m_dTblObj.Columns.IndexOf("Home Phone2") != -1)
                m_dTblObj.Columns["Home Phone2"].SetOrdinal(17);
            else
            {
                m_dTblObj.Columns.Add("Home Phone2");
                m_dTblObj.Columns["Home Phone2"].SetOrdinal(17);
            }

            // Each block looks its own name up afresh. Whether Mobile Phone existed before has no
            // bearing on the next block's branch or on the ordinal it uses.
            if (m_dTblObj.Columns.IndexOf("Mobile Phone") != -1)
                m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18);
            else
            {
                m_dTblObj.Columns.Add("Mobile Phone");
                m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18);
            }

            if (m_dTblObj.Columns.IndexOf("Car Phone") != -1)
                m_dTblObj.Columns["Car Phone"].SetOrdinal(19);
            else
            {
                m_dTblObj.Columns.Add("Car Phone");
                m_dTblObj.Columns["Car Phone"].SetOrdinal(19);
            }

            if (m_dTblObj.Columns.IndexOf("Radio Phone") != -1)
                m_dTblObj.Columns["Radio Phone"].SetOrdinal(20);
            else
            {
                m_dTblObj.Columns.Add("Radio Phone");
                m_dTblObj.Columns["Radio Phone"].SetOrdinal(20);
            }

            if (m_dTblObj.Columns.IndexOf("Pager Phone") != -1)
                m_dTblObj.Columns["Pager Phone"].SetOrdinal(21);
            else
            {
                m_dTblObj.Columns.Add("Pager Phone");
                m_dTblObj.Columns["Pager Phone"].SetOrdinal(21);
            }

            if (m_dTblObj.Columns.IndexOf("Callback Telephone") != -1)
                m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22);
            else
            {
                m_dTblObj.Columns.Add("Callback Telephone");
                m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22);
            }

            if (m_dTblObj.Columns.IndexOf("Telex Number") != -1)
                m_dTblObj.Columns["Telex Number"].SetOrdinal(23);
            else
            {
                m_dTblObj.Columns.Add("Telex Number");
                m_dTblObj.Columns["Telex Number"].SetOrdinal(23);
            }

            // The slash is simply part of the column name. The lookup, Add and the indexer all use
            // the same string, so both branches refer to one column.
            if (m_dTblObj.Columns.IndexOf("TTY/TDD Phone") != -1)
                m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24);
            else
            {
                m_dTblObj.Columns.Add("TTY/TDD Phone");
                m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24);
            }

            if (m_dTblObj.Columns.IndexOf("ISDN Number") != -1)
                m_dTblObj.Columns["ISDN Number"].SetOrdinal(25);
            else
            {
                m_dTblObj.Columns.Add("ISDN Number");
                m_dTblObj.Columns["ISDN Number"].SetOrdinal(25);
            }

            if (m_dTblObj.Columns.IndexOf("Other Phone") != -1)
                m_dTblObj.Columns["Other Phone"].SetOrdinal(26);
            else
            {
                m_dTblObj.Columns.Add("Other Phone");
                m_dTblObj.Columns["Other Phone"].SetOrdinal(26);
            }

            if (m_dTblObj.Columns.IndexOf("Primary Telephone") != -1)
                m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27);
            else
            {
                m_dTblObj.Columns.Add("Primary Telephone");
                m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27);
            }

            if (m_dTblObj.Columns.IndexOf("Business Fax") != -1)
                m_dTblObj.Columns["Business Fax"].SetOrdinal(28);
            else
            {
                m_dTblObj.Columns.Add("Business Fax");
                m_dTblObj.Columns["Business Fax"].SetOrdinal(28);
            }

            if (m_dTblObj.Columns.IndexOf("Home Fax") != -1)
                m_dTblObj.Columns["Home Fax"].SetOrdinal(29);
            else
            {
                m_dTblObj.Columns.Add("Home Fax");
                m_dTblObj.Columns["Home Fax"].SetOrdinal(29);
            }

            if (m_dTblObj.Columns.IndexOf("Email Address 1 Address") != -1)
                m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30);
            else
            {
                m_dTblObj.Columns.Add("Email Address 1 Address");
                m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30);
            }

            if (m_dTblObj.Columns.IndexOf("Ftp Site") != -1)
                m_dTblObj.Columns["Ftp Site"].SetOrdinal(31);
            else
            {
                m_dTblObj.Columns.Add("Ftp Site");
                m_dTblObj.Columns["Ftp Site"].SetOrdinal(31);
            }

            if (m_dTblObj.Columns.IndexOf("Business Home Page") != -1)
                m_dTblObj.Columns["Business Home Page"].SetOrdinal(32);
            else
            {
                m_dTblObj.Columns.Add("Business Home Page");
                m_dTblObj.Columns["Business Home Page"].SetOrdinal(32);
            }

            if (m_dTblObj.Columns.IndexOf("Personal Home Page") != -1)
                m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33);
            else
            {
                m_dTblObj.Columns.Add("Personal Home Page");
                m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33);
            }

            if (m_dTblObj.Columns.IndexOf("Folder Name") != -1)
                m_dTblObj.Columns["Folder Name"].SetOrdinal(34);
            else
            {
                m_dTblObj.Columns.Add("Folder Name");
                m_dTblObj.Columns["Folder Name"].SetOrdinal(34);
            }

            // Ordinals 35 to 40 place two groups of three names in the same pattern, and the
            // second group repeats the first with a Second prefix. Each name is handled on its
            // own, so one group can already exist in the table while the other is added empty.
            if (m_dTblObj.Columns.IndexOf("Sender Structure Name") != -1)
                m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35);
            else
            {
                m_dTblObj.Columns.Add("Sender Structure Name");
                m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35);
            }

            if (m_dTblObj.Columns.IndexOf("Sender Access Method") != -1)
                m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36);
            else
            {
                m_dTblObj.Columns.Add("Sender Access Method");
                m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36);
            }

            if (m_dTblObj.Columns.IndexOf("Sender Address") != -1)
                m_dTblObj.Columns["Sender Address"].SetOrdinal(37);
            else
            {
                m_dTblObj.Columns.Add("Sender Address");
                m_dTblObj.Columns["Sender Address"].SetOrdinal(37);
            }

            if (m_dTblObj.Columns.IndexOf("Second Sender Structure Name") != -1)
                m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Structure Name");
                m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38);
            }

            if (m_dTblObj.Columns.IndexOf("Second Sender Access Method") != -1)
                m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Access Method");
                m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39);
            }

            if (m_dTblObj.Columns.IndexOf("Second Sender Address") != -1)
                m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Address");
                m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
            }

            // When added here, the date columns are string columns like all the others. An
            // existing column keeps whatever DataType it already had, because SetOrdinal changes
            // only position, never type or values.
            if (m_dTblObj.Columns.IndexOf("Creation Date") != -1)
                m_dTblObj.Columns["Creation Date"].SetOrdinal(41);
            else
            {
                m_dTblObj.Columns.Add("Creation Date");
                m_dTblObj.Columns["Creation Date"].SetOrdinal(41);
            }

            if (m_dTblObj.Columns.IndexOf("Modification Date") != -1)
                m_dTblObj.Columns["Modification Date"].SetOrdinal(42);
            else
            {
                m_dTblObj.Columns.Add("Modification Date");
                m_dTblObj.Columns["Modification Date"].SetOrdinal(42);
            }

            if (m_dTblObj.Columns.IndexOf("Contact Account Name") != -1)
                m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43);
            else
            {
                m_dTblObj.Columns.Add("Contact Account Name");
                m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43);
            }

            if (m_dTblObj.Columns.IndexOf("Anniversary") != -1)
                m_dTblObj.Columns["Anniversary"].SetOrdinal(44);
            else
            {
                m_dTblObj.Columns.Add("Anniversary");
                m_dTblObj.Columns["Anniversary"].SetOrdinal(44);
            }

            // This is the last slot. After it, ordinals 0 to 45 are fixed, and any other columns
            // the table already had sit at 46 and up in their previous relative order, because
            // each move shifted them right as a block. The method returns nothing, so the caller
            // sees the change on the same table object.
            if (m_dTblObj.Columns.IndexOf("Birthday") != -1)
                m_dTblObj.Columns["Birthday"].SetOrdinal(45);
            else
            {
                m_dTblObj.Columns.Add("Birthday");
                m_dTblObj.Columns["Birthday"].SetOrdinal(45);
            }
            #endregion
        }

        /// <summary>
        /// Applies the same 46 names at the same ordinals as reorderEmailTblColumn, block for
        /// block, so both tables come out with identical leading columns. The two lists are
        /// separate code, so editing one leaves the other unchanged, and both must be edited
        /// together if the layouts are to match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void reorderContactTblColumn(DataTable m_dTblObj)
        {
            #region Column_Manipulation
            // The lookup rule is the same as in the first method: -1 from IndexOf means the name
            // is absent, which leads to adding an empty string column at the last ordinal before
            // moving it to 0.
            if (m_dTblObj.Columns.IndexOf("Title") != -1)
                m_dTblObj.Columns["Title"].SetOrdinal(0);
            else
            {
                // The SetOrdinal(0) right after Add is needed because Add alone leaves the column
                // last. Every later step relies on Title being at 0 so that its own target ordinal
                // stays within range.
                m_dTblObj.Columns.Add("Title");
                m_dTblObj.Columns["Title"].SetOrdinal(0);
            }

            if (m_dTblObj.Columns.IndexOf("First Name") != -1)
                m_dTblObj.Columns["First Name"].SetOrdinal(1);
            else
            {
                m_dTblObj.Columns.Add("First Name");
                m_dTblObj.Columns["First Name"].SetOrdinal(1);
            }

            if (m_dTblObj.Columns.IndexOf("Nickname") != -1)
                m_dTblObj.Columns["Nickname"].SetOrdinal(2);
            else
            {
                m_dTblObj.Columns.Add("Nickname");
                m_dTblObj.Columns["Nickname"].SetOrdinal(2);
            }

            if (m_dTblObj.Columns.IndexOf("Job Title") != -1)
                m_dTblObj.Columns["Job Title"].SetOrdinal(3);
            else
            {
                m_dTblObj.Columns.Add("Job Title");
                m_dTblObj.Columns["Job Title"].SetOrdinal(3);
            }

            if (m_dTblObj.Columns.IndexOf("Profession") != -1)
                m_dTblObj.Columns["Profession"].SetOrdinal(4);
            else
            {
                m_dTblObj.Columns.Add("Profession");
                m_dTblObj.Columns["Profession"].SetOrdinal(4);
            }

            if (m_dTblObj.Columns.IndexOf("Company Name") != -1)
                m_dTblObj.Columns["Company Name"].SetOrdinal(5);
            else
            {
                m_dTblObj.Columns.Add("Company Name");
                m_dTblObj.Columns["Company Name"].SetOrdinal(5);
            }

            if (m_dTblObj.Columns.IndexOf("Department") != -1)
                m_dTblObj.Columns["Department"].SetOrdinal(6);
            else
            {
                m_dTblObj.Columns.Add("Department");
                m_dTblObj.Columns["Department"].SetOrdinal(6);
            }

            if (m_dTblObj.Columns.IndexOf("Manager Name") != -1)
                m_dTblObj.Columns["Manager Name"].SetOrdinal(7);
            else
            {
                m_dTblObj.Columns.Add("Manager Name");
                m_dTblObj.Columns["Manager Name"].SetOrdinal(7);
            }

            if (m_dTblObj.Columns.IndexOf("Assistant Name") != -1)
                m_dTblObj.Columns["Assistant Name"].SetOrdinal(8);
            else
            {
                m_dTblObj.Columns.Add("Assistant Name");
                m_dTblObj.Columns["Assistant Name"].SetOrdinal(8);
            }

            // Ordinal 9 relies on the nine names before it already being in place. If an earlier
            // block is removed without renumbering the later ordinals, a table that started with
            // few columns can reach a SetOrdinal whose index equals the column count, which throws
            // ArgumentOutOfRangeException.
            if (m_dTblObj.Columns.IndexOf("Business Postal Code") != -1)
                m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9);
            else
            {
                m_dTblObj.Columns.Add("Business Postal Code");
                m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9);
            }

            if (m_dTblObj.Columns.IndexOf("Home Postal Code") != -1)
                m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10);
            else
            {
                m_dTblObj.Columns.Add("Home Postal Code");
                m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10);
            }

            if (m_dTblObj.Columns.IndexOf("Other Postal Code") != -1)
                m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11);
            else
            {
                m_dTblObj.Columns.Add("Other Postal Code");
                m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11);
            }

            if (m_dTblObj.Columns.IndexOf("Business Telephone") != -1)
                m_dTblObj.Columns["Business Telephone"].SetOrdinal(12);
            else
            {
                m_dTblObj.Columns.Add("Business Telephone");
                m_dTblObj.Columns["Business Telephone"].SetOrdinal(12);
            }

            if (m_dTblObj.Columns.IndexOf("Business Phone2") != -1)
                m_dTblObj.Columns["Business Phone2"].SetOrdinal(13);
            else
            {
                m_dTblObj.Columns.Add("Business Phone2");
                m_dTblObj.Columns["Business Phone2"].SetOrdinal(13);
            }

            if (m_dTblObj.Columns.IndexOf("Assistant Phone") != -1)
                m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14);
            else
            {
                m_dTblObj.Columns.Add("Assistant Phone");
                m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14);
            }

            if (m_dTblObj.Columns.IndexOf("Company Main Phone") != -1)
                m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15);
            else
            {
                m_dTblObj.Columns.Add("Company Main Phone");
                m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15);
            }

            if (m_dTblObj.Columns.IndexOf("Home Telephone") != -1)
                m_dTblObj.Columns["Home Telephone"].SetOrdinal(16);
            else
            {
                m_dTblObj.Columns.Add("Home Telephone");
                m_dTblObj.Columns["Home Telephone"].SetOrdinal(16);
            }

            if (m_dTblObj.Columns.IndexOf("Home Phone2") != -1)
                m_dTblObj.Columns["Home Phone2"].SetOrdinal(17);
            else
            {
                m_dTblObj.Columns.Add("Home Phone2");
                m_dTblObj.Columns["Home Phone2"].SetOrdinal(17);
            }

            // Each block costs one name lookup plus at most one add and one move. Every move
            // renumbers the columns it shifts, so on a wide table the work grows with the number
            // of columns times the 46 blocks.
            if (m_dTblObj.Columns.IndexOf("Mobile Phone") != -1)
                m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18);
            else
            {
                m_dTblObj.Columns.Add("Mobile Phone");
                m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18);
            }

            if (m_dTblObj.Columns.IndexOf("Car Phone") != -1)
                m_dTblObj.Columns["Car Phone"].SetOrdinal(19);
            else
            {
                m_dTblObj.Columns.Add("Car Phone");
                m_dTblObj.Columns["Car Phone"].SetOrdinal(19);
            }

            if (m_dTblObj.Columns.IndexOf("Radio Phone") != -1)
                m_dTblObj.Columns["Radio Phone"].SetOrdinal(20);
            else
            {
                m_dTblObj.Columns.Add("Radio Phone");
                m_dTblObj.Columns["Radio Phone"].SetOrdinal(20);
            }

            if (m_dTblObj.Columns.IndexOf("Pager Phone") != -1)
                m_dTblObj.Columns["Pager Phone"].SetOrdinal(21);
            else
            {
                m_dTblObj.Columns.Add("Pager Phone");
                m_dTblObj.Columns["Pager Phone"].SetOrdinal(21);
            }

            if (m_dTblObj.Columns.IndexOf("Callback Telephone") != -1)
                m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22);
            else
            {
                m_dTblObj.Columns.Add("Callback Telephone");
                m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22);
            }

            if (m_dTblObj.Columns.IndexOf("Telex Number") != -1)
                m_dTblObj.Columns["Telex Number"].SetOrdinal(23);
            else
            {
                m_dTblObj.Columns.Add("Telex Number");
                m_dTblObj.Columns["Telex Number"].SetOrdinal(23);
            }

            if (m_dTblObj.Columns.IndexOf("TTY/TDD Phone") != -1)
                m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24);
            else
            {
                m_dTblObj.Columns.Add("TTY/TDD Phone");
                m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24);
            }

            if (m_dTblObj.Columns.IndexOf("ISDN Number") != -1)
                m_dTblObj.Columns["ISDN Number"].SetOrdinal(25);
            else
            {
                m_dTblObj.Columns.Add("ISDN Number");
                m_dTblObj.Columns["ISDN Number"].SetOrdinal(25);
            }

            if (m_dTblObj.Columns.IndexOf("Other Phone") != -1)
                m_dTblObj.Columns["Other Phone"].SetOrdinal(26);
            else
            {
                m_dTblObj.Columns.Add("Other Phone");
                m_dTblObj.Columns["Other Phone"].SetOrdinal(26);
            }

            if (m_dTblObj.Columns.IndexOf("Primary Telephone") != -1)
                m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27);
            else
            {
                m_dTblObj.Columns.Add("Primary Telephone");
                m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27);
            }

            if (m_dTblObj.Columns.IndexOf("Business Fax") != -1)
                m_dTblObj.Columns["Business Fax"].SetOrdinal(28);
            else
            {
                m_dTblObj.Columns.Add("Business Fax");
                m_dTblObj.Columns["Business Fax"].SetOrdinal(28);
            }

            if (m_dTblObj.Columns.IndexOf("Home Fax") != -1)
                m_dTblObj.Columns["Home Fax"].SetOrdinal(29);
            else
            {
                m_dTblObj.Columns.Add("Home Fax");
                m_dTblObj.Columns["Home Fax"].SetOrdinal(29);
            }

            // Existing values in this column are kept while it moves. SetOrdinal changes the
            // column's position for every row at once, so no per-row copy is needed.
            if (m_dTblObj.Columns.IndexOf("Email Address 1 Address") != -1)
                m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30);
            else
            {
                m_dTblObj.Columns.Add("Email Address 1 Address");
                m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30);
            }

            if (m_dTblObj.Columns.IndexOf("Ftp Site") != -1)
                m_dTblObj.Columns["Ftp Site"].SetOrdinal(31);
            else
            {
                m_dTblObj.Columns.Add("Ftp Site");
                m_dTblObj.Columns["Ftp Site"].SetOrdinal(31);
            }

            if (m_dTblObj.Columns.IndexOf("Business Home Page") != -1)
                m_dTblObj.Columns["Business Home Page"].SetOrdinal(32);
            else
            {
                m_dTblObj.Columns.Add("Business Home Page");
                m_dTblObj.Columns["Business Home Page"].SetOrdinal(32);
            }

            if (m_dTblObj.Columns.IndexOf("Personal Home Page") != -1)
                m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33);
            else
            {
                m_dTblObj.Columns.Add("Personal Home Page");
                m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33);
            }

            if (m_dTblObj.Columns.IndexOf("Folder Name") != -1)
                m_dTblObj.Columns["Folder Name"].SetOrdinal(34);
            else
            {
                m_dTblObj.Columns.Add("Folder Name");
                m_dTblObj.Columns["Folder Name"].SetOrdinal(34);
            }

            if (m_dTblObj.Columns.IndexOf("Sender Structure Name") != -1)
                m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35);
            else
            {
                m_dTblObj.Columns.Add("Sender Structure Name");
                m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35);
            }

            if (m_dTblObj.Columns.IndexOf("Sender Access Method") != -1)
                m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36);
            else
            {
                m_dTblObj.Columns.Add("Sender Access Method");
                m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36);
            }

            if (m_dTblObj.Columns.IndexOf("Sender Address") != -1)
                m_dTblObj.Columns["Sender Address"].SetOrdinal(37);
            else
            {
                m_dTblObj.Columns.Add("Sender Address");
                m_dTblObj.Columns["Sender Address"].SetOrdinal(37);
            }

            if (m_dTblObj.Columns.IndexOf("Second Sender Structure Name") != -1)
                m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Structure Name");
                m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38);
            }

            if (m_dTblObj.Columns.IndexOf("Second Sender Access Method") != -1)
                m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Access Method");
                m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39);
            }

            // Ordinal 40 closes the second group of three names. If the table held only the first
            // group, these three are appended empty, and rows stay DBNull in them unless the code
            // that fills rows assigns them.
            if (m_dTblObj.Columns.IndexOf("Second Sender Address") != -1)
                m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
            else
            {
                m_dTblObj.Columns.Add("Second Sender Address");
                m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
            }

            if (m_dTblObj.Columns.IndexOf("Creation Date") != -1)
                m_dTblObj.Columns["Creation Date"].SetOrdinal(41);
            else
            {
                m_dTblObj.Columns.Add("Creation Date");
                m_dTblObj.Columns["Creation Date"].SetOrdinal(41);
            }

            if (m_dTblObj.Columns.IndexOf("Modification Date") != -1)
                m_dTblObj.Columns["Modification Date"].SetOrdinal(42);
            else
            {
                m_dTblObj.Columns.Add("Modification Date");
                m_dTblObj.Columns["Modification Date"].SetOrdinal(42);
            }

            if (m_dTblObj.Columns.IndexOf("Contact Account Name") != -1)
                m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43);
            else
            {
                m_dTblObj.Columns.Add("Contact Account Name");
                m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43);
            }

            if (m_dTblObj.Columns.IndexOf("Anniversary") != -1)
                m_dTblObj.Columns["Anniversary"].SetOrdinal(44);
            else
            {
                m_dTblObj.Columns.Add("Anniversary");
                m_dTblObj.Columns["Anniversary"].SetOrdinal(44);
            }

            // This is the final block, at ordinal 45. Starting from a table with no columns at
            // all, the method ends with exactly 46 columns, all of them empty string columns in
            // the listed order.
            if (m_dTblObj.Columns.IndexOf("Birthday") != -1)
                m_dTblObj.Columns["Birthday"].SetOrdinal(45);
            else
            {
                m_dTblObj.Columns.Add("Birthday");
                m_dTblObj.Columns["Birthday"].SetOrdinal(45);
            }
            #endregion
        }

        /// <summary>
        /// Appends one row for the given item to the table. NewRow gives the row the table's
        /// columns as they are at the moment of the call, and the row stays detached until
        /// Rows.Add. The item is passed by reference to ReadDataRowFromMessageItem along with the
        /// row. Any exception from filling or from adding is logged and swallowed, so the caller
        /// gets no sign of failure and the table simply lacks that row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addRowToTable(ref MessageItem f_contItemObj, int f_iMailItemType, DataTable m_dTblObj)
        {
            string m_updatedAttachment = string.Empty;
            string m_attachmentPath = string.Empty;
            Object m_objMissing = new Object();
            // The try covers creating, filling and attaching the row, so a failure at any of these
            // stages ends in the same catch.
            try
            {
                DataRow workRow;
                DataColumn IDColumn = new DataColumn();
                // The row must come from this same table, because Rows.Add rejects a row that
                // belongs to another table. Its fields start at each column's default value, which
                // is DBNull for the columns the reorder methods add.
                workRow = m_dTblObj.NewRow();
                #region RowValue
                // workRow is passed by reference, so the callee may replace it, and whatever it
                // refers to afterward is what gets added. If the call throws, control jumps to the
                // catch and the partly filled row is dropped without being attached.
                ReadDataRowFromMessageItem(ref f_contItemObj, ref workRow);
                #endregion

                // Attaching can fail on its own, for example when the table defines a unique or
                // non-null constraint that the row breaks. That exception also lands in the catch
                // below, and the row is not kept.
                m_dTblObj.Rows.Add(workRow);

            }
            catch (Exception e)
            {
                // Only the exception message is logged, at fatal level, and execution continues.
                // The stack trace and the failing item are not written, and nothing is rethrown,
                // so the caller returns normally.
                m_objLogFile.Fatal("addRowToTable : Exception : " + e.Message);
            }
        }



    }


}
