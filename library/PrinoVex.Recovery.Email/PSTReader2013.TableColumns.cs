/*
 * Puts a DataTable's columns into one fixed order of 46 named columns, and appends one row per
 * message item. The two reorder methods walk the same list of names from ordinal 0 to 45. For each
 * name they move the existing column into place, or create it first when the table lacks it, so
 * afterwards ordinals 0 to 45 hold those names and any other columns follow them. addRowToTable
 * builds a row against the table's current schema, hands it to ReadDataRowFromMessageItem to fill,
 * then attaches it. Every method catches any exception, writes its message and stack trace to
 * m_objLogFile at Fatal level, and returns without rethrowing, so callers see no failure.
 */
#region Added-Namespaces

using System.Net.Mail;
using Microsoft.VisualBasic;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.OleDb;
using System;
#endregion

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager 
    {
        /// <summary>
        /// The JIT never inlines this method, so it keeps its own frame at run time.
        /// reorderEmailTblColumn changes m_dTblObj in place and returns nothing, so the caller sees
        /// the new layout through the same table reference it passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void reorderEmailTblColumn(DataTable m_dTblObj)
        {
            // All 46 steps run inside one try block, so an exception at any step stops the rest.
            // Columns placed before it stay where they are, and the remaining names are neither
            // added nor moved. A null table fails on the first Columns access and is only logged.
            try
            {
                // Each step follows one pattern: IndexOf returns -1 when no column has the name,
                // and then the column is created before it is moved. SetOrdinal moves a column to
                // the given index and shifts the columns between its old and new index up by one,
                // leaving every column before the target index untouched.
                if (m_dTblObj.Columns.IndexOf("Title") != -1)
                    m_dTblObj.Columns["Title"].SetOrdinal(0);
                else
                {
                    // Columns.Add with only a name appends a new column of type string at the end,
                    // so the SetOrdinal call below has to pull it to the front. Rows already in
                    // the table get DBNull in the new column.
                    m_dTblObj.Columns.Add("Title");
                    m_dTblObj.Columns["Title"].SetOrdinal(0);
                }
                // Worked example: columns [A, Birthday, Title] become [Title, A, Birthday] after
                // the Title step. First Name is missing, so it is appended as [Title, A, Birthday,
                // First Name] and moved to 1, giving [Title, First Name, A, Birthday]. Unlisted
                // columns such as A drift right as each listed name is placed before them.
                if (m_dTblObj.Columns.IndexOf("First Name") != -1)
                    m_dTblObj.Columns["First Name"].SetOrdinal(1);
                else
                {
                    m_dTblObj.Columns.Add("First Name");
                    m_dTblObj.Columns["First Name"].SetOrdinal(1);
                }
                // Ascending order keeps earlier placements stable. The column being placed is
                // never one of the names already at 0 to i-1, so it sits at index i or later, and
                // moving it to i only shifts columns at i and beyond. Walking the list in any
                // other order would let a later move push an already placed column off its
                // ordinal.
                if (m_dTblObj.Columns.IndexOf("Nickname") != -1)
                    m_dTblObj.Columns["Nickname"].SetOrdinal(2);
                else
                {
                    m_dTblObj.Columns.Add("Nickname");
                    m_dTblObj.Columns["Nickname"].SetOrdinal(2);
                }
                // SetOrdinal(i) never goes out of range here. When step i runs, ordinals 0 to i-1
                // hold distinct listed names, and the current name is present either already or
                // through the Add just before it, so the table has at least i+1 columns.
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
                // Ordinals 9 to 11 keep the three postal code columns together, between the people
                // and company fields before them and the telephone fields after them.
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
                // Business Telephone at 12 starts the run of telephone columns, which ends with
                // Primary Telephone at 27, just before the two fax columns at 28 and 29.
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
                // Ordinals 30 to 33 hold the single email address column, the FTP site and the two
                // home page columns, in that order.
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
                // Folder Name at 34 is followed by two blocks of three sender columns, at 35 to 37
                // and 38 to 40. Each block uses the same name, access method, address order.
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
                if (m_dTblObj.Columns.IndexOf("Second Sender Address") != -1)
                    m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
                else
                {
                    m_dTblObj.Columns.Add("Second Sender Address");
                    m_dTblObj.Columns["Second Sender Address"].SetOrdinal(40);
                }
                // Like every column added here, Creation Date and Modification Date are created
                // with the default string type when absent. An existing column keeps whatever type
                // it already had, since SetOrdinal only changes its position.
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
                // Birthday at 45 is the last listed name. On success the table has at least 46
                // columns, and any column not in the list now sits at ordinal 46 or beyond, in the
                // same relative order it had before the method ran.
                if (m_dTblObj.Columns.IndexOf("Birthday") != -1)
                    m_dTblObj.Columns["Birthday"].SetOrdinal(45);
                else
                {
                    m_dTblObj.Columns.Add("Birthday");
                    m_dTblObj.Columns["Birthday"].SetOrdinal(45);
                }
            }
            catch (Exception oException)
            {
                // The exception is logged as two separate Fatal entries, the message first and
                // then the stack trace. Nothing is rethrown, so the caller continues with a table
                // that may be only partly reordered.
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same 46 names in the same order as reorderEmailTblColumn, so tables passed
        /// through either method end with identical leading column layouts. The two lists are
        /// separate literals, so editing one does not change the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void reorderContactTblColumn(DataTable m_dTblObj)
        {
            // As in the email variant, the whole sequence shares one try block. A failure part way
            // leaves the earlier ordinals set and the later names missing or out of place.
            try
            {
                // Each name is looked up before it is added. Calling the method again on a table
                // it has already ordered therefore adds nothing, and every SetOrdinal call leaves
                // its column at the index it already has.
                if (m_dTblObj.Columns.IndexOf("Title") != -1)
                    m_dTblObj.Columns["Title"].SetOrdinal(0);
                else
                {
                    // A missing Title is appended at the end and then moved to 0, which shifts
                    // every existing column one place to the right.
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
                // Sixteen phone columns run from ordinal 12 to 27. A table that has none of them
                // gains all sixteen as empty string columns.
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
                // Only one email address column is positioned. Any other column the table holds
                // that is not in the list ends up after ordinal 45.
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
                // The sender block at 35 to 37 and the second sender block at 38 to 40 mirror each
                // other, so their relative order stays matched only while both are edited
                // together.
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
                // After this final step, ordinals 0 to 45 match the email variant exactly, and
                // columns outside the list follow in their prior relative order.
                if (m_dTblObj.Columns.IndexOf("Birthday") != -1)
                    m_dTblObj.Columns["Birthday"].SetOrdinal(45);
                else
                {
                    m_dTblObj.Columns.Add("Birthday");
                    m_dTblObj.Columns["Birthday"].SetOrdinal(45);
                }
            }
            catch (Exception oException)
            {
                // Logs the same way as the email variant, with two Fatal entries and a normal
                // return, so the caller cannot tell a partial reorder from a complete one.
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
            }
        }

        /// <summary>
        /// Appends one row built from f_contItemObj to m_dTblObj. The row is created from the
        /// table's schema at the time of the call, so it has exactly the columns present then. A
        /// reorder call made afterwards that adds columns leaves DBNull in this row for them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addRowToTable(ref MessageItem f_contItemObj, int f_iMailItemType, DataTable m_dTblObj)
        {
            // Any exception from creating, filling or adding the row is logged and swallowed, and
            // the method returns as if it had succeeded.
            try
            {
                DataRow m_drRowObj;

                // NewRow returns a detached row with the table's columns, each holding its
                // column's default value. It is not yet part of Rows, so a failure while filling
                // it leaves the table unchanged.
                m_drRowObj = m_dTblObj.NewRow();

                // Both the item and the row are passed by reference. The row added on the next
                // line is whatever m_drRowObj refers to after ReadDataRowFromMessageItem returns.
                ReadDataRowFromMessageItem(ref f_contItemObj, ref m_drRowObj);

                // Rows.Add attaches the row at the end of the table. It can throw if the row
                // breaks a constraint on the table; the catch below then logs the error and the
                // row stays out.
                m_dTblObj.Rows.Add(m_drRowObj);
            }
            catch (Exception oException)
            {
                // Message and stack trace are written as two Fatal entries, the same way the
                // reorder methods log their failures.
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
            }
        }
    }
}
