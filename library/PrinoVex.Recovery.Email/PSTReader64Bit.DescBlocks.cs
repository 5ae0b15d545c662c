/*
 * Turns descriptor and list blocks of a 64-bit store into MessageItem objects, and from there into
 * DataTable rows. readDescBlock_Buffered and readDescBlock first find a block's kind and pass it
 * to a reader for that kind, which sets up the item's ByteArrPages and PDataPages and reads page
 * metadata. readNameToIDMapping uses these readers to load two property blobs and fill the shared
 * m_IDToNameDictList. ReadDataRowFromMessageItem and Read7CRowsFromMessageItem copy item values
 * into DataTable columns named by the hex property id, and getActualName renames those columns
 * through m_IDToNameDictList, so the map must already be loaded for names to resolve. Most
 * failures are logged and reported as false or as a partly filled table.
 */
namespace PrinoVex.Recovery.Email
{
	#region NameSpaces
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Data;
	using log4net;
    using System.Text;
    using System.IO;
	using System.Collections.Generic;

	#endregion
	/// <summary>
	/// Summary description for PSTReader64Bit.
	/// </summary>
	public partial class PSTReader64Bit : PSTReaderManager
	{

		#region Member methods
		
		#region for 7C Pages
		
		/// <summary>
		/// Adds one string column for each entry of _7CColumns, named by its ItemType in lowercase
		/// hex. It then builds one DataRow for each ArrayList in _7CRows and turns each element
		/// into text according to its RefType. A null table or item returns at once. A null _7CRows
		/// leaves the columns added and adds no rows. An element whose conversion throws, or whose
		/// RefType matches no branch, leaves its cell unset, but the row is still added.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Read7CRowsFromMessageItem(ref MessageItem f_contItemObj, ref System.Data.DataTable f_dataTableObj)
		{
			string strDataElement;
			Int32 iIntvalue=0;
			try
			{
				if ( null == f_dataTableObj || null == f_contItemObj)
					return;
				string tmpColName;
				DataRow tmpRow;
				DateTime dt;
				Guid g;
				StringBuilder strBHex;
				Int16 i16IntValue;
				foreach(MessageItem._7CCol_Or_TCOLDESC tmpCol in f_contItemObj._7CColumns)
				{
					// These names must match the ones built for each cell below, since cells are
					// found by that string. A name already in the table makes Add throw, which
					// ends the whole method through the outer catch.
					f_dataTableObj.Columns.Add(tmpCol.ItemType.ToString("x"));					
				}
				if( null == f_contItemObj._7CRows)
					return;
				foreach(ArrayList tmpArrOfRecs in f_contItemObj._7CRows)
				{
					tmpRow = f_dataTableObj.NewRow();
					foreach(MessageItem._7CDataElement tmpDataElement in tmpArrOfRecs)
					{
						try
						{
							strDataElement = string.Empty;
							i16IntValue = tmpDataElement.ItemType;
							// An Int16 in hex prints at most four digits, so an id of 0x8012 held
							// as a negative Int16 still gives "8012".
							tmpColName = i16IntValue.ToString("x");
							if( 0x0002 == tmpDataElement.RefType)
							{								
								// The two-byte value is widened to Int32 before formatting. If
								// Data is shorter than the bytes read, BitConverter throws and the
								// cell stays empty.
								iIntvalue = System.BitConverter.ToInt16(tmpDataElement.Data,0 );
								tmpRow[tmpColName] = iIntvalue.ToString();
							}
							else if( 0x0003 == tmpDataElement.RefType)
							{								
								iIntvalue = System.BitConverter.ToInt32(tmpDataElement.Data, 0);
								tmpRow[tmpColName] = iIntvalue.ToString();
							}
							else if( 0x0004 == tmpDataElement.RefType)
							{								
								tmpRow[tmpColName] = System.BitConverter.ToSingle(tmpDataElement.Data, 0).ToString();
							}
							else if( 0x0005 == tmpDataElement.RefType)
							{								
								tmpRow[tmpColName] = System.BitConverter.ToDouble(tmpDataElement.Data, 0).ToString();                                
							}
							else if( 0x0006 == tmpDataElement.RefType)
							{								
								tmpRow[tmpColName] = System.BitConverter.ToInt64(tmpDataElement.Data, 0).ToString();								
							}
							else if( 0x0007 == tmpDataElement.RefType)
							{								
								// The 8 bytes are read as a Windows FILETIME. FromFileTime gives
								// local time, so the text depends on the machine's time zone and
								// culture.
								dt = System.DateTime.FromFileTime( System.BitConverter.ToInt64(tmpDataElement.Data, 0));
								tmpRow[tmpColName] = dt.ToString();
							}
							else if( 0x000A == tmpDataElement.RefType)
							{								
								iIntvalue = System.BitConverter.ToInt32(tmpDataElement.Data, 0);
								tmpRow[tmpColName] = iIntvalue.ToString();
							}
							else if( 0x000B == tmpDataElement.RefType)
							{								
								// Only the first byte is tested, so any nonzero value gives "1".
								if(  true == System.BitConverter.ToBoolean(tmpDataElement.Data, 0))
									tmpRow[tmpColName] = "1";
								else
									tmpRow[tmpColName] = "0";	
							}
							else if( 0x0014 == tmpDataElement.RefType)
							{								
								tmpRow[tmpColName] = System.BitConverter.ToUInt64(tmpDataElement.Data, 0).ToString();;															
							}
							else if( 0x0040 == tmpDataElement.RefType)
							{								
								dt = System.DateTime.FromFileTime(System.BitConverter.ToInt64(tmpDataElement.Data,0));
								tmpRow[tmpColName] = dt.ToString();	
							}
							else if( 0x001E == tmpDataElement.RefType)
							{								
								// The bytes are read as ISO-8859-1 and re-encoded to UTF-8 before
								// decoding, so each byte becomes the character with the same code;
								// for example, 0xE9 becomes 'é'.
								strDataElement = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding("iso-8859-1"), 
									System.Text.Encoding.UTF8, tmpDataElement.Data));
								
								tmpRow[tmpColName] = strDataElement.TrimEnd(new char[1] { '\0' });
							}
							else if( 0x001F == tmpDataElement.RefType)
							{						
								// Stored strings may end in NUL characters; they are dropped as for
								// property values.
								strDataElement = System.Text.Encoding.Unicode.GetString(tmpDataElement.Data);
								tmpRow[tmpColName] = strDataElement.TrimEnd(new char[1] { '\0' });
							}
							else if( 0x0048 == tmpDataElement.RefType)
							{								
								// The Guid constructor needs exactly 16 bytes. Any other length
								// throws and the cell stays empty.
								g = new Guid(tmpDataElement.Data);
								tmpRow[tmpColName] = g.ToString();								
							}
							else if( 0x0102 == tmpDataElement.RefType)
							{								
								// Binary values are stored as the hex text that hexBytesToString
								// builds over the whole array.
								hexBytesToString(tmpDataElement.Data, 0,tmpDataElement.Data.Length, out strBHex);
								tmpRow[tmpColName] = strBHex;								
							}
						}
						catch(Exception )
						{}
					}					
					// The row is added even when some cells failed, so each stored row still lines
					// up with one entry of _7CRows.
					f_dataTableObj.Rows.Add(tmpRow);
				}
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
			}
		}

		#region Used for 4E182B Alos
		/// <summary>
		/// Renames each column whose name parses as hex to a readable property name, using
		/// m_IDToNameDictList as filled by readNameToIDMapping. A mapped entry gives either a
		/// numeric id, which replaces the parsed one, or a string name that is used as it stands.
		/// Otherwise getItemNameFrmItemType is asked, and if that fails a numbered placeholder is
		/// made. A rename changes the column for every row of the table. Returns true for any
		/// non-null row, and false for null or on an exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool getActualName(ref System.Data.DataRow f_DataRowObj)
		{
			int iCnt = 0;
			int i1 = 0;			
			DataColumn colObj = null;
			string s1 = string.Empty;
			try
			{
				if( null != f_DataRowObj)
				{
					for (int i = 0; i < f_DataRowObj.Table.Columns.Count; i++)
					{
						i1 = 0;
						colObj = null;
						s1 = string.Empty;
						colObj = f_DataRowObj.Table.Columns[i];
						try
						{
							// Names that contain a non-hex character throw here and are skipped.
							i1 = System.Int32.Parse(colObj.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
						}
						catch( Exception )
						{continue;}
						NameToIDEntry tmpVal;
					
						// Keys are map values, which are 0x8000 plus the stored index, so a column
						// named "8005" finds the entry whose raw index is 5.
						if(m_IDToNameDictList.TryGetValue(i1, out tmpVal))
						{							
							if( tmpVal.iValue != NO_ID)						
								i1 = tmpVal.iValue;						
							else						
								s1 = tmpVal.data;
						}
						// A generated name carries a running count and the hex id. For example,
						// the third unresolved column with id 0x8012 becomes
						// "##PrinoVex#Recovered#Field##3-8012".
						if(s1 == string.Empty)													
							if (!getItemNameFrmItemType(i1,ref s1))
							{
								// iCnt starts at zero on each call, so placeholder numbering
								// restarts for each row passed in.
								iCnt++;
								s1 = "##PrinoVex#Recovered#Field##"+ iCnt.ToString() +"-" + i1.ToString("x");
							}
						// If the chosen name already exists, the column keeps its hex name, so two
						// ids that resolve to one name never collide.
						if( false == f_DataRowObj.Table.Columns.Contains(s1))
							colObj.ColumnName = s1;
					
					}				
					return true;
				}
			}
			catch( Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Writes each entry of DataItems into the given row under a column named by its ItemType
		/// in hex, adding the column if it is missing. The column is byte[] for RefType 0x102 and
		/// 0x0D, and string otherwise. Values come from getItemValue through the shared outObj.
		/// getActualName renames the hex columns only after all values are set, so any lookup by
		/// hex name must happen before that call. An entry that fails to read or convert is skipped
		/// and leaves its cell unset.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ReadDataRowFromMessageItem(ref MessageItem f_contItemObj, ref System.Data.DataRow f_DataRowObj)
		{			
			string strValue = string.Empty;
			string strDataToProc = string.Empty;
			byte[] byArrtoProc = null;
			// getItemValue fills this by reference, and it is reused for every entry. The cast
			// where it is used decides whether it is a string or a byte[].
			object outObj = new object();
			MessageItem.listdata listObjFrmIterator;
			listObjFrmIterator = new MessageItem.listdata();
			string itype = string.Empty;
			try
			{	//Get List that contains list of objects
				if( null != f_contItemObj.DataItems)
				{
					//Take One data item
					foreach (object o in f_contItemObj.DataItems)
					{
						strValue = string.Empty;
						strDataToProc = string.Empty;
						listObjFrmIterator = (MessageItem.listdata)o;
						itype = listObjFrmIterator.ItemType.ToString("x");
						try
						{
							// The column's type is fixed by the first entry that creates it.
							if( 0x102 != listObjFrmIterator.RefType && 0x0D != listObjFrmIterator.RefType)
							{
								if( -1 == f_DataRowObj.Table.Columns.IndexOf( itype ))
								{
								//Add a values to Columns
									f_DataRowObj.Table.Columns.Add( itype, typeof(string));
								}	
								if( -1 != f_DataRowObj.Table.Columns.IndexOf( itype ))
								{
									getItemValue(ref f_contItemObj, ref listObjFrmIterator, ref outObj);									
									strValue = (string)outObj;
									f_DataRowObj[itype] = strValue;
								}
							}
							else if( 0x102 == listObjFrmIterator.RefType || 0x0D == listObjFrmIterator.RefType)
							{
								if( -1 == f_DataRowObj.Table.Columns.IndexOf( itype ))
								{
									//Add a values to Columns
									f_DataRowObj.Table.Columns.Add( itype, typeof(byte[]));
								}	
								if( -1 != f_DataRowObj.Table.Columns.IndexOf( itype ))
								{
									getItemValue(ref f_contItemObj, ref listObjFrmIterator, ref outObj);									
									byArrtoProc = (byte[])outObj;
									f_DataRowObj[itype] = byArrtoProc;
								}
							}
							
						}catch(Exception)
						{
						}
					}
				}
				// This runs even when DataItems is null, and then renames any hex columns already
				// in the table.
				getActualName(ref f_DataRowObj);
			}
			catch (Exception exStr)
			{
				m_objLogFile.Fatal(exStr.Message);
				m_objLogFile.Fatal(exStr.StackTrace);
			}
		}
		#endregion

		/// <summary>
		/// Loads the name-to-id map for the node that p_contactObj names. It reads the node's
		/// descriptor block, and its list block when ListID is nonzero. The data items with
		/// ItemType 0x0003 and 0x0004 then supply an entry table and a string blob. Each 8-byte
		/// entry adds one NameToIDEntry to m_IDToNameDictList, keyed by its map value, unless that
		/// key is already there. Returns true only when each item occurs exactly once, the table is
		/// a nonzero multiple of 8 bytes and the blob is not empty. Any missing block or failed
		/// read returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNameToIDMapping(ref BTreeDescLeafNode p_contactObj)
        {
            MessageItem tMsgItObj;
			BTreeIndexLeafNodeBase tempDNode, tempLNode;
			MessageItem.listdata listObj;
			NameToIDEntry tmpIdName;
			byte[] abyte1;
			byte[] abyte2;
			Stream bufferStream1;
			BinaryReader binaryReader2;
			Stream bufferStream2;
			BinaryReader binaryReader1;
			int k=0;
			int l=0;
			int i1=0;
			int j1 = 0;
			int k1 = 0;
			int iMailItemType = 0;
			long DescID = 0;
			long ListID = 0;
			object tempByteArray = new object();
			DescID = p_contactObj.DescID;
			ListID = p_contactObj.ListID;
			tMsgItObj = new MessageItem();
			abyte1 = new Byte[0];
			abyte2 = new Byte[0];

            
			// This call sits outside the try below, so an exception from it reaches the caller.
			if( m_iScanType == 1 )
				FindRecord(p_contactObj.DescID,p_contactObj.ListID );
			#region Read
			try
			{
				// A node is used only when it is found and lies wholly inside the file. For
				// example, Offset 0x1000 with Size 0x200 needs a fileSize of at least 0x1200.
				if(DescID > 0 && TryGetValue(DescID, out tempDNode) && tempDNode.Offset + tempDNode.Size <= fileSize)
				{
					BTreeIndexLeafNode DNode = new BTreeIndexLeafNode(tempDNode, DescID);
					DNode.Id = DescID;
					if(!readDescBlock_Buffered( ref iMailItemType, ref j1, ref DNode, ref tMsgItObj))
						return false;					
					// The block kind found while reading the descriptor is kept on the item and is
					// also passed to the list reader.
					tMsgItObj.EnryptionType = j1;
				}
				else return false;
				// A ListID of 0 means there is no list block, which is allowed. A nonzero ListID
				// that is not found, or that runs past the end of the file, fails the whole read.
				if(ListID > 0 && TryGetValue(ListID, out tempLNode) && tempLNode.Offset + tempLNode.Size <= fileSize)
				{
					BTreeIndexLeafNode LNode = new BTreeIndexLeafNode(tempLNode, ListID);
					tMsgItObj.ListDNodesItemsData = new System.Collections.Generic.Dictionary<long,MessageItem.ListDNodeItem>();
					if( !readListBlock_Buffered(ref j1, ref LNode, ref tMsgItObj) )
						return false;
				}
				else if ( ListID != 0)
				{
					return false;
				}

				// l and i1 count how many items carry each ItemType, and the check below accepts
				// exactly one of each. tempByteArray is reused, so a second match overwrites the
				// earlier buffer.
				foreach(object objInner in tMsgItObj.DataItems)
				{
					listObj = (MessageItem.listdata) objInner;
					if( listObj.ItemType == 0x0003)
					{
						getItemValue(ref tMsgItObj, ref listObj, ref tempByteArray);
						abyte1 = (byte[])tempByteArray;
						l++;
					}
					if( listObj.ItemType == 0x0004)
					{
						getItemValue(ref tMsgItObj, ref listObj, ref tempByteArray);
						abyte2 = (byte[])tempByteArray;
						i1++;
					}
				}
				
				// abyte1 and abyte2 start as empty arrays, so when either item is missing the
				// length tests fail and the method returns false.
				if( null != abyte1 && null != abyte2 && abyte1.Length >= 0x8 && abyte2.Length >= 0x01 && l==1 && i1==1)				
				{
					if( abyte1.Length % 0x8 == 0)
					{
						// This is the number of 8-byte entries; for example, a 48-byte table gives
						// 6.
						int j = abyte1.Length / 8;
						bufferStream1 = new MemoryStream(abyte1);
						 binaryReader2 = new BinaryReader( bufferStream1);										
						bufferStream2 = new MemoryStream(abyte2);
						 binaryReader1 = new BinaryReader( bufferStream2);										
						
						bufferStream1.Position = 0x0;
						bufferStream2.Position = 0x0;
						for(k = 0; k < j; k++)
						{
							tmpIdName = new NameToIDEntry ();
							// Each entry is read little-endian as: a 16-bit value (an offset or a
							// numeric id), 2 skipped bytes, a 16-bit type whose low bit marks a
							// string name, and a 16-bit index that becomes the map key once 0x8000
							// is added. The & 0xFFFF masks change nothing on a UInt16.
							tmpIdName.iExtended = binaryReader2.ReadUInt16() & 0xFFFF;
							bufferStream1.Position +=2;  
							tmpIdName.iType = binaryReader2.ReadUInt16() & 0xFFFF;
							tmpIdName.iMap = (binaryReader2.ReadUInt16() & 0xFFFF) + 0x8000;
							
							// For a string entry, iExtended is a byte offset into abyte2 where an
							// Int32 byte length comes before UTF-16 text. For example, iExtended
							// 0x10 with a length of 10 at that offset reads 10 bytes from 0x14,
							// giving 5 characters.
							if( 0x01 == (tmpIdName.iType & 0x01))	
							{
                                k1 = 0;
																// The length is read only when the 4 bytes at the
																// offset lie inside the blob; otherwise k1 stays 0.
																if (tmpIdName.iExtended >= 0 && tmpIdName.iExtended+4 < abyte2.Length)
																{
                                    bufferStream2.Position = tmpIdName.iExtended;
																		k1 = binaryReader1.ReadInt32();
																}
								// When the length is zero, or the text would run past the blob,
								// neither data nor iValue is set here.
								if( k1 > 0 && tmpIdName.iExtended >= 0 && tmpIdName.iExtended+k1+4 <= abyte2.Length )
								{
									tmpIdName.data = string.Empty;
									tmpIdName.iValue = NO_ID;
									tmpIdName.data = System.Text.Encoding.Unicode.GetString(abyte2, (int)(tmpIdName.iExtended + 0x4), k1);
								}						
							}
							else
							{
								// A numeric entry uses the 16-bit value itself as the id that
								// getActualName puts in place of the column's id.
								tmpIdName.iValue = tmpIdName.iExtended;						
							}
							NameToIDEntry tmpVal = new NameToIDEntry();
							// The first entry for a map key wins, and later duplicates are
							// dropped.
							if (!m_IDToNameDictList.TryGetValue(tmpIdName.iMap, out tmpVal))						
								m_IDToNameDictList.Add( tmpIdName.iMap , tmpIdName);						
						}	
						#region Extract Name To ID Mapping Info.
						try
						{
							// The map is written as CSV only when this debug directory exists. The
							// file covers the whole shared map, including entries from earlier
							// calls, showing the name for string entries and the hex id otherwise.
							// Any error while writing is ignored and does not change the result.
							if( System.IO.Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
							{
								System.IO.FileInfo fiObj1 = new System.IO.FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Name-To-ID mapping.csv");
								System.IO.StreamWriter strW1 = fiObj1.CreateText();
								strW1.WriteLine("Name-To-ID mapping");										
								strW1.WriteLine("Sr. No,ID,Map,Type,Data/Value");										
								int i = 0;
								foreach (KeyValuePair<int, NameToIDEntry> de in m_IDToNameDictList)												
								{
									if( null != de.Value.data)
										strW1.WriteLine("{0},{1},{2},{3},{4}", ++i, de.Value.iExtended.ToString("x"),de.Value.iMap.ToString("x"), de.Value.iType.ToString("x"), de.Value.data);
									else
										strW1.WriteLine("{0},{1},{2},{3},{4}", ++i, de.Value.iExtended.ToString("x"),de.Value.iMap.ToString("x"), de.Value.iType.ToString("x"), de.Value.iValue.ToString("x"));
								}
								if( null != strW1)strW1.Close();strW1=null;fiObj1 = null;}
						}catch(Exception){}
						#endregion
						// true is returned even when the CSV step failed.
						return true;
					}
				}
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
			// This is reached when the item checks above fail.
			return false;
			#endregion
		}


		/// <summary>
		/// Treats the block that has already been read as the item's only page: it becomes entry 0
		/// of a new ByteArrPages, PDataPages is reset, and readPageMetaData reads page 0.
		/// readMappingRecord runs only when bytes 2 and 3 are 0xEC and 0xBC. With any other bytes
		/// there, the method returns true after the metadata step alone. A null or empty buffer
		/// returns false without touching the item.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readNormalBlock_Buffer(ref byte[] p_byteArrBlk, 
			ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode,
			ref MessageItem p_tempTblObj)
		{		
			if(p_byteArrBlk == null || 0 == p_byteArrBlk.Length)
				return false;
			try
			{
				p_tempTblObj.ByteArrPages = new System.Collections.ArrayList();
				p_tempTblObj.ByteArrPages.Add(p_byteArrBlk);
				p_tempTblObj.PDataPages = new System.Collections.ArrayList();
				if(!readPageMetaData(0, ref p_tempTblObj))
					return false;
				if (0xEC == p_byteArrBlk[2] && 0xBC == p_byteArrBlk[3])
				{
					if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
						return false;
				}
				return true;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
		}

		#region buffered

		/// <summary>
		/// Reads the node's bytes once with getBuffer, asks getEncryptionType_Buffer for the block
		/// kind, and hands the same buffer to the reader for that kind. Each plain kind and its
		/// _CRYPT variant share one reader here, unlike in readDescBlock. An unknown kind returns
		/// false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readDescBlock_Buffered(ref int p_iMailItemType,    ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
		{
			bool tmpRetValue = true;
            byte[] byteArrBlk = null;
            try
            {
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out byteArrBlk);
			
                // A failure here marks the result false but does not stop the dispatch below,
                // which then uses whatever p_iEncryption holds.
                if (!getEncryptionType_Buffer(ref byteArrBlk, ref p_iEncryption, ref p_IndexNodeObj))
                    tmpRetValue = false;
			
                if(p_iEncryption == NDB_NORMAL || p_iEncryption == NDB_NORMAL_CRYPT)	//for normal blocks
                {
                    if(!readNormalBlock_Buffer(ref byteArrBlk, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        tmpRetValue=false;
                }
                else if(p_iEncryption == NDB_COMPRESS|| p_iEncryption == NDB_COMPRESS_CRYPT )	//For compressible normal block
                {
                    if(!readCompressibleBlock_Buffer(ref byteArrBlk, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        tmpRetValue=false;
                }
                else if(p_iEncryption == NDB_STRONG || p_iEncryption == NDB_STRONG_CRYPT)	//	strongly encrypted normal block
                {
                    if(!readStrongBlock_Buffer(ref byteArrBlk, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        tmpRetValue=false;
                }
                else if(p_iEncryption == XXBLOCK)	//For XXBlock
                {
                    if(!readXXBlock_Buffer(ref byteArrBlk, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        tmpRetValue=false;
                }
                else if(p_iEncryption == XBLOCK)	//For XBlock
                {
                    if(!readXBlock_Buffer(ref byteArrBlk, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        tmpRetValue=false;
                }
                else
                    tmpRetValue = false;
            }
            catch (Exception exObj)
            {
                m_objLogFile.Fatal(exObj.Message);
                m_objLogFile.Fatal(exObj.StackTrace);
                tmpRetValue = false;
            }
            finally
            {
                byteArrBlk = null;
            }
			return tmpRetValue;
		}
                
		#endregion

		#region For Normal Pst
						
		/// <summary>
		/// Does the same dispatch as readDescBlock_Buffered but without a preloaded buffer:
		/// getEncryptionType inspects the node itself. Every block kind, each _CRYPT variant
		/// included, has its own reader. Any failure sets the result to false, and exceptions are
		/// logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readDescBlock(ref int p_iMailItemType,   ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
		{
			bool tmpRetValue = true;
			try
			{
				if(!getEncryptionType(ref p_iEncryption, ref p_IndexNodeObj))
					tmpRetValue = false;
			
				if(p_iEncryption == XXBLOCK)	//For XXBlock
				{
					if(!readXXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == XBLOCK)	//For XBlock
				{
					if(!readXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_NORMAL)	//for normal blocks
				{
					if(!readNormalBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_COMPRESS)	//For compressible normal block
				{
					if(!readCompressibleBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_STRONG)	//	strongly encrypted normal block
				{
					if(!readStrongBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_NORMAL_CRYPT)	//for crypted normal blocks
				{
					if(!readNormal7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_COMPRESS_CRYPT)	//For crypted normal blocks
				{
					if(!readCompressible7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else if(p_iEncryption == NDB_STRONG_CRYPT)	//	strongly encrypted normal block
				{
					if(!readStrong7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
						tmpRetValue=false;
				}
				else
					tmpRetValue = false;
			}
			catch (Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				tmpRetValue = false;
			}
			return tmpRetValue;
		}
		
		/// <summary>
		/// The three *7CBlock readers differ only in the kind passed to decryptNodePage. A fresh
		/// ByteArrPages is created before that call, PDataPages is reset after it, and then page
		/// 0's metadata is read. Unlike readNormalBCBlock, they do not read a mapping record.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readStrong7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj,
			ref MessageItem p_contItemObj)
		{			
			try
			{
				p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
				if(!decryptNodePage(NDB_STRONG_CRYPT, p_IndexNodeObj,ref p_contItemObj))
					return false;
				p_contItemObj.PDataPages = new System.Collections.ArrayList();
				if(!readPageMetaData(0,ref p_contItemObj))
					return false;
				return true;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
		}
		
		/// <summary>
		/// Takes the same steps as readStrong7CBlock, with NDB_COMPRESS_CRYPT.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readCompressible7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj,
			ref MessageItem p_contItemObj)
		{			
			try
			{
				p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
				if(!decryptNodePage(NDB_COMPRESS_CRYPT, p_IndexNodeObj,ref p_contItemObj))
					return false;
				p_contItemObj.PDataPages = new System.Collections.ArrayList();
				if(!readPageMetaData(0,ref p_contItemObj))
					return false;
				return true;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
		}
		
		/// <summary>
		/// Takes the same steps as readStrong7CBlock, with NDB_NORMAL_CRYPT.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readNormal7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj,
			ref MessageItem p_contItemObj)
		{			
			try
			{
				p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
				if(!decryptNodePage(NDB_NORMAL_CRYPT,p_IndexNodeObj,ref p_contItemObj))
					return false;
				p_contItemObj.PDataPages = new System.Collections.ArrayList();
				if(!readPageMetaData(0,ref p_contItemObj))
					return false;
				return true;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
		}
		
		/// <summary>
		/// Takes the same steps as the 7C readers with NDB_NORMAL, then calls readMappingRecord,
		/// which receives p_iMailItemType by reference. A failure at any step returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readNormalBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode,
			ref MessageItem p_tempTblObj)
		{			
			try
			{
				p_tempTblObj.ByteArrPages = new System.Collections.ArrayList();
				if(!decryptNodePage(NDB_NORMAL, p_tempDNode,ref p_tempTblObj))
					return false;

				p_tempTblObj.PDataPages = new System.Collections.ArrayList();
				if(!readPageMetaData(0,ref p_tempTblObj))
					return false;
				if(!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
					return false;

				return true;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				return false;
			}
		}
		#endregion

		#region For ListBlock
		/// <summary>
		/// Checks an 8-byte header at the reader's current position: a 16-bit marker, a 16-bit
		/// count, and an Int32 that must be 0. Marker 0x0102 allows counts from 1 to 510, and
		/// marker 0x02 allows counts from 1 to 339. For example, the bytes 02 01 05 00 00 00 00 00
		/// give marker 0x0102 and count 5, so the result is true. A short read throws, is logged,
		/// and returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateListBlock(ref System.IO.BinaryReader p_BinaryReader)
		{
			bool bRet = false;
			try
			{
				int i1 =p_BinaryReader.ReadUInt16() & 0xFFFF;
				int j1 = p_BinaryReader.ReadUInt16() & 0xFFFF;
				int k1 = p_BinaryReader.ReadInt32();
				if(0x0102 == i1 && k1 == 0 && (j1 >0  && j1 < 511))
				{
					bRet = true;
				}
				else if(0x02 == i1 && k1 == 0 && (j1 >0  && j1 < 340))
				{
					bRet = true;
				}
				else
					bRet = false;
				// The stream is rewound to position 0, not to where reading began, both here and
				// after an exception. A header read from any other offset is therefore not
				// restored.
				p_BinaryReader.BaseStream.Position = 0x0;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				p_BinaryReader.BaseStream.Position = 0x0;
			}
			return bRet;	
		}

		/// <summary>
		/// Applies the same test as the other overload, but hands the three header values back
		/// through the ref parameters. On a short read, those parameters keep whatever was read
		/// before the exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateListBlock(System.IO.BinaryReader p_BinaryReader, ref int p_iIndexOffset, ref int p_iType, ref int p_iRefValue)
		{
			bool bRet = false;
			try
			{
				p_iIndexOffset =p_BinaryReader.ReadUInt16() & 0xFFFF;
				p_iType = p_BinaryReader.ReadUInt16() & 0xFFFF;
				p_iRefValue = p_BinaryReader.ReadInt32();
				if(0x0102 == p_iIndexOffset && p_iRefValue == 0 && (p_iType >0  && p_iType < 511))
				{
					bRet = true;
				}
				else if(0x02 == p_iIndexOffset && p_iRefValue == 0 && (p_iType >0  && p_iType < 340))
				{
					bRet = true;
				}
				else
					bRet = false;
				p_BinaryReader.BaseStream.Position = 0x0;
			}
			catch(Exception exObj)
			{
				m_objLogFile.Fatal(exObj.Message);
				m_objLogFile.Fatal(exObj.StackTrace);
				p_BinaryReader.BaseStream.Position = 0x0;
			}
			return bRet;	
		}
			#endregion


		#endregion
    }
}
