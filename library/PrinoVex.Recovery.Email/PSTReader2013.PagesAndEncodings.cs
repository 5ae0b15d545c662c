/*
 * Turns raw node and page bytes read from a mail store file into checked structures for recovery.
 * A node is first classified by getEncryptionType, then decoded by decryptNodePageSimple (kept as
 * read, table substitution, keyed three-table substitution or deflate) and appended by
 * decryptNodePage to a MessageItem's page list, where readPageMetaData parses each page's header
 * and offset index. Descriptor and index leaf nodes are parsed as fixed 32- and 24-byte entries,
 * filtered for implausible values and collected through Add or a dictionary keyed by Id. Scanning
 * helpers step back from a reader position to test page trailers and record candidate pages
 * through AddRowToDescTab and AddRowToIndexTab, while IsByteDeletionCase2013 searches a buffer,
 * then the file, for a marker that sets m_lngStart. The methods share m_StrFileName,
 * m_StrFileFormat, fileSize, m_lngStart and m_StopFlag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Security.Cryptography;
using System.Security.Policy;

using System.Reflection;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        /// <summary>
        /// Reads the page header and index of the page at p_iPageIndex
        /// </summary>
        /// <param name="p_iPageIndex"></param>
        /// <param name="p_contItemObj"></param>
        /// <returns></returns>
        private bool readPageMetaData(int p_iPageIndex, ref MessageItem p_contItemObj)
        {
            int iOffset;
            int IndexOffset;
            int Type;
            int RefValue;

            int MapPageNo = 0, MapRecordNo = 0;
            int MessageStoreNode, MessageStoreRecord;

            byte[] Page;
            MemoryStream stream;
            BinaryReader binReader;

            try
            {
                // The index must address an existing entry of ByteArrPages, which decryptNodePage
                // fills in call order, so a page has to be decoded and appended before its
                // metadata can be read here.
                if ((p_iPageIndex < 0) || (p_iPageIndex >= p_contItemObj.ByteArrPages.Count))
                    return false;

                Page = (byte[])p_contItemObj.ByteArrPages[p_iPageIndex];
                stream = new MemoryStream((byte[])Page);
                binReader = new BinaryReader((Stream)stream);

                if (Page != null)
                {
                    // Eight bytes is the fixed header read next: a 2-byte index offset, a 2-byte
                    // type and a 4-byte reference value. A page that decryptNodePageSimple emptied
                    // (length 0) is rejected here.
                    if (Page.Length < 8)
                        return false;
                }

                MessageItem.PageData pdataObj = new MessageItem.PageData();

                // The unsigned 16-bit offset is cast to Int16, so values from 0x8000 upward become
                // negative and fail the range check below; for example 0x9000 becomes -28672.
                pdataObj.IndexOffset = (Int16)(binReader.ReadUInt16() & 0xFFFF);
                IndexOffset = pdataObj.IndexOffset;
                Type = (Int32)(binReader.ReadUInt16() & 0xFFFF);
                RefValue = binReader.ReadInt32();

                //
                // Index
                //
                if ((pdataObj.IndexOffset >= 0) && (pdataObj.IndexOffset < (Page.Length - 1 - 0x02)))
                {
                    // The range test above keeps IndexOffset at most Page.Length - 4, so the
                    // 2-byte count read here fits inside the page; for a 100-byte page the largest
                    // accepted offset is 96.
                    stream.Seek(pdataObj.IndexOffset, SeekOrigin.Begin);
                    pdataObj.IndexCount = (Int16)(binReader.ReadInt16() & 0xFFFF);
                }
                else
                    return false;

                pdataObj.IndexArray = new ArrayList();

                if ((pdataObj.IndexOffset + 4) < Page.Length)
                {
                    // The offsets table begins four bytes past IndexOffset, because two bytes
                    // after the count are not read. IndexArray gets a leading 0 before any offset
                    // from the page.
                    stream.Seek((pdataObj.IndexOffset + 0x04), SeekOrigin.Begin);
                    pdataObj.IndexArray.Add(0);
                }
                else
                    return false;

                // Reads IndexCount + 1 offsets (iIndex 1 through IndexCount + 1), stopping early
                // when fewer than two bytes remain. The first offset is always kept; each later
                // one is kept only if it is positive, no larger than IndexOffset and not smaller
                // than the previous kept offset.
                int OffsetPrev = 0;
                for (int iIndex = 1; (iIndex < ((pdataObj.IndexCount) + 0x02)) && (stream.Position + 2 <= stream.Length); iIndex++)
                {
                    iOffset = (binReader.ReadInt16() & 0xFFFF);
                    if (iIndex == 1)
                        OffsetPrev = iOffset;

                    if (((iOffset > 0) && (iOffset <= pdataObj.IndexOffset) && OffsetPrev <= iOffset) || (iIndex == 1))
                    {
                        OffsetPrev = iOffset;
                        pdataObj.IndexArray.Add(iOffset);
                    }
                }


                // With the leading 0, a fully accepted list has IndexCount + 2 entries, so any
                // rejected or unread offset fails the page. Example: IndexCount 2 with offsets 12,
                // 40, 100 and IndexOffset 100 gives [0, 12, 40, 100], four entries.
                if ((pdataObj.IndexArray.Count) != (pdataObj.IndexCount + 0x02))
                    return false;

                // The last kept offset must equal IndexOffset or be one less than it; with
                // IndexOffset 100, a final offset of 100 or 99 passes and 98 fails.
                if (pdataObj.IndexOffset != (int)pdataObj.IndexArray[(pdataObj.IndexArray.Count) - 1])
                {
                    if (pdataObj.IndexOffset != (int)pdataObj.IndexArray[(pdataObj.IndexArray.Count) - 1] + 1)
                        return false;
                }

                //
                // Page Map
                // Page Map Pointer
                //
                if (Type == 0xBCEC)
                {
                    // For type 0xBCEC the header values are copied to the item and RefValue is
                    // split by readRefValue into a page number and a record number.
                    p_contItemObj.IndexOffset = IndexOffset;
                    p_contItemObj.Type = Type;
                    p_contItemObj.RefValue = RefValue;

                    readRefValue(p_contItemObj.RefValue, ref MapPageNo, ref MapRecordNo);

                    if (MapPageNo >= 0)
                    {
                        if (MapPageNo < p_contItemObj.ByteArrPages.Count)
                        {
                            if (MapRecordNo >= 0)
                            {
                                if (MapRecordNo < pdataObj.IndexArray.Count)
                                {
                                    // The record is read from this page's own stream, at the
                                    // offset stored in IndexArray[MapRecordNo]; the page number is
                                    // only compared with the count of pages. If any bound fails,
                                    // b5HeaderObj keeps whatever values it already held.
                                    stream.Position = (int)pdataObj.IndexArray[MapRecordNo];

                                    // The record is 8 bytes: four single-byte fields followed by a
                                    // 4-byte reference value.
                                    p_contItemObj.b5HeaderObj.Type = binReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.IdentifierSize = binReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.ValueSize = binReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.Level = binReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.RefValue = binReader.ReadInt32();
                                }
                            }
                        }
                    }

                    // A record whose first byte is not 0xB5 rejects the whole page, and nothing is
                    // added to PDataPages.
                    if (p_contItemObj.b5HeaderObj.Type != (byte)0xB5)
                        return false;

                    // The record's own reference value is split again, and that pair, not the one
                    // from the page header, is what ends up in MapPageNo and MapRecordNo.
                    readRefValue(p_contItemObj.b5HeaderObj.RefValue, ref MapPageNo, ref MapRecordNo);
                    p_contItemObj.MapPageNo = MapPageNo;
                    p_contItemObj.MapRecordNo = MapRecordNo;

                }

                //
                // MessageStore
                //
                if (Type == 0x7CEC)
                {
                    // For type 0x7CEC the item receives the same three header values as above, but
                    // no record is read from the page.
                    p_contItemObj.IndexOffset = IndexOffset;
                    p_contItemObj.Type = Type;
                    p_contItemObj.RefValue = RefValue;

                    MessageStoreNode = 0;
                    MessageStoreRecord = 0;
                    readRefValue(RefValue, ref MessageStoreNode, ref MessageStoreRecord);
                }


                // The parsed offsets are appended only after every check has passed; pages of any
                // other type also reach this point and are kept without touching the item's header
                // fields.
                p_contItemObj.PDataPages.Add(pdataObj);

                return true;
            }
            catch (Exception oException)
            {
                // Any exception, such as reading past the end of a short page, is logged with its
                // stack trace and reported as false.
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Decrypts the node page and adds it to the pages of the item
        /// </summary>
        /// <param name="p_iEncryption"></param>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_contItemObj"></param>
        /// <returns></returns>
        private bool decryptNodePage(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            byte[] Page = null;

            try
            {
                // decryptNodePageSimple can return true with an empty array when the decoded
                // length does not match the node size; such a page is still appended, and
                // readPageMetaData later rejects it as shorter than 8 bytes.
                if (!decryptNodePageSimple(p_iEncryption, p_IndexNodeObj, ref Page))
                    return false;

                // Pages are appended in call order, and that order gives each page the index later
                // passed to readPageMetaData.
                p_contItemObj.ByteArrPages.Add((byte[])Page);                

                return true;
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads the node page and decrypts or decompresses it
        /// </summary>
        /// <param name="p_iEncryption"></param>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_page"></param>
        /// <returns></returns>
        private bool decryptNodePageSimple(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref byte[] p_page)
        {
            // p_page starts as null, so a mode that is not handled leaves the caller with no
            // buffer.
            p_page = null;
            bool bResult = false;

            try
            {
                // Only modes 0, 1, 2, 8, 9, 10, 11 and 12 are handled; the values 3, 4 and 7 that
                // getEncryptionType can also produce fall out here with false.
                if (p_iEncryption != 0 && p_iEncryption != 1 && p_iEncryption != 2 && p_iEncryption != 8 && p_iEncryption != 9 && p_iEncryption != 10 && p_iEncryption != 11 && p_iEncryption != 12)
                    return bResult;

                // The raw node bytes are read first for every mode; the 11 and 12 branches below
                // replace them with the result of TryDecompressDeflate.
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out p_page);
                // Modes 0 and 8 are not decrypted. Outside the "_2013BitFormat" format a buffer of
                // the wrong length becomes an empty array; in that format a buffer starting with
                // 0x78 0x9C is decompressed, an empty or missing one is only logged, and any other
                // is kept as read. With m_StrFileFormat null or empty the raw bytes are always
                // kept.
                if ((p_iEncryption == 0) || (p_iEncryption == 8))
                {

                    if (!string.IsNullOrEmpty(m_StrFileFormat) && !m_StrFileFormat.Equals("_2013BitFormat") && ((p_page == null) || (p_page.Length != p_IndexNodeObj.Size)))
                    {
                        p_page = new byte[0];
                    }
                    else if (!string.IsNullOrEmpty(m_StrFileFormat) && m_StrFileFormat.Equals("_2013BitFormat") && (p_page != null) && (p_page.Length > 2) && (p_page[0] == 0x78) && (p_page[1] == 0x9C))
                    {
                        TryDecompressDeflate(p_IndexNodeObj, out p_page);
                    }
                    else if (!string.IsNullOrEmpty(m_StrFileFormat) && m_StrFileFormat.Equals("_2013BitFormat") && (((p_page == null) || (p_page.Length == 0))))
                    {
                        m_objLogFile.Error("Buffer found null for offset : " + p_IndexNodeObj.Offset + " and size : " + p_IndexNodeObj.Size);
                    }
                }

                else if ((p_iEncryption == 12) || (p_iEncryption == 11))
                {
                    TryDecompressDeflate(p_IndexNodeObj, out p_page);
                }
                else if (p_iEncryption == 1 || p_iEncryption == 9)
                {
                    // DecryptCompressibleBlk works on p_page in place; its failure returns false,
                    // while a result of the wrong length still yields true with an empty page.
                    if (!DecryptCompressibleBlk(ref p_page, p_IndexNodeObj.Size))
                        return false;

                    if ((p_page == null) || (p_page.Length != p_IndexNodeObj.Size))
                    {
                        p_page = new byte[0];
                    }
                }

                else if (p_iEncryption == 2 || p_iEncryption == 10)
                {
                    // DecryptStrongBlk receives the node Id and size along with the buffer; as in
                    // the compressible branch, a length mismatch afterwards leaves an empty page
                    // with a true result.
                    if (!DecryptStrongBlk(p_IndexNodeObj.Id, p_IndexNodeObj.Size, ref p_page))
                        return false;

                    if ((p_page == null) || (p_page.Length != p_IndexNodeObj.Size))
                    {
                        p_page = new byte[0];
                    }
                }
                // Reaching here means the mode was handled, even when the page ended up empty or
                // was left as read.
                bResult = true;
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the node from the file and decrypts it with the strong encryption
        /// </summary>
        /// <param name="p_IndexNodeObj"></param>
        /// <param name="p_byteBuffer"></param>
        /// <param name="p_strm"></param>
        /// <param name="p_arrayBinReader"></param>
        /// <returns></returns>
        private bool strongDecryption(BTreeIndexLeafNode p_IndexNodeObj, out byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            FileStream fileStream = null;
            BinaryReader binFileReader = null;
            bool bResult = false;

            byte bValue;
            int indexTemp;
            // iSizeTemp doubles as the loop counter below, counting down from the node size so the
            // loop body runs exactly Size times.
            int iSizeTemp = p_IndexNodeObj.Size;
            UInt32 lKey;
            UInt32 lKey2;

            try
            {
                // Only node sizes from 1 to 8192 are decoded; any other size returns false with
                // all three out values null.
                if (iSizeTemp > 0 && iSizeTemp <= 8192)
                {
                    // Each call opens its own read-only handle on m_StrFileName, closed in the
                    // finally block, so callers need no open stream of their own.
                    fileStream = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    binFileReader = new BinaryReader((Stream)fileStream);

                    fileStream.Position = p_IndexNodeObj.Offset;
                    // ReadBytes returns fewer bytes when the node runs past the end of the file;
                    // indexing the short buffer then throws and the catch reports false.
                    p_byteBuffer = binFileReader.ReadBytes(iSizeTemp);

                    indexTemp = 0;

                    // The key is the low 32 bits of the Id folded with its upper 16 bits. Example:
                    // Id 0x00012345 gives 0x00012345 ^ 0x0001 = 0x00012344, so the first byte uses
                    // 0x44 as the low key byte and 0x23 as the high one.
                    lKey = (uint)p_IndexNodeObj.Id;
                    lKey2 = lKey >> 16;
                    lKey = lKey ^ lKey2;


                    while ((iSizeTemp = iSizeTemp - 1) >= 0)
                    {
                        // Each byte goes through three table substitutions, at table offsets 0,
                        // 256 and 512, with the low and high key bytes added before and
                        // subtracted after. The additions wrap around within a byte.
                        bValue = p_byteBuffer[indexTemp];
                        bValue += (byte)lKey;
                        bValue = m_mpbbCrypt[bValue];
                        bValue += (byte)(lKey >> 8);
                        bValue = m_mpbbCrypt[bValue + 256];
                        bValue -= (byte)(lKey >> 8);
                        bValue = m_mpbbCrypt[bValue + 512];
                        bValue -= (byte)lKey;

                        p_byteBuffer[indexTemp++] = bValue;

                        // The key advances by one per byte, so in the example the second byte uses
                        // 0x00012345, low byte 0x45.
                        lKey++;
                    }

                    // The returned stream and reader wrap the decoded buffer and are left open for
                    // the caller.
                    p_strm = new MemoryStream(p_byteBuffer);
                    p_arrayBinReader = new BinaryReader(p_strm);
                    bResult = true;
                }
                else
                {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    bResult = false;
                }
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                bResult = false;
            }
            finally
            {
                if (null != binFileReader)
                    binFileReader.Close();
                binFileReader = null;
                if (null != fileStream)
                    fileStream.Close();
                fileStream = null;
            }

            return bResult;
        }
        /// <summary>
        /// Decides the encryption for the node in p_IndexNodeObj
        /// </summary>
        /// <param name="p_iEncryption">Refero, decides the encryption of the node</param>
        /// <param name="p_IndexNodeObj">Ref, specifying the node</param>
        /// <returns>True upon success</returns>
        private bool getEncryptionType(ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj)
        {
            FileStream fileStream = null;
            BinaryReader binFileReader = null;
            int iTypeOfEncryption = 0;
            int iEncryptionType = 0;
            UInt32 i32PageTrailer = 0;
            BinaryReader binrdr;
            Stream strm;
            byte[] Page;
            bool bResult = false;
            try
            {
                // Only the first eight bytes of the node are inspected: two 16-bit values and a
                // 32-bit value, read little-endian.
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out Page);
                strm = new MemoryStream(Page);
                binrdr = new BinaryReader((Stream)strm);

                iTypeOfEncryption = (binrdr.ReadUInt16() & 0xFFFF);
                iEncryptionType = (binrdr.ReadUInt16() & 0xFFFF);
                i32PageTrailer = (binrdr.ReadUInt32());


                // Tests run in order and the first match wins, so the 0x201 and 0x101 range tests
                // take priority over the type values checked after them. For example, a first
                // value 0x101, second value 5 and 32-bit value 0x3000 gives mode 3.
                if (iTypeOfEncryption == 0x201 && i32PageTrailer > 8351780 && i32PageTrailer <= 4292814920 && (0 < iEncryptionType && iEncryptionType <= 0x202))
                {
                    p_iEncryption = 4;
                    bResult = true;
                }
                else if (iTypeOfEncryption == 0x101 && (i32PageTrailer > 0x00002000 && i32PageTrailer <= 8351780) && (0 < iEncryptionType && iEncryptionType <= 0x3FD))
                {
                    p_iEncryption = 3;
                    bResult = true;
                }
                /// Added for compressible
                else if (iEncryptionType == 0xBCEC)
                {
                    // It's an ByteArrPages where EncryptionType = 0; deENCRYPTION_NONE;
                    p_iEncryption = 0;
                    bResult = true;
                }
                else if (iEncryptionType == 0x93FF)
                {
                    //It's an ByteArrPages where EncryptionType = 1
                    p_iEncryption = 1;
                    bResult = true;
                }
                else if (iEncryptionType == 0x7CEC)
                {
                    // It's an ByteArrPages where EncryptionType = 8
                    p_iEncryption = 8;
                    bResult = true;
                }
                else if (iEncryptionType == 0x1CFF)
                {
                    // It's an ByteArrPages where EncryptionType = 9
                    p_iEncryption = 9;
                    bResult = true;
                }
                // When no plain header matches, the first bytes are decoded with the keyed
                // substitution of strongDecryption; bytes 2 and 3 then hold the same little-endian
                // type field that readPageMetaData reads, so 0xBCEC appears as 0xEC 0xBC.
                if (!bResult)
                {
                    BTreeIndexLeafNode indexLeafNode = new BTreeIndexLeafNode();

                    indexLeafNode.Id = p_IndexNodeObj.Id;
                    indexLeafNode.Offset = p_IndexNodeObj.Offset;
                    // Size is capped at 4 so only the header prefix is read and decoded; a node
                    // smaller than 4 keeps its own size, and a size of 0 makes strongDecryption
                    // return false.
                    indexLeafNode.Size = (p_IndexNodeObj.Size > 4) ? ((UInt16)4) : p_IndexNodeObj.Size;
                    Stream Strm = null;
                    BinaryReader binrdrTemp = null;
                    byte[] byteBufTmp = null;
                    if (strongDecryption(indexLeafNode, out byteBufTmp, out Strm, out binrdrTemp))
                    {
                        if (byteBufTmp[2] == 0xEC && byteBufTmp[3] == 0xBC)
                        {
                            p_iEncryption = 2;
                            bResult = true;
                        }
                        else if (byteBufTmp[2] == 0xEC && byteBufTmp[3] == 0x7C)
                        {
                            p_iEncryption = 10;
                            bResult = true;
                        }
                        else
                        {
                            // Any other decoded pair still counts as success, with mode 7, which
                            // decryptNodePageSimple does not accept.
                            p_iEncryption = 7;
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                // A node shorter than eight bytes makes the header reads throw; that lands here
                // and returns false, since no branch has set the result yet.
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                return bResult;
            }
            finally
            {
                if (null != binFileReader)
                    binFileReader.Close();
                binFileReader = null;
                if (null != fileStream)
                    fileStream.Close();
                fileStream = null;
            }

            return bResult;
        }
        /// <summary>
        /// Stub function to validate the Strong Block Check Sum
        /// </summary>
        /// <returns>always returns True</returns>
        private bool validateStrongBC()
        {
            return true;
        }
        /// <summary>
        /// Performs the decryption on node in p_indexLeafNode
        /// </summary>
        /// <param name="p_indexLeafNode">Ref, specifies the node to decrypt</param>
        /// <param name="p_byteBuffer">Decrypted node is returned in the buffer</param>
        /// <param name="p_strm">Stream created using the decrypted buffer</param>
        /// <param name="p_arrayBinReader">binary Reader created using the decrypted buffer</param>
        /// <returns>True upon success</returns>
        private bool compressibleDecryption(BTreeIndexLeafNode p_indexLeafNode, out byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            FileStream fileStream = null;
            BinaryReader binFileReader = null;
            bool bResult = false;
            int iSizeTemp = p_indexLeafNode.Size;

            try
            {
                // Same 1 to 8192 size limit as strongDecryption; sizes outside it return false
                // with null outputs.
                if (iSizeTemp > 0 && iSizeTemp <= 8192)
                {
                    fileStream = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    binFileReader = new BinaryReader((Stream)fileStream);

                    fileStream.Position = p_indexLeafNode.Offset;
                    p_byteBuffer = binFileReader.ReadBytes(iSizeTemp);

                    // The two loops walk the buffer in 4096-byte blocks and together visit every
                    // byte up to the smaller of the node size and the bytes actually read, so a
                    // short read at the end of the file is not indexed past its end.
                    for (int iPos = 0; iPos < iSizeTemp; iPos += 0x1000)
                    {
                        for (int jPos = 0; (jPos < 0x1000 && (iPos + jPos) < iSizeTemp && (iPos + jPos) < p_byteBuffer.Length); jPos++)
                        {
                            // Each value is a byte, so the index is the byte value itself, 0 to
                            // 255, and the byte is replaced by the table entry there; a byte 0x41
                            // becomes m_arrCompressibleEncryption[0x41].
                            int bIndex = (p_byteBuffer[iPos + jPos]) % 0x1000;
                            p_byteBuffer[iPos + jPos] = m_arrCompressibleEncryption[bIndex];
                        }
                    }

                    p_strm = new MemoryStream(p_byteBuffer);
                    p_arrayBinReader = new BinaryReader(p_strm);
                    bResult = true;
                }
                else
                {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    bResult = false;
                }
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                bResult = false;
            }
            finally
            {
                if (null != binFileReader)
                    binFileReader.Close();
                binFileReader = null;
                if (null != fileStream)
                    fileStream.Close();
                fileStream = null;
            }

            return bResult;
        }
        /// <summary>
        /// Stub function to ValidatePMapNode
        /// </summary>
        /// <returns>Always True</returns>
        private bool validatePMapNode()
        {
            return true;
        }
        /// <summary>
        /// Stub function to ValidateAMapNode
        /// </summary>
        /// <returns>Always True</returns>
        private bool validateAMapNode()
        {
            return true;
        }
        /// <summary>
        /// Performs the validation on the Descriptor Node p_DNode
        /// </summary>
        /// <param name="p_DNode">Ref, specifying the node</param>
        /// <param name="p_binReader">Binary reader pointing to p_DNode (from its beginning)</param>
        /// <returns>True, upon success; False, otherwise</returns>
        internal override bool readDescLeafNode(BtreeDescNode p_DNode, BinaryReader p_binReader)
        {
            BTreeDescLeafNode descLeafNode = new BTreeDescLeafNode();
            // At most 126 entries of 32 bytes (4032 bytes) fit in a page; only the ItemCount in
            // use are read, the slots after them hold stale entries.
            if ((null == p_binReader) || (p_DNode.ItemCount < 0) || (p_DNode.ItemCount > 126))
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            else
            {
                try
                {
                    int iIndex = 0;
                    // Each entry takes 32 bytes: Id, DescID and ListID as 8-byte values, ParentID
                    // as 4 bytes, then 4 skipped bytes. The reader must start at the first entry
                    // and advance exactly 32 bytes per entry so later entries stay aligned.
                    while (iIndex < p_DNode.ItemCount)
                    {
                        BTreeDescLeafNode descLeafNodeTemp = new BTreeDescLeafNode();

                        descLeafNodeTemp.Id = p_binReader.ReadInt64();
                        descLeafNodeTemp.DescID = p_binReader.ReadInt64();
                        descLeafNodeTemp.ListID = p_binReader.ReadInt64();
                        descLeafNodeTemp.ParentID = p_binReader.ReadInt32();

                        p_binReader.BaseStream.Position += 4;
                        descLeafNodeTemp.ChildNodes = null;

                        // The mask clears bit 0 and the sign bit, so a DescID of 0x21 becomes 0x20
                        // and a negative value becomes non-negative.
                        descLeafNodeTemp.DescID = descLeafNodeTemp.DescID & 0x7FFFFFFFFFFFFFFE;
                        descLeafNodeTemp.ListID = descLeafNodeTemp.ListID & 0x7FFFFFFFFFFFFFFE;

                        // Filtered entries still consume their 32 bytes; only entries with an Id
                        // of at least 33, a masked DescID of at least 4 and a non-negative
                        // ParentID are passed to Add, keyed by Id.
                        if ((descLeafNodeTemp.Id < 33) || (descLeafNodeTemp.DescID < 4) || (descLeafNodeTemp.ListID < 0) || (descLeafNodeTemp.ParentID < 0))
                        {
                            //
                            // May, be it's a garbage descriptor
                            // Have seen garbage descriptor to have such kind of entries
                            // The read Bytes for Id, desc and list failed with value zero
                            // Thus, code wondered ahead reading GUID listID
                            // Similar checks are used in descriptor reading as well
                            // 
                        }
                        else
                            Add(descLeafNodeTemp.Id, descLeafNodeTemp);

                        iIndex++;
                    }

                    // True means the entry area was read without an exception, not that any entry
                    // was kept.
                    return true;
                }
                catch (Exception oException)
                {
                    m_objLogFile.Fatal(oException.Message);
                    m_objLogFile.Fatal(oException.StackTrace);
                    return false;
                }
            }
        }

        /// <summary>
        /// Performs the validation on the Descriptor Node p_DNode
        /// </summary>
        /// <param name="p_DNode">Ref, specifying the node</param>
        /// <param name="shRecCnt">Record count, has to be positive</param>
        /// <returns>True, upon success; False, otherwise</returns>
        internal override bool readDescLeafNode(BtreeDescNode p_DNode, int shRecCnt)
        {
            BTreeDescLeafNode descLeafNode = new BTreeDescLeafNode();
            MemoryStream strm = null;
            BinaryReader p_binReader = null;
            // shRecCnt only has to be positive; the number of entries read comes from
            // p_DNode.ItemCount, and Data must be non-empty.
            if ((shRecCnt <= 0) || (p_DNode.ItemCount < 0) || (p_DNode.ItemCount > 126) || (p_DNode.Data == null ||
                (p_DNode.Data.Length == 0)))
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            else
            {
                try
                {
                    // Entries are parsed from the start of p_DNode.Data in the same 32-byte layout
                    // as the reader overload; data too short for ItemCount entries throws partway
                    // and returns false after the earlier entries have already been added.
                    strm = new MemoryStream(p_DNode.Data);
                    p_binReader = new BinaryReader(strm);

                    int iIndex = 0;
                    while (iIndex < p_DNode.ItemCount)
                    {
                        BTreeDescLeafNode descLeafNodeTemp = new BTreeDescLeafNode();

                        descLeafNodeTemp.Id = p_binReader.ReadInt64();
                        descLeafNodeTemp.DescID = p_binReader.ReadInt64();
                        descLeafNodeTemp.ListID = p_binReader.ReadInt64();
                        descLeafNodeTemp.ParentID = p_binReader.ReadInt32();

                        p_binReader.BaseStream.Position += 4;
                        descLeafNodeTemp.ChildNodes = null;

                        descLeafNodeTemp.DescID = descLeafNodeTemp.DescID & 0x7FFFFFFFFFFFFFFE;
                        descLeafNodeTemp.ListID = descLeafNodeTemp.ListID & 0x7FFFFFFFFFFFFFFE;

                        if ((descLeafNodeTemp.Id < 33) || (descLeafNodeTemp.DescID < 4) || (descLeafNodeTemp.ListID < 0) || (descLeafNodeTemp.ParentID < 0))
                        {
                            //
                            // May, be it's a garbage descriptor
                            // Have seen garbage descriptor to have such kind of entries
                            // The read Bytes for Id, desc and list failed with value zero
                            // Thus, code wondered ahead reading GUID listID
                            // Similar checks are used in descriptor reading as well
                            // 
                        }
                        else
                            Add(descLeafNodeTemp.Id, descLeafNodeTemp);

                        iIndex++;
                    }

                    return true;
                }
                catch (Exception oException)
                {
                    m_objLogFile.Fatal(oException.Message);
                    m_objLogFile.Fatal(oException.StackTrace);
                    return false;
                }
            }
        }
        /// <summary>
        /// Performs the validation on the Index Node p_INode
        /// </summary>
        /// <param name="p_DictionaryList">Ref, Dictionary containing the list of nodes in the file</param>
        /// <param name="p_INode">Ref, specifying the node</param>
        /// <param name="p_binReader">Binary reader pointing to p_INode (from its beginning)</param>
        /// <returns>True, upon success; False, otherwise</returns>
        private bool readIndexLeafNode(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader)
        {
            // At most 169 entries of 24 bytes fit in the 4056-byte entry area of an index leaf.
            if ((null == p_DictionaryList) || (null == p_binReader) || (p_INode.ItemCount < 0) || (p_INode.ItemCount > 169))
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }
            else
            {
                try
                {
                    int i = 0;
                    // The loop is bounded by both 169 and ItemCount, though the check above
                    // already keeps ItemCount within 169.
                    while ((i < 169) && (i < p_INode.ItemCount))
                    {
                        BTreeIndexLeafNode indexLeafNode = new BTreeIndexLeafNode();

                        indexLeafNode.Id = p_binReader.ReadInt64();
                        indexLeafNode.Offset = p_binReader.ReadInt64();
                        // Index leaf entries are 8 + 8 + 2 bytes followed by 6 bytes of padding, 24 bytes in all.
                        indexLeafNode.Size = p_binReader.ReadUInt16();
                        p_binReader.BaseStream.Position += 6;
                        indexLeafNode.ChildNodes = null;

                        // Entries whose offset lies at or past the end of the file, and entries
                        // failing the Id, offset or size limits, are skipped but still consume
                        // their 24 bytes.
                        if (indexLeafNode.Offset >= fileSize)
                        {
                            ;// Empty
                        }
                        else if (((indexLeafNode.Id < 4) || (indexLeafNode.Offset < 18432) || (indexLeafNode.Size < 4) || (indexLeafNode.Size > 8192)))
                        {
                            //
                            // To take out a list of valid indexes into nodes
                            // The threshold offset < 18432 is initialized beyond the last 'header page'
                            // The threshold size > 4 is defined cause to be more than the GUID?
                            // Many Id values are found to be less than 4, and mostly they contain Size < 4 as well
                            // 
                        }
                        else
                        {
                            BTreeIndexLeafNode indexLeafNodeExisting;
                            // An Id seen before keeps its first entry in the dictionary; a later
                            // entry with a different offset or size is appended to that entry's
                            // ChildNodes, created on first use, and one matching the first entry
                            // or any child is dropped. Example: Id 100 at offset 20000 size 512 is
                            // stored, Id 100 at 30000 size 512 becomes a child, and a second
                            // 30000/512 is ignored.
                            if (p_DictionaryList.TryGetValue(indexLeafNode.Id, out indexLeafNodeExisting))
                            {
                                //
                                // Exisitng
                                // 
                                bool bAlreadyExisted = false;
                                if ((indexLeafNodeExisting.Offset == indexLeafNode.Offset) && (indexLeafNodeExisting.Size == indexLeafNode.Size))
                                {
                                    bAlreadyExisted = true;
                                }

                                if (!bAlreadyExisted && ((null != indexLeafNodeExisting.ChildNodes)))
                                {
                                    foreach (BTreeIndexLeafNode indexLeafNodeChild in indexLeafNodeExisting.ChildNodes)
                                    {
                                        if ((indexLeafNodeChild.Offset == indexLeafNode.Offset) && (indexLeafNodeChild.Size == indexLeafNode.Size))
                                        {
                                            bAlreadyExisted = true;
                                            break;
                                        }
                                    }
                                }

                                if (!bAlreadyExisted)
                                {
                                    if (null == indexLeafNodeExisting.ChildNodes)
                                        indexLeafNodeExisting.ChildNodes = new ArrayList();

                                    indexLeafNodeExisting.ChildNodes.Add(indexLeafNode);
                                }
                            }
                            else
                            {
                                p_DictionaryList.Add(indexLeafNode.Id, indexLeafNode);
                            }
                        }

                        i++;
                    }

                    // True even when no entry was kept.
                    return true;
                }
                catch (Exception oException)
                {
                    m_objLogFile.Fatal(oException.Message);
                    m_objLogFile.Fatal(oException.StackTrace);
                    return false;
                }
            }
        }
        /// <summary>
        /// Validates the page at the stream position given in binary reader
        /// </summary>
        /// <param name="p_binRead">binary reader over file opened as FileStream, seek to start of nodes page data</param>
        /// <param name="p_i64MarkerOffset">Offset to the beginning of file</param>
        /// <returns>True upon success/ found to be a valid node page, False otherwise</returns>
        private bool validateNBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
        {
            bool bResult = false;
            if (null == p_binRead)
                return bResult;

            // The starting position is saved and written back after the checks, so the caller's
            // scan position is unchanged after a normal return.
            long iCurOffCopy = p_binRead.BaseStream.Position;

            try
            {
                Int16 iUsedItem = 0;
                Int16 iChkUsdIt = 0;
                Int16 iItemSize = 0;
                Int16 iLevel = 0;
                Int32 iDummy = 0;

                // iMaxItem and iMaxSize hold the entry limit and entry size expected here, 126
                // entries of 32 bytes, the same limits readDescLeafNode applies.
                Int16 iMaxItem = 126;
                Int16 iMaxSize = 32;

                // The trailer fields are read from 18 bytes before the current position: a used
                // count, a maximum count, an entry size, a level and a 4-byte value, 10 bytes in
                // all.
                p_binRead.BaseStream.Position = p_binRead.BaseStream.Position - 0x12;

                iUsedItem = p_binRead.ReadInt16();
                // The checks must all pass in order: used count 1 to 126, maximum exactly 126,
                // entry size 32, level 0 and the 4-byte value 0.
                if ((iUsedItem > 0) && (iUsedItem <= iMaxItem))
                {
                    iChkUsdIt = p_binRead.ReadInt16();
                    if (iChkUsdIt == iMaxItem)
                    {
                        iItemSize = p_binRead.ReadByte();
                        if (iItemSize == iMaxSize)
                        {
                            iLevel = p_binRead.ReadByte();
                            if (iLevel == 0x00)
                            {
                                iDummy = p_binRead.ReadInt32();
                                if (iDummy == 0)
                                {
                                    // After the 10 trailer bytes the reader sits 8 bytes before
                                    // the saved position; validateDescPage steps back a further
                                    // 4066 (4074 - 8), landing 4074 bytes before it, where it
                                    // reads an 8-byte Id. Only scan type 0 takes this step.
                                    if(0 == m_iScanType)
                                        validateDescPage(p_binRead, p_i64MarkerOffset, iUsedItem, iItemSize, iLevel, 4074 - 8);
                                }
                            }
                            else
                            {
                                bResult = false;
                            }
                        }
                        else
                            bResult = false;
                    }
                    else
                        bResult = false;
                }
                else
                    bResult = false;

                p_binRead.BaseStream.Position = iCurOffCopy;
            }
            catch (Exception)
            { }

            return bResult;
        }


        /// <summary>
        /// Validates the page at the stream position given in binary reader
        /// </summary>
        /// <param name="p_binRead">binary reader over file opened as FileStream, seek to start of descriptors page data</param>
        /// <param name="p_i64MarkerOffset">Offset to the beginning of file</param>
        /// <param name="iUsedItem">Number of Current valid recors (used by BTree), given in the end of page</param>
        /// <param name="iItemSize">Item size in page, given at the end of the page</param>
        /// <param name="iLevel">Level of the BTree, given at the end of page</param>
        /// <returns>True upon success/ found to be a valid DescPage3, False otherwise</returns>
        private bool validateDescPage(BinaryReader p_binRead, long p_i64MarkerOffset, int iUsedItem, int iItemSize, int iLevel)
        {
            bool bResult = false;

            try
            {
                long lBackSeek = 4074;

                // Lands 4074 bytes before the current position and reads up to 4096 bytes from
                // there, which readDescLeafNode then parses with iUsedItem as the entry count.
                p_binRead.BaseStream.Position = p_binRead.BaseStream.Position - lBackSeek;

                byte[] byteBuffer = p_binRead.ReadBytes(0x1000);

                MemoryStream strm = new MemoryStream(byteBuffer);
                BinaryReader arrayBinReader = new BinaryReader(strm);

                // Only Level, ItemCount and Childs are set, because readDescLeafNode reads the
                // entries through the reader, not through node.Data.
                BtreeDescNode node = new BtreeDescNode();
                node.Level = iLevel;
                node.ItemCount = (int)iUsedItem;
                node.Childs = new ArrayList();

                bResult = readDescLeafNode(node, arrayBinReader);
            }
            catch (Exception)
            {}

            return bResult;
        }

        /// <summary>
        /// Unlike the overload above, this one parses no entries: it steps back p_lBackSeek bytes,
        /// reads one 8-byte Id there and passes it to AddRowToDescTab with the offset
        /// p_i64MarkerOffset - 4072 and the used count; any exception yields false.
        /// </summary>
        private bool validateDescPage(BinaryReader p_binRead, long p_i64MarkerOffset, int iUsedItem, int iItemSize, int iLevel, int p_lBackSeek)
        {
            bool bResult = false;

            try
            {
                long lBackSeek = p_lBackSeek;

                p_binRead.BaseStream.Position = p_binRead.BaseStream.Position - lBackSeek;

                Int64 lDescId = p_binRead.ReadInt64();
                // Example: a marker offset of 8192 records the row at offset 4120.
                Int64 lOffSet = p_i64MarkerOffset - 4072;

                bResult = AddRowToDescTab(lOffSet, lDescId, (Int16)iUsedItem);
            }
            catch (Exception)
            { }

            return bResult;
        }
        /// <summary>
        /// Validates the page at the stream position given in binary reader
        /// </summary>
        /// <param name="p_binRead">binary reader over file opened as FileStream, seek to start of nodes page data</param>
        /// <param name="p_i64MarkerOffset">Offset to the beginning of page</param>
        /// <returns>True upon success/ found to be a valid node page, False otherwise</returns>
        private bool validateBBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
        {
            bool bResult = false;
            if (null == p_binRead)
                return bResult;

            long iCurOffCopy = p_binRead.BaseStream.Position;

            try
            {
                Int16 CbEnt = 0;
                Int16 CMac = 0;
                Int16 bCryptMethod = 0;
                Int16 bExtra = 0;
                Int16 iDummy = 0;
                Int16 iPageLvl = 0x00;

                // iMaxSize holds 169 and serves as the entry limit, while iMaxItem holds 24 and is
                // compared with the entry-size byte.
                Int16 iMaxSize = 169;
                Int16 iMaxItem = 24;
                Int16 iCmMethod = 0x00;

                // As in validateNBTreePage the trailer starts 18 bytes back: entry count, maximum
                // count, entry-size byte and one more byte, 6 bytes read. The page passes only
                // with a count of 1 to 169, maximum 169, entry size 24 and the extra byte 0.
                p_binRead.BaseStream.Position = p_binRead.BaseStream.Position - 0x12;

                short iPageVer10 = 4062;
                CbEnt = p_binRead.ReadInt16();
                CMac = p_binRead.ReadInt16();
                bCryptMethod = p_binRead.ReadByte();
                bExtra = p_binRead.ReadByte();

                if ((CbEnt > 0) && (CbEnt <= iMaxSize) && (CMac == iMaxSize) && (bCryptMethod == iMaxItem) && (bExtra == iCmMethod) && (iPageLvl == iDummy))
                {
                    // After the 6 bytes the reader is 12 bytes before the saved position; stepping
                    // back 4062 more lands 4074 bytes before it, at the first entry's Id. A
                    // position under 4062 is clamped to the start of the stream.
                    if (iPageVer10 > p_binRead.BaseStream.Position)
                        p_binRead.BaseStream.Position = 0;
                    else
                        p_binRead.BaseStream.Position -= iPageVer10;

                    long lBlockId = p_binRead.ReadInt64();

                    // Having read 8 bytes of the first entry, moving 24 * CbEnt - 32 bytes puts
                    // the reader at the start of the last entry. Example: CbEnt 3 moves 40 bytes,
                    // from 4066 to 4026 bytes before the saved position, which is entry 3 at 4074
                    // - 48.
                    p_binRead.BaseStream.Position += (bCryptMethod * CbEnt - (bCryptMethod + 0x08));

                    long lRef = p_binRead.ReadInt64();

                    long lNewOffset = p_i64MarkerOffset - 4072;

                    // A row is recorded only when the first Id is positive and no larger than the
                    // last Id, with the page offset taken as the marker offset minus 4072.
                    if (((lBlockId > 0) && (lBlockId <= lRef)))
                        AddRowToIndexTab(lNewOffset, lBlockId, lRef, CbEnt);
                }
                p_binRead.BaseStream.Position = iCurOffCopy;
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
            }

            return bResult;
        }

        /// <summary>
        /// Decides whether m_lngStart can be located and tries to locate it. It returns false when
        /// a marker value sits at either fixed offset, when the aligned-match test below hits, or
        /// on any exception; a buffer shorter than 143340 bytes makes the second read throw and so
        /// yields false. Otherwise it returns true, whether or not a start was found.
        /// </summary>
        private bool IsByteDeletionCase2013(byte[] p_byteBuffer)
        {
            // For outlook 2013 byte deletion
            // Check whether recovery is possible or not
            // Suggest user to go with outlook 2010 for deleted bytes cases
            long lCheckOffset = 17904;
            bool bResult = false;
            UInt32 uTmp;
            Stream strm = null;
            BinaryReader arrayBinReader = null;
            try
            {
                strm = new MemoryStream(p_byteBuffer);
                arrayBinReader = new BinaryReader(strm);
                // Two 32-bit values are checked, at 17904 and at 143336; 33924 equals 0x8484, the
                // 16-bit value searched for below, followed by two zero bytes.
                strm.Seek(lCheckOffset, SeekOrigin.Begin);
                uTmp = arrayBinReader.ReadUInt32();
                lCheckOffset = 143336;
                strm.Seek(lCheckOffset, SeekOrigin.Begin);

                uint uTmpNew = arrayBinReader.ReadUInt32();
                if (uTmp == 33924 || uTmpNew == 33924)
                {
                    // No chance of calculating lngStart
                    bResult = false;
                }
                else
                {
                    // Chance of calculating lngStart exists
                    // But ... BBT end has to be scanned for E C signature
                    // But ... might be an entry in NBT
                    // The reported checks at 1010 might have caused this

                    bResult = true;
                    UInt16 Rec_Sig_pageTrailer = 0;
                    byte[] arrScanBuffer = null;
                    byte[] arrTrailer = null;
                    // Code to find a trailer and exit loop
                    long lCurPos = p_byteBuffer.Length;
                    // The search restarts at the beginning of the buffer, and lCheckOffset stays
                    // 143336 for the rest of the method.
                    strm.Seek(0, SeekOrigin.Begin);

                    // Each pass reads two bytes and then steps back one, so the 16-bit window
                    // moves forward one byte at a time.
                    while (strm.Position + 2 <= (p_byteBuffer.Length - 1))
                    {
                        // m_StopFlag ends the search early with the current result, true at this
                        // point, leaving m_lngStart unchanged.
                        if (m_StopFlag)
                        {
                            return bResult;
                        }
                        Rec_Sig_pageTrailer = arrayBinReader.ReadUInt16();
                        if (Rec_Sig_pageTrailer == 0x8484)
                        {
                            long lTemp = strm.Position - 2;
                            // For a match at an 8-aligned position other than 143336, the position
                            // is reduced by 16678912 repeatedly; landing exactly on 143336 clears
                            // m_lngStart and returns false. Example: a match at 16822248 (143336 +
                            // 16678912) does this after one step.
                            if (lCheckOffset != lTemp && 0 == lTemp % 8)
                            {
                                while (lTemp > 0)
                                {
                                    lTemp -= 16678912;
                                    if (lCheckOffset == lTemp)
                                        {
                                            m_lngStart = 0;
                                            return false;
                                        }
                                }
                                    
                            }
                            long lTempInt = strm.Position;
                            // This seeks back 143336 bytes from the match. A match that lies less
                            // than 143336 bytes into the buffer is skipped.
                            if (lTempInt - lCheckOffset - 2 < 0)
                            {
                                strm.Position -= 1;
                                continue;
                            }
                            // The four bytes 143336 bytes before the match are compared with 0x21
                            // 0x42 0x44 0x4E, and the reader is then put back just after the
                            // match.
                            strm.Position = strm.Position - lCheckOffset - 2;
                            arrTrailer = new byte[4];

                            arrTrailer = arrayBinReader.ReadBytes(4);
                            strm.Position = lTempInt;

                            if (arrTrailer != null && (arrTrailer.Length == 4) && (arrTrailer[0] == 0x21) && (arrTrailer[1] == 0x42) && (arrTrailer[2] == 0x44) && (arrTrailer[3] == 0x4e))
                            {
                                // Example: a match at 144336 leaves the stream at 144338, and
                                // m_lngStart becomes 144338 - 2 - 143336 = 1000.
                                m_lngStart = strm.Position - 2 - lCheckOffset;
                                break;
                            }
                        }

                        strm.Position -= 1;
                    }

                    // This test reads the field as it stands, so when the buffer search finds
                    // nothing the fallback depends on m_lngStart holding zero on entry.
                    if (0 == m_lngStart)
                    {
                        m_objLogFile.Error("Large Bytes Deletion detected, recovery may not be 100%...!!!");
                        // The buffer's stream and reader are closed and replaced by new ones over
                        // each window read from the file.
                        strm.Close();
                        arrayBinReader.Close();
                        bool bFlag = false;
                        lCurPos = 0;
                        // Windows the length of the buffer are read from file offset 0 onward, one
                        // after another without overlap, until lCurPos passes fileSize or
                        // getScanBuffer returns false.
                        while (lCurPos <= fileSize && getScanBuffer(null, lCurPos, p_byteBuffer.Length, out arrScanBuffer))
                        {
                            if (m_StopFlag)
                            {
                                return bResult;
                            }
                            strm = new MemoryStream(arrScanBuffer);
                            arrayBinReader = new BinaryReader(strm);
                            strm.Seek(0, SeekOrigin.Begin);
                            while (strm.Position + 2 <= (p_byteBuffer.Length - 1))
                            {
                                if (m_StopFlag)
                                {
                                    return bResult;
                                }
                                Rec_Sig_pageTrailer = arrayBinReader.ReadUInt16();
                                // Here a match closer than 143338 bytes to the window start is
                                // passed over by the position test, and there is no alignment
                                // test.
                                if (Rec_Sig_pageTrailer == 0x8484 && strm.Position >= lCheckOffset + 2)
                                {
                                    long lTempInt = strm.Position;
                                    strm.Position = strm.Position - lCheckOffset - 2;
                                    arrTrailer = new byte[4];

                                    arrTrailer = arrayBinReader.ReadBytes(4);
                                    strm.Position = lTempInt;

                                    if (arrTrailer != null && (arrTrailer.Length == 4) && (arrTrailer[0] == 0x21) && (arrTrailer[1] == 0x42) && (arrTrailer[2] == 0x44) && (arrTrailer[3] == 0x4e))
                                    {
                                        // The position is relative to the window, so lCurPos is
                                        // added. Example: a match ending at 150000 in the window
                                        // at 2097152 gives 2097152 + 150000 - 2 - 143336 =
                                        // 2103814.
                                        m_lngStart = lCurPos + strm.Position - 2 - lCheckOffset;
                                        bFlag = true;
                                        break;
                                    }

                                }

                                strm.Position -= 1;
                            }
                            if (bFlag)
                                break;
                            lCurPos += p_byteBuffer.Length;


                        }

                    }
                }
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                bResult = false;
            }
            finally
            {
                if (null != arrayBinReader)
                {
                    arrayBinReader.Close();
                    arrayBinReader = null;
                }
                if (null != strm)
                {
                    strm.Close();
                    strm = null;
                }
            }
            return bResult;
        }

        /// <summary>
        /// 1. Peculiarities of descriptor count (128?)
        /// 2. Table generation for descriptor entities is defined on offset and size, affects page reading function
        /// 3. Subnode is not suppose to be a part of PST base
        /// 4. p_bytArrNode contains read data on the node offset of size. Any further uses, can create performance lag
        /// 5. Skip the message list which have Id % 2 equals 0. Since, they are suppose to have been sub nodes
        /// </summary>
        /// <param name="p_lId"></param>
        /// <param name="itemCnt"></param>
        /// <param name="p_bytArrNode"></param>
        /// <returns></returns>
        internal override BTreeIndexLeafNodeBase GetMatchingIndexNodeRec(long p_lId, int itemCnt, byte[] p_bytArrNode)
        {
            MemoryStream strm = null;
            BinaryReader arrayBinReader = null;
            BTreeIndexLeafNodeBase indLeafNode = null;

            try
            {
                strm = new MemoryStream(p_bytArrNode);
                arrayBinReader = new BinaryReader(strm);

                long lngId = 0;

                // Entries are 24 bytes, scanned in order from the start of p_bytArrNode up to
                // itemCnt; the first entry with the requested Id that passes the limits is
                // returned, and null if none does.
                for (int i = 0; i < itemCnt; i++)
                {
                    indLeafNode = new BTreeIndexLeafNodeBase();

                    lngId = arrayBinReader.ReadInt64();
                    if (p_lId == lngId)
                    {
                        indLeafNode.Offset = arrayBinReader.ReadInt64();
                        indLeafNode.Size = arrayBinReader.ReadUInt16();
                        // 8 + 8 + 2 + 6 bytes leaves the reader on the next entry, the same stride
                        // as the skip for non-matching entries.
                        arrayBinReader.BaseStream.Position += 6;
                        indLeafNode.ChildNodes = null;

                        if (indLeafNode.Offset >= fileSize)
                        {
                            ;// Empty
                        }
                        else if ((lngId < 4) || (indLeafNode.Offset < 18432) || (indLeafNode.Size < 4) || (indLeafNode.Size > 65512))
                        {
                            // Have observed for index into nodes page data
                        }
                        else
                        {
                            return indLeafNode;
                        }
                    }
                    else
                    {
                        // The 8-byte Id has been read already, so 16 more bytes reach the next
                        // entry.
                        arrayBinReader.BaseStream.Position += 8 + 8;
                    }
                }
            }
            catch (Exception oException)
            {
                m_objLogFile.Fatal(oException.Message);
                m_objLogFile.Fatal(oException.StackTrace);
                return indLeafNode;
            }
            finally
            {
                if (null != arrayBinReader)
                {
                    arrayBinReader.Close();
                    arrayBinReader = null;
                }

                if (null != strm)
                {
                    strm.Close();
                    strm = null;
                }

                p_bytArrNode = null;
            }

            return null;
        }
    } // class PSTReader2013
} // namespace PrinoVex.Recovery.Email
