/*
 * Arranges and fills DataTables of message data: two methods force a fixed list of 46 named
 * columns into positions 0 through 45, adding any that are missing, and a third builds one row
 * from a MessageItem and appends it to a table. Both reorder methods carry the same column names
 * at the same positions, so the tables they shape share one leading layout. Columns a table
 * already has that are not in the list keep their relative order and end up after position 45.
 * Each method catches any exception, writes its message and stack trace through m_objLogFile.Fatal
 * and returns normally, so callers get no failure signal and may be left with a partly reordered
 * table or a missing row.
 */
using System;
using System.Data;


using System.Runtime;

namespace PrinoVex.Recovery.Email 
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Places each listed column at its ordinal, in ascending order, adding the column first
        /// when the table lacks it. Going upward keeps earlier work intact: after the step for
        /// ordinal k, positions 0 through k hold the listed columns in order, and later moves only
        /// shift columns above them. Example: [Subject, First Name, Body] becomes [Title, Subject,
        /// First Name, Body] after step 0, [Title, First Name, Subject, Body] after step 1, and
        /// [Title, First Name, Nickname, Subject, Body] after step 2. After step 45, Subject and
        /// Body sit at 46 and 47. NoInlining keeps the method as its own frame in stack traces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void reorderEmailTblColumn(DataTable m_dTblObj)
        {
            // There is no rollback: if a step throws, the steps before it stay applied, and the
            // remaining columns are neither added nor moved.
            try
            {
                // Columns.Add with only a name creates a string-typed column at the end of the
                // collection, and any rows already in the table get DBNull in it. The new column
                // is then moved from the end to ordinal 0. When Title already exists, its data
                // type and values are kept and only its position changes.
                if (m_dTblObj.Columns.IndexOf("Title") != -1) m_dTblObj.Columns["Title"].SetOrdinal(0); else { m_dTblObj.Columns.Add("Title"); m_dTblObj.Columns["Title"].SetOrdinal(0); }
                // SetOrdinal moving a column from position p down to 1 shifts the columns at
                // positions 1 through p-1 up by one; Title, at 0, lies below the target and stays
                // put. If the column is already at 1, nothing moves.
                if (m_dTblObj.Columns.IndexOf("First Name") != -1) m_dTblObj.Columns["First Name"].SetOrdinal(1); else { m_dTblObj.Columns.Add("First Name"); m_dTblObj.Columns["First Name"].SetOrdinal(1); }
                if (m_dTblObj.Columns.IndexOf("Nickname") != -1) m_dTblObj.Columns["Nickname"].SetOrdinal(2); else { m_dTblObj.Columns.Add("Nickname"); m_dTblObj.Columns["Nickname"].SetOrdinal(2); }
                if (m_dTblObj.Columns.IndexOf("Job Title") != -1) m_dTblObj.Columns["Job Title"].SetOrdinal(3); else { m_dTblObj.Columns.Add("Job Title"); m_dTblObj.Columns["Job Title"].SetOrdinal(3); }
                if (m_dTblObj.Columns.IndexOf("Profession") != -1) m_dTblObj.Columns["Profession"].SetOrdinal(4); else { m_dTblObj.Columns.Add("Profession"); m_dTblObj.Columns["Profession"].SetOrdinal(4); }
                if (m_dTblObj.Columns.IndexOf("Company Name") != -1) m_dTblObj.Columns["Company Name"].SetOrdinal(5); else { m_dTblObj.Columns.Add("Company Name"); m_dTblObj.Columns["Company Name"].SetOrdinal(5); }
                if (m_dTblObj.Columns.IndexOf("Department") != -1) m_dTblObj.Columns["Department"].SetOrdinal(6); else { m_dTblObj.Columns.Add("Department"); m_dTblObj.Columns["Department"].SetOrdinal(6); }
                if (m_dTblObj.Columns.IndexOf("Manager Name") != -1) m_dTblObj.Columns["Manager Name"].SetOrdinal(7); else { m_dTblObj.Columns.Add("Manager Name"); m_dTblObj.Columns["Manager Name"].SetOrdinal(7); }
                if (m_dTblObj.Columns.IndexOf("Assistant Name") != -1) m_dTblObj.Columns["Assistant Name"].SetOrdinal(8); else { m_dTblObj.Columns.Add("Assistant Name"); m_dTblObj.Columns["Assistant Name"].SetOrdinal(8); }
                if (m_dTblObj.Columns.IndexOf("Business Postal Code") != -1) m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9); else { m_dTblObj.Columns.Add("Business Postal Code"); m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9); }
                if (m_dTblObj.Columns.IndexOf("Home Postal Code") != -1) m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10); else { m_dTblObj.Columns.Add("Home Postal Code"); m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10); }
                if (m_dTblObj.Columns.IndexOf("Other Postal Code") != -1) m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11); else { m_dTblObj.Columns.Add("Other Postal Code"); m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11); }
                // Every line repeats its column name three times: in IndexOf, in Add and in the
                // indexer. Editing only one copy breaks the line: if the lookup finds nothing and
                // Add uses a different string, the indexer returns null, the resulting exception
                // is caught below, and every column after this point keeps its old position.
                if (m_dTblObj.Columns.IndexOf("Business Telephone") != -1) m_dTblObj.Columns["Business Telephone"].SetOrdinal(12); else { m_dTblObj.Columns.Add("Business Telephone"); m_dTblObj.Columns["Business Telephone"].SetOrdinal(12); }
                if (m_dTblObj.Columns.IndexOf("Business Phone2") != -1) m_dTblObj.Columns["Business Phone2"].SetOrdinal(13); else { m_dTblObj.Columns.Add("Business Phone2"); m_dTblObj.Columns["Business Phone2"].SetOrdinal(13); }
                if (m_dTblObj.Columns.IndexOf("Assistant Phone") != -1) m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14); else { m_dTblObj.Columns.Add("Assistant Phone"); m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14); }
                if (m_dTblObj.Columns.IndexOf("Company Main Phone") != -1) m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15); else { m_dTblObj.Columns.Add("Company Main Phone"); m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15); }
                if (m_dTblObj.Columns.IndexOf("Home Telephone") != -1) m_dTblObj.Columns["Home Telephone"].SetOrdinal(16); else { m_dTblObj.Columns.Add("Home Telephone"); m_dTblObj.Columns["Home Telephone"].SetOrdinal(16); }
                if (m_dTblObj.Columns.IndexOf("Home Phone2") != -1) m_dTblObj.Columns["Home Phone2"].SetOrdinal(17); else { m_dTblObj.Columns.Add("Home Phone2"); m_dTblObj.Columns["Home Phone2"].SetOrdinal(17); }
                // SetOrdinal never gets an out-of-range value here: after step k-1 the table holds
                // at least k columns, and this step either finds a column that is not among them
                // or adds one, so the count is at least k+1 before the column is moved to ordinal
                // k.
                if (m_dTblObj.Columns.IndexOf("Mobile Phone") != -1) m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18); else { m_dTblObj.Columns.Add("Mobile Phone"); m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18); }
                if (m_dTblObj.Columns.IndexOf("Car Phone") != -1) m_dTblObj.Columns["Car Phone"].SetOrdinal(19); else { m_dTblObj.Columns.Add("Car Phone"); m_dTblObj.Columns["Car Phone"].SetOrdinal(19); }
                if (m_dTblObj.Columns.IndexOf("Radio Phone") != -1) m_dTblObj.Columns["Radio Phone"].SetOrdinal(20); else { m_dTblObj.Columns.Add("Radio Phone"); m_dTblObj.Columns["Radio Phone"].SetOrdinal(20); }
                if (m_dTblObj.Columns.IndexOf("Pager Phone") != -1) m_dTblObj.Columns["Pager Phone"].SetOrdinal(21); else { m_dTblObj.Columns.Add("Pager Phone"); m_dTblObj.Columns["Pager Phone"].SetOrdinal(21); }
                if (m_dTblObj.Columns.IndexOf("Callback Telephone") != -1) m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22); else { m_dTblObj.Columns.Add("Callback Telephone"); m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22); }
                if (m_dTblObj.Columns.IndexOf("Telex Number") != -1) m_dTblObj.Columns["Telex Number"].SetOrdinal(23); else { m_dTblObj.Columns.Add("Telex Number"); m_dTblObj.Columns["Telex Number"].SetOrdinal(23); }
                if (m_dTblObj.Columns.IndexOf("TTY/TDD Phone") != -1) m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24); else { m_dTblObj.Columns.Add("TTY/TDD Phone"); m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24); }
                if (m_dTblObj.Columns.IndexOf("ISDN Number") != -1) m_dTblObj.Columns["ISDN Number"].SetOrdinal(25); else { m_dTblObj.Columns.Add("ISDN Number"); m_dTblObj.Columns["ISDN Number"].SetOrdinal(25); }
                if (m_dTblObj.Columns.IndexOf("Other Phone") != -1) m_dTblObj.Columns["Other Phone"].SetOrdinal(26); else { m_dTblObj.Columns.Add("Other Phone"); m_dTblObj.Columns["Other Phone"].SetOrdinal(26); }
                if (m_dTblObj.Columns.IndexOf("Primary Telephone") != -1) m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27); else { m_dTblObj.Columns.Add("Primary Telephone"); m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27); }
                if (m_dTblObj.Columns.IndexOf("Business Fax") != -1) m_dTblObj.Columns["Business Fax"].SetOrdinal(28); else { m_dTblObj.Columns.Add("Business Fax"); m_dTblObj.Columns["Business Fax"].SetOrdinal(28); }
                if (m_dTblObj.Columns.IndexOf("Home Fax") != -1) m_dTblObj.Columns["Home Fax"].SetOrdinal(29); else { m_dTblObj.Columns.Add("Home Fax"); m_dTblObj.Columns["Home Fax"].SetOrdinal(29); }
                // Inserting a new name means renumbering every ordinal after it. If two lines
                // target the same ordinal, the later call pushes the earlier column up by one, and
                // the rest of the layout shifts with it.
                if (m_dTblObj.Columns.IndexOf("Email Address 1 Address") != -1) m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30); else { m_dTblObj.Columns.Add("Email Address 1 Address"); m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30); }
                if (m_dTblObj.Columns.IndexOf("Ftp Site") != -1) m_dTblObj.Columns["Ftp Site"].SetOrdinal(31); else { m_dTblObj.Columns.Add("Ftp Site"); m_dTblObj.Columns["Ftp Site"].SetOrdinal(31); }
                if (m_dTblObj.Columns.IndexOf("Business Home Page") != -1) m_dTblObj.Columns["Business Home Page"].SetOrdinal(32); else { m_dTblObj.Columns.Add("Business Home Page"); m_dTblObj.Columns["Business Home Page"].SetOrdinal(32); }
                if (m_dTblObj.Columns.IndexOf("Personal Home Page") != -1) m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33); else { m_dTblObj.Columns.Add("Personal Home Page"); m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33); }
                if (m_dTblObj.Columns.IndexOf("Folder Name") != -1) m_dTblObj.Columns["Folder Name"].SetOrdinal(34); else { m_dTblObj.Columns.Add("Folder Name"); m_dTblObj.Columns["Folder Name"].SetOrdinal(34); }
                // The sender columns come in two parallel groups of three, at ordinals 35 to 37
                // and 38 to 40. The second group mirrors the first name for name with a "Second"
                // prefix.
                if (m_dTblObj.Columns.IndexOf("Sender Structure Name") != -1) m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35); else { m_dTblObj.Columns.Add("Sender Structure Name"); m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35); }
                if (m_dTblObj.Columns.IndexOf("Sender Access Method") != -1) m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36); else { m_dTblObj.Columns.Add("Sender Access Method"); m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36); }
                if (m_dTblObj.Columns.IndexOf("Sender Address") != -1) m_dTblObj.Columns["Sender Address"].SetOrdinal(37); else { m_dTblObj.Columns.Add("Sender Address"); m_dTblObj.Columns["Sender Address"].SetOrdinal(37); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Structure Name") != -1) m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38); else { m_dTblObj.Columns.Add("Second Sender Structure Name"); m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Access Method") != -1) m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39); else { m_dTblObj.Columns.Add("Second Sender Access Method"); m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Address") != -1) m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40); else { m_dTblObj.Columns.Add("Second Sender Address"); m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40); }
                // A date column created by this fallback is string-typed, like every column added
                // here. A date column that already exists keeps whatever type it had.
                if (m_dTblObj.Columns.IndexOf("Creation Date") != -1) m_dTblObj.Columns["Creation Date"].SetOrdinal(41); else { m_dTblObj.Columns.Add("Creation Date"); m_dTblObj.Columns["Creation Date"].SetOrdinal(41); }
                if (m_dTblObj.Columns.IndexOf("Modification Date") != -1) m_dTblObj.Columns["Modification Date"].SetOrdinal(42); else { m_dTblObj.Columns.Add("Modification Date"); m_dTblObj.Columns["Modification Date"].SetOrdinal(42); }
                if (m_dTblObj.Columns.IndexOf("Contact Account Name") != -1) m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43); else { m_dTblObj.Columns.Add("Contact Account Name"); m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43); }
                if (m_dTblObj.Columns.IndexOf("Anniversary") != -1) m_dTblObj.Columns["Anniversary"].SetOrdinal(44); else { m_dTblObj.Columns.Add("Anniversary"); m_dTblObj.Columns["Anniversary"].SetOrdinal(44); }
                // Birthday takes the last fixed ordinal, 45. Any column not named in this list now
                // follows it, in the relative order it had before the call.
                if (m_dTblObj.Columns.IndexOf("Birthday") != -1) m_dTblObj.Columns["Birthday"].SetOrdinal(45); else { m_dTblObj.Columns.Add("Birthday"); m_dTblObj.Columns["Birthday"].SetOrdinal(45); }
            }
            catch (Exception ex)
            {
                // The exception is logged in two calls, message first and then stack trace, and is
                // not rethrown. The caller continues with whatever column order the completed
                // steps produced.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs the same 46 names, in the same order and at the same ordinals, as
        /// reorderEmailTblColumn. The two tables keep matching leading columns only while both
        /// lists are edited together. It relies on the same ascending-order rule: each SetOrdinal
        /// call targets a position above every column already placed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void reorderContactTblColumn(DataTable m_dTblObj)
        {
            // As in the email variant, a failure partway through leaves the earlier placements in
            // effect, and the later columns are neither added nor moved.
            try
            {
                // An existing Title keeps its type and data and only moves. A missing one is
                // created as a string column and gets DBNull in every existing row before it moves
                // to position 0.
                if (m_dTblObj.Columns.IndexOf("Title") != -1) m_dTblObj.Columns["Title"].SetOrdinal(0); else { m_dTblObj.Columns.Add("Title"); m_dTblObj.Columns["Title"].SetOrdinal(0); }
                if (m_dTblObj.Columns.IndexOf("First Name") != -1) m_dTblObj.Columns["First Name"].SetOrdinal(1); else { m_dTblObj.Columns.Add("First Name"); m_dTblObj.Columns["First Name"].SetOrdinal(1); }
                if (m_dTblObj.Columns.IndexOf("Nickname") != -1) m_dTblObj.Columns["Nickname"].SetOrdinal(2); else { m_dTblObj.Columns.Add("Nickname"); m_dTblObj.Columns["Nickname"].SetOrdinal(2); }
                if (m_dTblObj.Columns.IndexOf("Job Title") != -1) m_dTblObj.Columns["Job Title"].SetOrdinal(3); else { m_dTblObj.Columns.Add("Job Title"); m_dTblObj.Columns["Job Title"].SetOrdinal(3); }
                if (m_dTblObj.Columns.IndexOf("Profession") != -1) m_dTblObj.Columns["Profession"].SetOrdinal(4); else { m_dTblObj.Columns.Add("Profession"); m_dTblObj.Columns["Profession"].SetOrdinal(4); }
                if (m_dTblObj.Columns.IndexOf("Company Name") != -1) m_dTblObj.Columns["Company Name"].SetOrdinal(5); else { m_dTblObj.Columns.Add("Company Name"); m_dTblObj.Columns["Company Name"].SetOrdinal(5); }
                if (m_dTblObj.Columns.IndexOf("Department") != -1) m_dTblObj.Columns["Department"].SetOrdinal(6); else { m_dTblObj.Columns.Add("Department"); m_dTblObj.Columns["Department"].SetOrdinal(6); }
                if (m_dTblObj.Columns.IndexOf("Manager Name") != -1) m_dTblObj.Columns["Manager Name"].SetOrdinal(7); else { m_dTblObj.Columns.Add("Manager Name"); m_dTblObj.Columns["Manager Name"].SetOrdinal(7); }
                if (m_dTblObj.Columns.IndexOf("Assistant Name") != -1) m_dTblObj.Columns["Assistant Name"].SetOrdinal(8); else { m_dTblObj.Columns.Add("Assistant Name"); m_dTblObj.Columns["Assistant Name"].SetOrdinal(8); }
                if (m_dTblObj.Columns.IndexOf("Business Postal Code") != -1) m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9); else { m_dTblObj.Columns.Add("Business Postal Code"); m_dTblObj.Columns["Business Postal Code"].SetOrdinal(9); }
                if (m_dTblObj.Columns.IndexOf("Home Postal Code") != -1) m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10); else { m_dTblObj.Columns.Add("Home Postal Code"); m_dTblObj.Columns["Home Postal Code"].SetOrdinal(10); }
                if (m_dTblObj.Columns.IndexOf("Other Postal Code") != -1) m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11); else { m_dTblObj.Columns.Add("Other Postal Code"); m_dTblObj.Columns["Other Postal Code"].SetOrdinal(11); }
                if (m_dTblObj.Columns.IndexOf("Business Telephone") != -1) m_dTblObj.Columns["Business Telephone"].SetOrdinal(12); else { m_dTblObj.Columns.Add("Business Telephone"); m_dTblObj.Columns["Business Telephone"].SetOrdinal(12); }
                if (m_dTblObj.Columns.IndexOf("Business Phone2") != -1) m_dTblObj.Columns["Business Phone2"].SetOrdinal(13); else { m_dTblObj.Columns.Add("Business Phone2"); m_dTblObj.Columns["Business Phone2"].SetOrdinal(13); }
                if (m_dTblObj.Columns.IndexOf("Assistant Phone") != -1) m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14); else { m_dTblObj.Columns.Add("Assistant Phone"); m_dTblObj.Columns["Assistant Phone"].SetOrdinal(14); }
                if (m_dTblObj.Columns.IndexOf("Company Main Phone") != -1) m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15); else { m_dTblObj.Columns.Add("Company Main Phone"); m_dTblObj.Columns["Company Main Phone"].SetOrdinal(15); }
                if (m_dTblObj.Columns.IndexOf("Home Telephone") != -1) m_dTblObj.Columns["Home Telephone"].SetOrdinal(16); else { m_dTblObj.Columns.Add("Home Telephone"); m_dTblObj.Columns["Home Telephone"].SetOrdinal(16); }
                if (m_dTblObj.Columns.IndexOf("Home Phone2") != -1) m_dTblObj.Columns["Home Phone2"].SetOrdinal(17); else { m_dTblObj.Columns.Add("Home Phone2"); m_dTblObj.Columns["Home Phone2"].SetOrdinal(17); }
                if (m_dTblObj.Columns.IndexOf("Mobile Phone") != -1) m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18); else { m_dTblObj.Columns.Add("Mobile Phone"); m_dTblObj.Columns["Mobile Phone"].SetOrdinal(18); }
                if (m_dTblObj.Columns.IndexOf("Car Phone") != -1) m_dTblObj.Columns["Car Phone"].SetOrdinal(19); else { m_dTblObj.Columns.Add("Car Phone"); m_dTblObj.Columns["Car Phone"].SetOrdinal(19); }
                if (m_dTblObj.Columns.IndexOf("Radio Phone") != -1) m_dTblObj.Columns["Radio Phone"].SetOrdinal(20); else { m_dTblObj.Columns.Add("Radio Phone"); m_dTblObj.Columns["Radio Phone"].SetOrdinal(20); }
                if (m_dTblObj.Columns.IndexOf("Pager Phone") != -1) m_dTblObj.Columns["Pager Phone"].SetOrdinal(21); else { m_dTblObj.Columns.Add("Pager Phone"); m_dTblObj.Columns["Pager Phone"].SetOrdinal(21); }
                if (m_dTblObj.Columns.IndexOf("Callback Telephone") != -1) m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22); else { m_dTblObj.Columns.Add("Callback Telephone"); m_dTblObj.Columns["Callback Telephone"].SetOrdinal(22); }
                if (m_dTblObj.Columns.IndexOf("Telex Number") != -1) m_dTblObj.Columns["Telex Number"].SetOrdinal(23); else { m_dTblObj.Columns.Add("Telex Number"); m_dTblObj.Columns["Telex Number"].SetOrdinal(23); }
                if (m_dTblObj.Columns.IndexOf("TTY/TDD Phone") != -1) m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24); else { m_dTblObj.Columns.Add("TTY/TDD Phone"); m_dTblObj.Columns["TTY/TDD Phone"].SetOrdinal(24); }
                if (m_dTblObj.Columns.IndexOf("ISDN Number") != -1) m_dTblObj.Columns["ISDN Number"].SetOrdinal(25); else { m_dTblObj.Columns.Add("ISDN Number"); m_dTblObj.Columns["ISDN Number"].SetOrdinal(25); }
                if (m_dTblObj.Columns.IndexOf("Other Phone") != -1) m_dTblObj.Columns["Other Phone"].SetOrdinal(26); else { m_dTblObj.Columns.Add("Other Phone"); m_dTblObj.Columns["Other Phone"].SetOrdinal(26); }
                if (m_dTblObj.Columns.IndexOf("Primary Telephone") != -1) m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27); else { m_dTblObj.Columns.Add("Primary Telephone"); m_dTblObj.Columns["Primary Telephone"].SetOrdinal(27); }
                if (m_dTblObj.Columns.IndexOf("Business Fax") != -1) m_dTblObj.Columns["Business Fax"].SetOrdinal(28); else { m_dTblObj.Columns.Add("Business Fax"); m_dTblObj.Columns["Business Fax"].SetOrdinal(28); }
                if (m_dTblObj.Columns.IndexOf("Home Fax") != -1) m_dTblObj.Columns["Home Fax"].SetOrdinal(29); else { m_dTblObj.Columns.Add("Home Fax"); m_dTblObj.Columns["Home Fax"].SetOrdinal(29); }
                // This is the only email-address column in the list. Other columns already in the
                // table fall behind the fixed block rather than being placed here.
                if (m_dTblObj.Columns.IndexOf("Email Address 1 Address") != -1) m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30); else { m_dTblObj.Columns.Add("Email Address 1 Address"); m_dTblObj.Columns["Email Address 1 Address"].SetOrdinal(30); }
                if (m_dTblObj.Columns.IndexOf("Ftp Site") != -1) m_dTblObj.Columns["Ftp Site"].SetOrdinal(31); else { m_dTblObj.Columns.Add("Ftp Site"); m_dTblObj.Columns["Ftp Site"].SetOrdinal(31); }
                if (m_dTblObj.Columns.IndexOf("Business Home Page") != -1) m_dTblObj.Columns["Business Home Page"].SetOrdinal(32); else { m_dTblObj.Columns.Add("Business Home Page"); m_dTblObj.Columns["Business Home Page"].SetOrdinal(32); }
                if (m_dTblObj.Columns.IndexOf("Personal Home Page") != -1) m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33); else { m_dTblObj.Columns.Add("Personal Home Page"); m_dTblObj.Columns["Personal Home Page"].SetOrdinal(33); }
                if (m_dTblObj.Columns.IndexOf("Folder Name") != -1) m_dTblObj.Columns["Folder Name"].SetOrdinal(34); else { m_dTblObj.Columns.Add("Folder Name"); m_dTblObj.Columns["Folder Name"].SetOrdinal(34); }
                if (m_dTblObj.Columns.IndexOf("Sender Structure Name") != -1) m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35); else { m_dTblObj.Columns.Add("Sender Structure Name"); m_dTblObj.Columns["Sender Structure Name"].SetOrdinal(35); }
                if (m_dTblObj.Columns.IndexOf("Sender Access Method") != -1) m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36); else { m_dTblObj.Columns.Add("Sender Access Method"); m_dTblObj.Columns["Sender Access Method"].SetOrdinal(36); }
                if (m_dTblObj.Columns.IndexOf("Sender Address") != -1) m_dTblObj.Columns["Sender Address"].SetOrdinal(37); else { m_dTblObj.Columns.Add("Sender Address"); m_dTblObj.Columns["Sender Address"].SetOrdinal(37); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Structure Name") != -1) m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38); else { m_dTblObj.Columns.Add("Second Sender Structure Name"); m_dTblObj.Columns["Second Sender Structure Name"].SetOrdinal(38); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Access Method") != -1) m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39); else { m_dTblObj.Columns.Add("Second Sender Access Method"); m_dTblObj.Columns["Second Sender Access Method"].SetOrdinal(39); }
                if (m_dTblObj.Columns.IndexOf("Second Sender Address") != -1) m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40); else { m_dTblObj.Columns.Add("Second Sender Address"); m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40); }
                if (m_dTblObj.Columns.IndexOf("Creation Date") != -1) m_dTblObj.Columns["Creation Date"].SetOrdinal(41); else { m_dTblObj.Columns.Add("Creation Date"); m_dTblObj.Columns["Creation Date"].SetOrdinal(41); }
                if (m_dTblObj.Columns.IndexOf("Modification Date") != -1) m_dTblObj.Columns["Modification Date"].SetOrdinal(42); else { m_dTblObj.Columns.Add("Modification Date"); m_dTblObj.Columns["Modification Date"].SetOrdinal(42); }
                if (m_dTblObj.Columns.IndexOf("Contact Account Name") != -1) m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43); else { m_dTblObj.Columns.Add("Contact Account Name"); m_dTblObj.Columns["Contact Account Name"].SetOrdinal(43); }
                if (m_dTblObj.Columns.IndexOf("Anniversary") != -1) m_dTblObj.Columns["Anniversary"].SetOrdinal(44); else { m_dTblObj.Columns.Add("Anniversary"); m_dTblObj.Columns["Anniversary"].SetOrdinal(44); }
                // After this step, positions 0 through 45 are fixed regardless of the table's
                // starting layout, provided no earlier step threw.
                if (m_dTblObj.Columns.IndexOf("Birthday") != -1) m_dTblObj.Columns["Birthday"].SetOrdinal(45); else { m_dTblObj.Columns.Add("Birthday"); m_dTblObj.Columns["Birthday"].SetOrdinal(45); }
            }
            catch (Exception ex)
            {
                // As in the email variant, both the message and the stack trace are logged, and
                // the method returns normally with the table in its current state.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

       /// <summary>
       /// Builds one detached row that matches the table's current columns, has
       /// ReadDataRowFromMessageItem fill it from the message item, and then attaches it to the
       /// table. The row only becomes part of the table if both the fill and the add succeed.
       /// </summary>
       [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void addRowToTable(ref MessageItem f_contItemObj, int f_iMailItemType, DataTable m_dTblObj)
        {
            // Any exception from creating, filling or adding the row ends up in the catch below,
            // so a failed item produces log entries but no row, and the caller is not told.
            try
            {
                    DataRow dRowObj;

                    // NewRow copies the table's column set at the time of the call. Columns added
                    // later, for example by a reorder method, appear in this row as DBNull once it
                    // is in the table.
                    dRowObj = m_dTblObj.NewRow();

                    // The row is passed by ref, so the callee can replace it. Whatever dRowObj
                    // refers to after the call is what gets added, not necessarily the row created
                    // above.
                    ReadDataRowFromMessageItem(ref f_contItemObj, ref dRowObj);
                    // Rows.Add attaches the row and makes it part of the table. If this throws,
                    // the detached row is dropped and the table is unchanged.
                    m_dTblObj.Rows.Add(dRowObj);
            }
            catch (Exception ex)
            {
                // The failure is logged as the message followed by the stack trace. The item is
                // then skipped without retry, and the table keeps every row added before it.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
    } 
}
