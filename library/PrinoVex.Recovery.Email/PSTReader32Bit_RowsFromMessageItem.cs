/*
 * Turns parsed MessageItem contents into DataTable form. Read7CRowsFromMessageItem builds a whole
 * table from an item's _7CColumns and _7CRows, converting each raw cell to text by its value type.
 * ReadDataRowFromMessageItem copies an item's property list into one DataRow under hex-named
 * columns. It then calls getActualName, which renames those columns through m_IDToNameDictList and
 * getItemNameFrmItemType. A failure on a single cell or property is logged and skipped, so the
 * rest still load.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Adds one string column per _7CColumns entry, named by the item type in lower-case hex
        /// without padding, then adds one DataRow per _7CRows entry. A name already in the table
        /// makes Columns.Add throw; the outer catch logs it, and no rows are added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Read7CRowsFromMessageItem(ref MessageItem f_contItemObj, ref DataTable f_dataTableObj)
        {
            string strTempValue = string.Empty;
            int iSmallType = 0;
            try
            {
                if (null == f_dataTableObj || null == f_contItemObj)
                {
                    return;
                }

                foreach (MessageItem._7CCol_Or_TCOLDESC localCol in f_contItemObj._7CColumns)
                {
                    f_dataTableObj.Columns.Add(localCol.ItemType.ToString("x"));
                }

                if (null == f_contItemObj._7CRows)
                {
                    return;
                }

                foreach (ArrayList localRow in f_contItemObj._7CRows)
                {
                    string SmallHex;
                    DataRow newRow = f_dataTableObj.NewRow();
                    // Each cell goes to the column named by its own item type. A cell whose column
                    // is missing throws, is logged and left out, and the row is still added.
                    foreach (MessageItem._7CDataElement localCell in localRow)
                    {
                        try
                        {
                            strTempValue = string.Empty;
                            SmallHex = localCell.ItemType.ToString("x");
                            // Numbers are formatted with the current culture's ToString, and cells
                            // of a value type not listed below leave their column empty.
                            if (localCell.RefType == (short)2)
                            {
                                iSmallType = BitConverter.ToInt16(localCell.Data, 0);
                                newRow[SmallHex] = iSmallType.ToString();
                            }
                            else if (localCell.RefType == (short)3)
                            {
                                iSmallType = BitConverter.ToInt32(localCell.Data, 0);
                                newRow[SmallHex] = iSmallType.ToString();
                            }
                            else if (localCell.RefType == (short)4)
                            {
                                newRow[SmallHex] = BitConverter.ToSingle(localCell.Data, 0).ToString();
                            }
                            else if (localCell.RefType == (short)5)
                            {
                                newRow[SmallHex] = BitConverter.ToDouble(localCell.Data, 0).ToString();
                            }
                            else if (localCell.RefType == (short)6)
                            {
                                newRow[SmallHex] = BitConverter.ToInt64(localCell.Data, 0).ToString();
                            }
                            else if (localCell.RefType == (short)7)
                            {
                                // Types 7 and 64 hold a 64-bit file time, which
                                // DateTime.FromFileTime converts to local time before formatting.
                                DateTime objDateTime = DateTime.FromFileTime(BitConverter.ToInt64(localCell.Data, 0));
                                newRow[SmallHex] = objDateTime.ToString();
                            }
                            else if (localCell.RefType == (short)10)
                            {
                                iSmallType = BitConverter.ToInt32(localCell.Data, 0);
                                newRow[SmallHex] = iSmallType.ToString();
                            }
                            else if (localCell.RefType == (short)11)
                            {
                                // Booleans are stored as "1" or "0", not as True or False.
                                if (BitConverter.ToBoolean(localCell.Data, 0))
                                    newRow[SmallHex] = "1";
                                else
                                    newRow[SmallHex] = "0";
                            }
                            else if (localCell.RefType == (short)20)
                            {
                                newRow[SmallHex] = BitConverter.ToUInt64(localCell.Data, 0).ToString();
                            }
                            else if (localCell.RefType == (short)64)
                            {
                                DateTime objDateTime = DateTime.FromFileTime(BitConverter.ToInt64(localCell.Data, 0));
                                newRow[SmallHex] = objDateTime.ToString();
                            }
                            else if (localCell.RefType == (short)30)
                            {
                                // Converting from ISO-8859-1 to UTF-8 and decoding that decodes
                                // the bytes as Latin-1 text, one character per byte.
                                strTempValue = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding("iso-8859-1"), System.Text.Encoding.UTF8, (byte[])localCell.Data));
                                newRow[SmallHex] = strTempValue;
                            }
                            else if (localCell.RefType == (short)31)
                            {
                                // Type 31 is decoded as UTF-16 little-endian.
                                strTempValue = Encoding.Unicode.GetString((byte[])localCell.Data);
                                newRow[SmallHex] = strTempValue;
                            }
                            else if (localCell.RefType == (short)72)
                            {
                                // The Guid constructor needs exactly 16 bytes; any other length
                                // throws, and the cell is skipped.
                                Guid tmpGuid = new Guid(localCell.Data);
                                newRow[SmallHex] = tmpGuid.ToString();
                            }
                            else if (localCell.RefType == (short)258)
                            {
                                StringBuilder tempSB;
                                // Binary cells are written as the text hexBytesToString builds
                                // over the whole array.
                                hexBytesToString((localCell.Data), 0, localCell.Data.Length, out tempSB);
                                newRow[SmallHex] = tempSB;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.Error(ex.StackTrace);
                        }
                    }

                    f_dataTableObj.Rows.Add(newRow);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Renames every column of the row's table whose name parses as hexadecimal, so the change
        /// applies to all rows of that table. Returns false only for a null row or an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getActualName(ref DataRow f_DataRowObj)
        {
            int iUnknownCounter = 0;
            int iNameID = 0;
            DataColumn objTempColumn = null;
            string columnName = string.Empty;

            try
            {
                if (null != f_DataRowObj)
                {
                    for (int cnt = 0; cnt < f_DataRowObj.Table.Columns.Count; cnt++)
                    {
                        iNameID = 0;
                        objTempColumn = null;
                        columnName = string.Empty;

                        objTempColumn = f_DataRowObj.Table.Columns[cnt];

                        try
                        {
                            // Names that are not hex, such as "ID" or "3701,0102", fail to parse
                            // and are left unchanged.
                            iNameID = int.Parse(objTempColumn.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                        }
                        catch (Exception localexception)
                        {
                            continue;
                        }

                        NameToIDEntry valNameToIDEntry;
                        // A mapped id gives either a replacement numeric id, which
                        // getItemNameFrmItemType then looks up, or, when iValue is -1, a string
                        // name used as-is. Example: column "8005" mapped to a string entry takes
                        // that entry's text as its name.
                        if (m_IDToNameDictList.TryGetValue(iNameID, out valNameToIDEntry))
                        {
                            if (valNameToIDEntry.iValue != -1)
                            {
                                iNameID = valNameToIDEntry.iValue;
                            }
                            else
                            {
                                columnName = valNameToIDEntry.data;
                            }
                        }

                        if (columnName == string.Empty)
                        {
                            // For an unknown ID, the counter keeps names unique within this one
                            // call. Example: ID 0x8005 as the second unknown gives
                            // "##PrinoVex#Recovered#Field##2-8005".
                            if (false == getItemNameFrmItemType(iNameID, ref columnName))
                            {
                                iUnknownCounter = iUnknownCounter + 1;
                                columnName = "##PrinoVex#Recovered#Field##" + iUnknownCounter.ToString() +"-" +iNameID.ToString("x");
                            }
                        }
                        
                        // A column is renamed only when no column already has the new name, so on
                        // a clash it keeps its hex name.
                        if (!f_DataRowObj.Table.Columns.Contains(columnName))
                            objTempColumn.ColumnName = columnName;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Reads a MessageItem instance's contents and add Data values to DataRow object.
        /// </summary>
        /// <param name="f_contItemObj">Object to read contents from.</param>
        /// <param name="f_DataRowObj">Ref DataRow object on which to write all MessageItem's contents.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ReadDataRowFromMessageItem(ref MessageItem f_contItemObj, ref DataRow f_DataRowObj)
        {
            // Each property's item type in lower-case hex names its column; types 258 and 13 use
            // byte[] columns and all other types use string columns. Only missing columns are
            // created, so an existing column keeps its type.
            string strActualItemValue = string.Empty;
            string strTempValue = string.Empty;
            byte[] actualData = null;
            object tempValue = new object();
            MessageItem.listdata localMessageItem = new MessageItem.listdata();
            string itemHex = string.Empty;

            // Values are stored under hex names first, and getActualName renames the columns only
            // after this loop, because the lookups here go by those hex names. With no DataItems,
            // nothing is added, but renaming still runs.
            if (null != f_contItemObj.DataItems)
            {
                foreach (object localDataItem in f_contItemObj.DataItems)
                {
                    strActualItemValue = string.Empty;
                    strTempValue = string.Empty;
                    localMessageItem = (MessageItem.listdata)localDataItem;

                    itemHex = localMessageItem.ItemType.ToString("x");

                    try
                    {
                        // getItemValue's result is cast to string here and to byte[] below; a
                        // value of another type throws and that property is skipped.
                        if (localMessageItem.RefType != 258 && localMessageItem.RefType != 13)
                        {
                            if (f_DataRowObj.Table.Columns.IndexOf(itemHex) == -1)
                            {
                                f_DataRowObj.Table.Columns.Add(itemHex, typeof(string));
                            }
                            {
                                if (f_DataRowObj.Table.Columns.IndexOf(itemHex) != -1)
                                {
                                    getItemValue(ref f_contItemObj, ref localMessageItem, ref tempValue);
                                    strActualItemValue = (string)tempValue;
                                    f_DataRowObj[itemHex] = strActualItemValue;
                                }
                            }
                        }
                        else if (localMessageItem.RefType == 258 || localMessageItem.RefType == 13)
                        {
                            if (f_DataRowObj.Table.Columns.IndexOf(itemHex) == -1)
                            {
                                f_DataRowObj.Table.Columns.Add(itemHex, typeof(byte[]));
                            }
                            {
                                if (f_DataRowObj.Table.Columns.IndexOf(itemHex) != -1)
                                {
                                    getItemValue(ref f_contItemObj, ref localMessageItem, ref tempValue);
                                    actualData = (byte[])tempValue;
                                    f_DataRowObj[itemHex] = actualData;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the stack trace is logged for a failed property, and the loop goes
                        // on with the next one.
                        m_objLogFile.Error(ex.StackTrace);
                    }
                }
            }
            // change column name
            getActualName(ref f_DataRowObj);
        }
    }
}
