/*
 * Decodes raw blocks of a 32-bit store file and rebuilds its index records from them.
 * getEncryptionType reads a block's first header words to pick a numeric encoding code,
 * decryptNodePageSimple reads the block through getBuffer and undoes that encoding,
 * decryptNodePage appends the result to a MessageItem's ByteArrPages, and readPageMetaData then
 * parses one of those pages into a PageData offset table. The readDescLeafNode overloads turn
 * fixed-size entries into BTreeDescLeafNode records. validateDescNodeThread32Bit runs on a worker
 * thread: it prunes candidate offsets in m_arrDescMarkLst, parses the surviving blocks, then
 * splits the keys of m_uniqueDescDictList into folder and message id lists. strongDecryption and
 * compressibleDecryption read from m_BinaryReader at its current position, and progress updates to
 * the shared counter are made under lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections;
using log4net;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// 32-Bit Reader
    /// </summary>
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Reads Page Meta Data
        /// </summary>
        /// <param name="p_iPageIndex"></param>
        /// <param name="p_contItemObj"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool readPageMetaData(int p_iPageIndex, ref MessageItem p_contItemObj)
        {
            int o = 0, iLst = 0, iHeapOffset = 0, iIndOffsetMax = 0, iIndOffsetMin = 0, iIndOffset = 0, iTotalUX = 0;
            Int32 iRefVal = 0;
            Int32 iMapPageNo = 0, iMapRcrdNo = 0;
            byte[] byteArrayBuffer = null;
            Stream strm = null;
            BinaryReader binRead = null;

            try
            {

                // An out-of-range index returns false before any cast, so the caller can treat the
                // page as unparseable without catching an exception.
                if (p_iPageIndex < 0 || p_iPageIndex >= p_contItemObj.ByteArrPages.Count)
                    return false;

                byteArrayBuffer = (byte[])p_contItemObj.ByteArrPages[p_iPageIndex];
                strm = new MemoryStream(byteArrayBuffer);
                binRead = new BinaryReader(strm);

                // The fixed header read below is two 16-bit words plus a 32-bit value, so a page
                // needs at least 8 bytes. A null page never reaches this test, because the
                // MemoryStream constructor throws first and the catch returns false.
                if (byteArrayBuffer != null && byteArrayBuffer.Length < 8)
                    return false;

                MessageItem.PageData pageDataRecd = new MessageItem.PageData();
                strm.Seek(0, SeekOrigin.Begin);
                iIndOffsetMax = (binRead.ReadByte() & 0x00FF);
                iIndOffsetMin = (binRead.ReadByte() & 0x00FF);

                // Rewinds because the two single-byte reads consumed the first word. The same two
                // bytes are then read as one little-endian word; for example, bytes 0x10 0x02 give
                // IndexOffset 0x0210 = 528.
                strm.Seek(0, SeekOrigin.Begin);
                // The Int16 cast turns any word of 0x8000 or more into a negative value, which the
                // range test below then rejects.
                pageDataRecd.IndexOffset = (Int16)(binRead.ReadUInt16() & 0xFFFF);
                iIndOffset = pageDataRecd.IndexOffset;
                iHeapOffset = (binRead.ReadUInt16() & 0xFFFF);
                iRefVal = binRead.ReadInt32();
                // IndexOffset must be below Length - 3 so that the count word at that offset can
                // be read. For a 512-byte page, the largest accepted IndexOffset is 508.
                if (pageDataRecd.IndexOffset >= 0 && pageDataRecd.IndexOffset < (byteArrayBuffer.Length - 1 - 2))
                {
                    strm.Seek(pageDataRecd.IndexOffset, SeekOrigin.Begin);
                    pageDataRecd.IndexCount = (Int16)(binRead.ReadInt16() & 0xFFFF);

                }
                else
                    return false;


                pageDataRecd.IndexArray = new ArrayList();
                // The table of offsets starts 4 bytes past IndexOffset, after the count word and
                // one more word. Entry 0 is implicit and seeded here as 0, so the loop only fills
                // entries 1 onward.
                if (pageDataRecd.IndexOffset + 4 < byteArrayBuffer.Length)
                {
                    strm.Seek(pageDataRecd.IndexOffset + 4, SeekOrigin.Begin);
                    pageDataRecd.IndexArray.Add(0);
                }
                else
                    return false;
                
                
                // Reads up to IndexCount + 1 words; together with the seeded 0 the table can reach
                // the IndexCount + 2 entries required below. With IndexCount 3, four words are
                // read and a complete table has five entries.
                for (int i = 1; i < pageDataRecd.IndexCount + 2; i++)
                {
                    // Stops at the end of the buffer instead of letting ReadInt16 throw; a table
                    // cut short this way then fails the count check.
                    if (strm.Position + 2 > strm.Length)
                        break;

                    o = binRead.ReadInt16() & 0xFFFF;

                    if (i == 1)
                        iLst = o;



                    // The first word is always kept. A later word is kept only if it is positive,
                    // no larger than IndexOffset, and not smaller than the last kept word, so the
                    // table never decreases. A single rejected word leaves the table one entry
                    // short and the page is refused.
                    if ((o > 0 && o <= pageDataRecd.IndexOffset && (iLst <= o)) || i == 1)
                    {
                        iLst = o;
                        pageDataRecd.IndexArray.Add(o);
                    }

                }

                // A rejected word or an early end of buffer shows up here as a short table.
                if (pageDataRecd.IndexArray.Count != pageDataRecd.IndexCount + 2)
                {
                    return false;
                }

                // The last table entry must equal IndexOffset or IndexOffset - 1. With IndexOffset
                // 528, only 528 or 527 passes.
                if (!((pageDataRecd.IndexOffset == (int)pageDataRecd.IndexArray[pageDataRecd.IndexArray.Count - 1]) || ((pageDataRecd.IndexOffset == (int)pageDataRecd.IndexArray[pageDataRecd.IndexArray.Count - 1] + 1))))
                    return false;

                #region Special Pages Processing

                // For pages whose second header word is 0xBCEC, the header values are stored on
                // the item and RefValue is split by readRefValue into a page number and a record
                // number. When both are in range, an 8-byte header (four bytes and an Int32) is
                // read from this page at the offset that the table holds for that record.
                if (iHeapOffset == 0XBCEC)
                {
                    p_contItemObj.IndexOffset = iIndOffset;
                    p_contItemObj.Type = iHeapOffset;
                    p_contItemObj.RefValue = iRefVal;

                    readRefValue(p_contItemObj.RefValue, ref iMapPageNo, ref iMapRcrdNo);
                    if (iMapPageNo >= 0 && iMapPageNo < p_contItemObj.ByteArrPages.Count)
                    {
                        if (iMapRcrdNo >= 0 && iMapRcrdNo < pageDataRecd.IndexArray.Count)
                        {
                            strm.Position = (Int32)pageDataRecd.IndexArray[iMapRcrdNo];
                            p_contItemObj.b5HeaderObj.Type = binRead.ReadByte();
                            p_contItemObj.b5HeaderObj.IdentifierSize = binRead.ReadByte();
                            p_contItemObj.b5HeaderObj.ValueSize = binRead.ReadByte();
                            p_contItemObj.b5HeaderObj.Level = binRead.ReadByte();
                            p_contItemObj.b5HeaderObj.RefValue = binRead.ReadInt32();
                        }
                    }
                    // If either range test failed, b5HeaderObj keeps whatever Type it held before.
                    // Any Type other than 0xB5 rejects the page before its PageData is stored.
                    if (p_contItemObj.b5HeaderObj.Type != 0XB5)
                        return false;

                    // The RefValue from the 8-byte header is resolved the same way, and its page
                    // and record numbers become the item's map coordinates.
                    readRefValue(p_contItemObj.b5HeaderObj.RefValue, ref iMapPageNo, ref iMapRcrdNo);
                    p_contItemObj.MapPageNo = iMapPageNo;
                    p_contItemObj.MapRecordNo = iMapRcrdNo;
                }

                //Type Id of BTH Record pages
                if (iHeapOffset == 0X7CEC)
                {
                    // Pages with second header word 0x7CEC only record their header fields on the
                    // item; the map counters are reset before readRefValue.
                    p_contItemObj.IndexOffset = iIndOffset;
                    p_contItemObj.Type = iHeapOffset;
                    p_contItemObj.RefValue = iRefVal;
                    iMapPageNo = 0;
                    iMapRcrdNo = 0;

                    readRefValue(iRefVal, ref iMapPageNo, ref iMapRcrdNo);

                }


                #endregion
                
                // Only pages that pass every check are appended, so PDataPages can end up shorter
                // than ByteArrPages and the two lists' positions need not match.
                p_contItemObj.PDataPages.Add(pageDataRecd);
                return true;
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("readPageMetaData : Exception reading page Metadata(PageIndex,Contact'sFileOffset)=(" + p_iPageIndex.ToString() + "," + p_contItemObj.FileOffset.ToString() + "); Exception : " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Helps decrypt node pages
        /// </summary>
        /// <param name="p_iEncryption"></param>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_contItemObj"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool decryptNodePage(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            Byte[] byteBufferindexNode = null;
            try
            {
                // decryptNodePageSimple returns true even when it replaces a mis-sized page with
                // an empty array. Such a page is still appended here, so ByteArrPages keeps one
                // entry per successful call.
                if (!decryptNodePageSimple(p_iEncryption, p_IndexNodeObj, ref byteBufferindexNode))
                    return false;

                p_contItemObj.ByteArrPages.Add(byteBufferindexNode);
                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Helps decrypt node pages
        /// </summary>
        /// <param name="p_iEncryption"></param>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_page"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool decryptNodePageSimple(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref Byte[] p_page)
        {
            // Cleared first so that every early exit leaves the caller with null rather than a
            // stale buffer.
            p_page = null;

            try
            {

                // Only codes 0, 1, 2, 8, 9 and 10 are decoded. Other codes that getEncryptionType
                // can return, such as 3, 4 and 7, make this method return false.
                if (!(p_iEncryption == 0 || p_iEncryption == 1 || p_iEncryption == 2 || p_iEncryption == 8 || p_iEncryption == 9 || p_iEncryption == 10))
                    return false;


                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out p_page);

                // Codes 0 and 8 keep the bytes as read, 1 and 9 run DecryptCompressibleBlk, and 2
                // and 10 run DecryptStrongBlk keyed by the node Id. After each branch, a null
                // buffer or one whose length differs from Size becomes a zero-length array while
                // the method still returns true, so callers must test Length.
                switch (p_iEncryption)
                {
                    case 0:
                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];

                        break;
                    case 1:
                        if (!DecryptCompressibleBlk(ref p_page, p_IndexNodeObj.Size))
                            return false;

                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];

                        break;

                    case 2:
                        // The node Id is passed as the key input, so the same bytes decode
                        // differently under a different Id.
                        if (!DecryptStrongBlk(p_IndexNodeObj.Id, p_IndexNodeObj.Size, ref p_page))
                            return false;

                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];

                        break;

                    case 8:
                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];

                        break;
                    case 9:
                        if (!DecryptCompressibleBlk(ref p_page, p_IndexNodeObj.Size))
                            return false;

                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];


                        break;
                    case 10:
                        if (!DecryptStrongBlk(p_IndexNodeObj.Id, p_IndexNodeObj.Size, ref p_page))
                            return false;

                        if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                            p_page = new byte[0];

                        break;
                }


                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Helps decrypt strong encryption
        /// </summary>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_byteBuffer"></param>
        /// <param name="p_strm"></param>
        /// <param name="p_arrayBinReader"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool strongDecryption(BTreeIndexLeafNode p_IndexNodeObj, out Byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            // The encoded bytes are read from m_BinaryReader at its current position, so the
            // caller must position the underlying stream at the block first, as getEncryptionType
            // does.
            byte byteToRead;
            int iCount = 0;
            int iRemSize = p_IndexNodeObj.Size;
            try
            {
                // The key is the low 32 bits of Id, XORed with its own upper 16 bits. For Id
                // 0x00050003 this gives 0x00050003 ^ 0x0005 = 0x00050006.
                uint lCryptKey = (uint)p_IndexNodeObj.Id;
                lCryptKey ^= lCryptKey >> 16;
                // Sizes outside 1..8192 set every out parameter to null and return false without
                // reading.
                if (iRemSize > 0 && (iRemSize <= 8192))
                    p_byteBuffer = m_BinaryReader.ReadBytes(iRemSize);
                else
                {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }


                // Each byte goes through three substitutions, using the first, second and third
                // 256-entry sections of m_mpbbCrypt. Before and between them the key's low byte
                // and second byte are added and then subtracted, with byte arithmetic wrapping
                // modulo 256. The key is incremented after every byte, so byte n is decoded with
                // key + n. If ReadBytes returned fewer bytes than requested, the indexing throws
                // and the catch returns false.
                while ((--iRemSize) >= 0)
                {
                    byteToRead = p_byteBuffer[iCount];
                    byteToRead = (Byte)(byteToRead + (byte)(lCryptKey));
                    byteToRead = m_mpbbCrypt[byteToRead];
                    byteToRead = (Byte)(byteToRead + (byte)(lCryptKey >> 8));
                    byteToRead = m_mpbbCrypt[byteToRead + 256];
                    byteToRead = (Byte)(byteToRead - (byte)(lCryptKey >> 8));
                    byteToRead = m_mpbbCrypt[byteToRead + (2 * 256)];
                    byteToRead = (Byte)(byteToRead - (byte)(lCryptKey));
                    p_byteBuffer[iCount++] = (byte)byteToRead;
                    lCryptKey = (uint)lCryptKey + 1;

                }

                // The outputs wrap the buffer that was decoded in place.
                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;

            }

        }

        /// <summary>
        /// Returns the compression type applied to the data
        /// </summary>
        /// <param name="p_iEncryption"></param>
        /// <param name="p_IndexNodeObj"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool getEncryptionType(ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj)
        {
            int megiq = 0, iMABBE = 0, iSize = 0;
            bool eodg = false;
            BTreeIndexLeafNode BakIndexNode;
            Stream p_strm = null;
            BinaryReader p_arrayBinReader = null;
            BinaryReader p_MemBinReader = null;
            MemoryStream p_Mem = null;
            byte[] p_byteBuffer = null;
            byte[] pbTestData = null;

            try
            {
                // Reads the whole block, but only the first 8 bytes are examined: a word at offset
                // 0, a word at offset 2, and an Int32 at offset 4.
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out p_byteBuffer);
                p_Mem = new MemoryStream(p_byteBuffer);
                p_MemBinReader = new BinaryReader(p_Mem);

                megiq = p_MemBinReader.ReadUInt16() & 0xFFFF;
                iMABBE = p_MemBinReader.ReadUInt16() & 0xFFFF;//Data Header Type
                iSize = p_MemBinReader.ReadInt32();

                // The tests run in order and the first match wins. A block starting with word
                // 0x201 gets code 4 and one starting with 0x101 gets code 3, provided the Int32
                // and the second word fall inside the given ranges. For example, first word 0x101,
                // second word 0x0010 and Int32 10000 give code 3.
                if (megiq == 0X201 && iSize > 8351780 && iSize <= 0XFFDF2848 && (iMABBE > 0 && iMABBE <= 0X0202))
                {
                    p_iEncryption = 4;
                    eodg = true;
                }
                else if (megiq == 0X101 && iSize > 8192 && iSize <= 8351780 && (iMABBE > 0 && iMABBE <= 0X03FD))
                {
                    p_iEncryption = 3;
                    eodg = true;
                }
                else if (iMABBE == 0XBCEC)
                {
                    p_iEncryption = 0;
                    eodg = true;
                }
                else if (iMABBE == 0X93FF)
                {
                    p_iEncryption = 1;
                    eodg = true;
                }
                else if (iMABBE == 0X7CEC)
                {
                    p_iEncryption = 8;
                    eodg = true;
                }
                else if (iMABBE == 0X1CFF)
                {
                    p_iEncryption = 9;
                    eodg = true;
                }

                // When no plain signature matched, the block's first bytes are decoded with
                // strongDecryption and the signature test is repeated on the result. Bytes EC BC
                // at offsets 2 and 3 are the little-endian word 0xBCEC.
                if (!eodg)
                {


                    BakIndexNode = new BTreeIndexLeafNode();
                    BakIndexNode.Id = p_IndexNodeObj.Id;
                    BakIndexNode.Offset = p_IndexNodeObj.Offset;
                    // Only up to 4 bytes are decoded, enough to reach the second word. A block
                    // shorter than 4 bytes makes the index at pbTestData[3] throw, and the catch
                    // then returns false because eodg is still unset.
                    BakIndexNode.Size = p_IndexNodeObj.Size > 4 ? ((UInt16)4) : p_IndexNodeObj.Size;

                    // strongDecryption reads through m_BinaryReader from the current position, so
                    // the file is positioned at the block first.
                    m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                    if (strongDecryption(BakIndexNode, out pbTestData, out p_strm, out p_arrayBinReader))
                    {
                        if (pbTestData[2] == 0xEC && pbTestData[3] == 0xBC)
                        {
                            p_iEncryption = 2;
                            eodg = true;
                        }
                        else if (pbTestData[2] == 0xEC && pbTestData[3] == 0x7C)
                        {
                            p_iEncryption = 10;
                            eodg = true;
                        }
                        else
                        {
                            // Once the strong decode succeeds, any unmatched signature still
                            // returns true, with code 7, which decryptNodePageSimple refuses.
                            p_iEncryption = 7;
                            eodg = true;
                        }
                    }
                }
                return eodg;

            }
            catch (Exception ex)
            {
                // Returns whatever eodg held when the exception was thrown.
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                return eodg;
            }
        }

        #region Validation Methods

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool validateStrongBC()
        {
            return true;
        }


        /// <summary>
        /// Helps decrypt compressible encryption
        /// </summary>
        /// <param name="p_iSize"></param>
        /// <param name="p_byteBuffer"></param>
        /// <param name="p_strm"></param>
        /// <param name="p_arrayBinReader"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool compressibleDecryption(int p_iSize, out Byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            try
            {
                int iCount;
                int iRemSize;

                // Reads p_iSize bytes at m_BinaryReader's current position. As in
                // strongDecryption, sizes outside 1..8192 null every output and return false.
                if (p_iSize > 0 && (p_iSize <= 8192))
                    p_byteBuffer = m_BinaryReader.ReadBytes(p_iSize);
                else
                {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }

                // The outer loop steps through the buffer 512 bytes at a time and the inner loop
                // covers each stride, so every byte is replaced exactly once. Because a byte value
                // is 0..255, the % 512 leaves it unchanged; for example, byte 0x41 is replaced by
                // m_arrCompressibleEncryption[0x41].
                for (iCount = 0; iCount < p_iSize; iCount += 512)
                {
                    for (iRemSize = 0; iRemSize < 512 && (iCount + iRemSize) < p_iSize; iRemSize++)
                    {

                        int iCompr = p_byteBuffer[iCount + iRemSize] % 512;
                        p_byteBuffer[iCount + iRemSize] = PSTReaderManager.m_arrCompressibleEncryption[iCompr];


                    }
                }




                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("compressibleDecryption : Exception decrypting compressible decrypion; Exception : " + ex.Message);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;
            }
        }


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool validatePMapNode()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool validateAMapNode()
        {
            return true;
        }





        #endregion

        #region ##### NEW FUNCTIONS for CAPACITY OPTIMIZED CODE #####


        
        /// <summary>
        /// Desc Node validation List for 32-Bit File Format
        /// </summary>
        /// <param name="p_DictionaryList"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private bool readDescLeafNode32Bit(Dictionary<Int64, BTreeDescLeafNode> p_DictionaryList, BtreeDescNode p_DNode, BinaryReader p_binReader, FileStream p_fileStrm)
        {

            // Entries are 32 bytes each: three Int64 values, an Int32 ParentID, and 4 skipped
            // bytes. They are read from p_binReader's current position, and p_fileStrm is only
            // null-checked. At most 20 entries are accepted.
            BTreeDescLeafNode descLeafObj = new BTreeDescLeafNode();
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 20)
            {
                PSTReaderManager.m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                int j = 0;
                while (j < 20 && j < p_DNode.ItemCount)
                {
                    BTreeDescLeafNode DescObj = new BTreeDescLeafNode();
                    DescObj.Id = p_binReader.ReadInt64();
                    DescObj.DescID = p_binReader.ReadInt64();
                    DescObj.ListID = p_binReader.ReadInt64();
                    DescObj.ParentID = p_binReader.ReadInt32();
                    p_binReader.BaseStream.Position += 4;
                    DescObj.ChildNodes = null;

                    // The mask clears the sign bit and bit 0, so both ids become non-negative and
                    // even; for example, 0x25 becomes 0x24.
                    DescObj.DescID = DescObj.DescID & 0x7FFFFFFFFFFFFFFE;
                    DescObj.ListID = DescObj.ListID & 0x7FFFFFFFFFFFFFFE;

                    // Invalid entries are skipped only after all their fields have been read, so
                    // the reader stays aligned on the next 32-byte entry.
                    if (DescObj.Id < 33 || DescObj.DescID < 4 || DescObj.ListID < 0 || DescObj.ParentID < 0)
                    {
                        j++;
                        continue;
                    }


                    //Condition added to add only unique id of messages read
                    if (p_DictionaryList.ContainsKey((Int64)DescObj.Id) == false)
                    {
                        p_DictionaryList.Add(DescObj.Id, DescObj);
                    }
                    else
                    {
                        BTreeDescLeafNode tempNode = null;
                        if (p_DictionaryList.TryGetValue(DescObj.Id, out tempNode))
                        {

                            Boolean bDescListBExists = false;
                            Boolean bFlag = false;

                            if ((tempNode.DescID == DescObj.DescID) && (tempNode.ListID == DescObj.ListID) && (tempNode.ParentID == DescObj.ParentID))
                            {
                                bDescListBExists = true;
                            }

                            // When the incoming DescID is larger, its values are swapped into the
                            // dictionary node and the old values go into the child list. For
                            // example, stored (0x40, 0x80, 5) and incoming (0x60, 0x90, 5) leave
                            // the node at (0x60, 0x90, 5) with a child (0x40, 0x80, 5).
                            if (tempNode.DescID < DescObj.DescID)
                            {
                                descLeafObj = new BTreeDescLeafNode();
                                descLeafObj.DescID = DescObj.DescID;
                                descLeafObj.ListID = DescObj.ListID;
                                descLeafObj.ParentID = DescObj.ParentID;
                                bFlag = true;

                            }


                            if (!bDescListBExists && tempNode.ChildNodes != null)
                            {
                                foreach (BTreeDescLeafNode tempdesc in tempNode.ChildNodes)
                                {
                                    if ((tempdesc.DescID == DescObj.DescID) && (tempdesc.ListID == DescObj.ListID) && (tempdesc.ParentID == DescObj.ParentID))
                                    {
                                        bDescListBExists = true;
                                        break;
                                    }
                                }
                            }


                            if (!bDescListBExists)
                            {
                                if (bFlag && descLeafObj != null)
                                {
                                    DescObj.DescID = tempNode.DescID;
                                    DescObj.ListID = tempNode.ListID;
                                    DescObj.ParentID = tempNode.ParentID;

                                    tempNode.DescID = descLeafObj.DescID;
                                    tempNode.ListID = descLeafObj.ListID;
                                    tempNode.ParentID = descLeafObj.ParentID;
                                }


                                if (tempNode.ChildNodes == null)
                                    tempNode.ChildNodes = new ArrayList();

                                tempNode.ChildNodes.Add(DescObj);
                            }

                        }

                    }

                    j++;
                }

                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                return false;

            }
        }

        /// <summary>
        /// Reads the desc leaf node entries
        /// </summary>
        /// <param name="p_binReader"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal override bool readDescLeafNode(BtreeDescNode p_DNode, BinaryReader p_binReader)
        {

            // Entries here are 16 bytes: four Int32 values read from p_binReader's current
            // position. At most 31 entries are accepted.
            BTreeDescLeafNode descLeafObj = new BTreeDescLeafNode();
            if (p_binReader == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 31)
            {
                PSTReaderManager.m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                int j = 0;
                while (j < p_DNode.ItemCount)
                {
                    BTreeDescLeafNode DescObj = new BTreeDescLeafNode();
                    DescObj.Id = p_binReader.ReadInt32();
                    DescObj.DescID = (Int64)p_binReader.ReadInt32();
                    DescObj.ListID = (Int64)p_binReader.ReadInt32();
                    DescObj.ParentID = p_binReader.ReadInt32();
                    DescObj.ChildNodes = null;

                    // The Int32 is sign-extended before masking, and the mask also clears the
                    // upper 32 bits. A stored -1 therefore becomes 0xFFFFFFFE, so both ids end up
                    // between 0 and 0xFFFFFFFE with bit 0 cleared.
                    DescObj.DescID = DescObj.DescID & 0xFFFFFFFE;
                    DescObj.ListID = DescObj.ListID & 0xFFFFFFFE;

                    if (DescObj.Id < 33 || DescObj.DescID < 4 || DescObj.ListID < 0 || DescObj.ParentID < 0)
                    {
                        j++;
                        continue;
                    }

                    // Accepted entries are handed to Add under the Id; rejected ones still advance
                    // the reader by 16 bytes.
                    Add((Int64)DescObj.Id, DescObj);
                    j++;
                }

                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + ex.Message);
                return false;

            }
        }

        /// <summary>
        /// Reads the desc leaf node entries
        /// </summary>
        /// <param name="shRecCnt"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal override bool readDescLeafNode(BtreeDescNode p_DNode, int shRecCnt)
        {

            BTreeDescLeafNode descLeafObj = new BTreeDescLeafNode();
            MemoryStream objMemStream = null;
            BinaryReader objMemReader = null;
            // Same 16-byte layout as the other overload, but read from p_DNode.Data through a
            // private MemoryStream, so the file position is untouched. shRecCnt is only required
            // to be positive.
            if (shRecCnt <= 0 || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 31 || p_DNode.Data == null || p_DNode.Data.Length == 0)
            {
                PSTReaderManager.m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                objMemStream = new MemoryStream(p_DNode.Data);
                objMemReader = new BinaryReader(objMemStream);
                int j = 0;
                // If Data holds fewer than ItemCount * 16 bytes, ReadInt32 throws and false is
                // returned, but entries already passed to Add stay added.
                while (j < p_DNode.ItemCount)
                {
                    BTreeDescLeafNode DescObj = new BTreeDescLeafNode();
                    DescObj.Id = objMemReader.ReadInt32();
                    DescObj.DescID = (Int64)objMemReader.ReadInt32();
                    DescObj.ListID = (Int64)objMemReader.ReadInt32();
                    DescObj.ParentID = objMemReader.ReadInt32();
                    DescObj.ChildNodes = null;

                    DescObj.DescID = DescObj.DescID & 0xFFFFFFFE;
                    DescObj.ListID = DescObj.ListID & 0xFFFFFFFE;

                    if (DescObj.Id < 33 || DescObj.DescID < 4 || DescObj.ListID < 0 || DescObj.ParentID < 0)
                    {
                        j++;
                        continue;
                    }

                    Add((Int64)DescObj.Id, DescObj);
                    j++;
                }

                return true;

            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + ex.Message);
                return false;

            }
        }


        /// <summary>
        /// value
        /// </summary>
        /// <param name="param"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void validateDescNodeThread32Bit(Object param)
        {
            Int16 btLevel = 0, iChar = 0, iItemCnt = 0, shLst = 0;
            Int32 iInitialFSize = 0, iRdNode = 0, lmiczpf = 0;
            Int32 i = 0, j = 0, iTotSz = 0;
            Int16 shPct1 = 0, shPct1Last = 0;

            // param must be a threadParam carrying the file stream and doneEvent. Every return
            // inside the try and catch sets doneEvent, so a thread waiting on it is released on
            // stop, on failure and on completion.
            threadParam pStream = (threadParam)param;
            FileStream fileStrmNdRd = pStream.fstream;
            BinaryReader binReader = new BinaryReader(fileStrmNdRd);

            try
            {
                iInitialFSize = m_arrDescMarkLst.Count;
                // Walks backwards so that RemoveAt(i) only shifts entries that have already been
                // visited.
                for (i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    // The stop flag is polled once per candidate, so a stop request takes effect
                    // between nodes.
                    if (m_StopFlag)
                    {
                        pStream.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // Each mark is a file offset that lies 12 bytes before the end of a
                        // 512-byte block starting 0x1F4 (500) bytes earlier. The block must fit in
                        // the file; for example, mark 16896 needs bytes 16396 through 16907.
                        if (m_arrDescMarkLst[i] - 0x1F4 < 0 || m_arrDescMarkLst[i] + 12 > fileStrmNdRd.Length)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        btLevel = 0;
                        iChar = 0;
                        iItemCnt = 0;
                        shLst = -1;
                        iRdNode = 0;

                        // The four bytes just before the mark are a header: an entry count of at
                        // most 31, then bytes that must equal 31, 16 and 0. Any mismatch drops the
                        // candidate.
                        fileStrmNdRd.Position = m_arrDescMarkLst[i] - 4;
                        btLevel = binReader.ReadByte();
                        if (btLevel < 0 || btLevel > 31)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                        iChar = binReader.ReadByte(); //max index
                        if (iChar != 31)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                        iItemCnt = binReader.ReadByte();
                        if (iItemCnt != 16)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                        shLst = binReader.ReadByte();
                        if (shLst != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The Int32 eight bytes past the mark is kept as NodeCRC without being
                        // checked.
                        fileStrmNdRd.Position = m_arrDescMarkLst[i] + 4 + 4;
                        iRdNode = binReader.ReadInt32();

                        BtreeDescNode DNode = new BtreeDescNode();
                        fileStrmNdRd.Position = m_arrDescMarkLst[i] - 0x1F4;
                        DNode.FileOffset = fileStrmNdRd.Position;
                        DNode.Level = shLst;
                        // The first header byte becomes ItemCount and the zero byte becomes Level.
                        DNode.ItemCount = btLevel;
                        DNode.NodeCRC = iRdNode;
                        DNode.Childs = new ArrayList();
                        DNode.Data = binReader.ReadBytes(512);

                        // Rewinds to the block start so that readDescLeafNode parses directly from
                        // the file. Thirty-one 16-byte entries end at mark - 4, exactly where the
                        // header begins.
                        fileStrmNdRd.Position = m_arrDescMarkLst[i] - 0x1F4;
                        // Several worker threads share this reader, so calls that Add into shared
                        // state are serialized on the instance.
                        lock (this)
                        {
                            readDescLeafNode(DNode, binReader);
                        }
                    }
                    catch (Exception exec)
                    {
                        // A failure on one candidate drops only that candidate; the loop goes on
                        // with the next.
                        m_arrDescMarkLst.RemoveAt(i);
                        continue;
                    }
                    // Maps progress onto 8 units and pushes only the increase over the last
                    // reported value. With Count 100 and i 50, (50 * 8) / 100 gives 4. Count is at
                    // least 1 here because a removal always skips this step.
                    shPct1 = (Int16)(((m_arrDescMarkLst.Count - i) * 8) / m_arrDescMarkLst.Count);
                    if (shPct1 > shPct1Last)
                    {
                        lock (this)
                        {
                            m_iThreadProgressBar += (Int16)(shPct1 - shPct1Last);
                            if (Progress32Bit != null)
                                Progress32Bit(m_iThreadProgressBar, 0);
                        }

                        shPct1Last = shPct1;
                    }
                }

                lmiczpf = m_arrDescMarkLst.Count;
                PSTReaderManager.m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + iInitialFSize.ToString() + " Final Count = " + lmiczpf.ToString() + " Rejected Node = " + (iInitialFSize - lmiczpf).ToString());

                m_allFolderIDList = new List<long>();
                m_allMessageList = new List<long>();

                iTotSz = 0;

                Dictionary<Int64, Int64> folIDList = new Dictionary<Int64, Int64>();
                Dictionary<Int64, Int64> msgIDList = new Dictionary<Int64, Int64>();
                Dictionary<Int64, Int64> uniqFolder = new Dictionary<Int64, Int64>();

                // Each key is classified by its low 5 bits: 2 means folder and 4 means message.
                // For example, 0x8022 gives 2 and 0x2004 gives 4. Other values are ignored.
                foreach (KeyValuePair<Int64, BTreeDescLeafNode> tmpDescPair in m_uniqueDescDictList)
                {
                    iTotSz = (Int32)(tmpDescPair.Key & 0x1f);

                    switch (iTotSz)
                    {
                        case 2:
                            if (folIDList.ContainsKey(tmpDescPair.Key) == false)
                            {
                                m_allFolderIDList.Add(tmpDescPair.Key);
                                folIDList.Add(tmpDescPair.Key, tmpDescPair.Key);

                                // A parent id between 290 and 0x200024 that is not yet a known
                                // folder is remembered, so that folders seen only as parents are
                                // still listed.
                                if (tmpDescPair.Value.ParentID >= 290 && tmpDescPair.Value.ParentID < 0x200024 && uniqFolder.ContainsKey(tmpDescPair.Value.ParentID) == false && folIDList.ContainsKey(tmpDescPair.Value.ParentID) == false)
                                    uniqFolder.Add(tmpDescPair.Value.ParentID, tmpDescPair.Value.ParentID);
                            }
                            break;

                        case 4:
                            if (msgIDList.ContainsKey(tmpDescPair.Key) == false)
                            {
                                m_allMessageList.Add(tmpDescPair.Key);
                                msgIDList.Add(tmpDescPair.Key, tmpDescPair.Key);

                                if (tmpDescPair.Value.ParentID >= 290 && tmpDescPair.Value.ParentID < 0x200024 && uniqFolder.ContainsKey(tmpDescPair.Value.ParentID) == false)
                                    uniqFolder.Add(tmpDescPair.Value.ParentID, tmpDescPair.Value.ParentID);
                            }
                            break;

                        default:
                            break;
                    }

                }

                // Remembered parents that never appeared as folder entries are appended after all
                // direct folders, with no duplicates.
                foreach (KeyValuePair<Int64, Int64> tmpDescPair in uniqFolder)
                {
                    if (folIDList.ContainsKey(tmpDescPair.Key) == false)
                    {
                        folIDList.Add(tmpDescPair.Key, tmpDescPair.Key);
                        m_allFolderIDList.Add(tmpDescPair.Key);
                    }
                }


                lock (this)
                {
                    // The final step adds 2 units to the shared counter, reports it, and records
                    // it as m_iPrevPercentage.
                    m_iThreadProgressBar += 2;
                    Progress32Bit(m_iThreadProgressBar, 0);
                    updateReaderPercentage(m_iThreadProgressBar);
                    m_iPrevPercentage = m_iThreadProgressBar;
                }

                folIDList.Clear();
                msgIDList.Clear();
                uniqFolder.Clear();

            }
            catch (Exception exec)
            {
                PSTReaderManager.m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + exec.Message);
                pStream.doneEvent.Set();
                return;
            }


            pStream.doneEvent.Set();
        }
        #endregion

    }
}
