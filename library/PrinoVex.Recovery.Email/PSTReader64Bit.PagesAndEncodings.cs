/*
 * Finds, decodes and parses the pages of a 64-bit personal-folders file so that damaged files can
 * be recovered. getEncryptionType reads the first bytes of a block to choose an encoding mode.
 * decryptNodePageSimple, strongDecryption and compressibleDecryption then decode the raw bytes,
 * and readPageMetaData splits a decoded page into its index array and item fields. The leaf
 * readers turn descriptor and index B-tree entries into child nodes added to this collection,
 * skipping entries that fail range checks. IsByteDeletionCase64bit searches for a signature and a
 * four-byte marker to set m_lngStart, the shift between expected and actual page positions.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
   public partial class PSTReader64Bit : PSTReaderManager
   {
      /// <summary>
      /// Parses page p_iPageIndex of p_contItemObj.ByteArrPages. The 8-byte header gives a 16-bit
      /// index offset, a 16-bit type and a 32-bit ref value. At the index offset there is a 16-bit
      /// count, and 4 bytes past the offset starts an array of 16-bit record offsets. The method
      /// builds IndexArray, checks it against the count and the page end, and for the two known
      /// types copies fields into the item. The PageData is appended to PDataPages only when every
      /// check passes, so on any false return nothing is appended.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool readPageMetaData(int p_iPageIndex, ref MessageItem p_contItemObj)
      {
         System.Int32 iIndexArrayOffset = 0;
         System.Int32 iPreIndexOffset = 0;
         System.Int32 iPageIndexOffset = 0;
         System.Int32 iType = 0;
         System.Int32 iRefValue = 0;
         System.Int32 iMapPageNo = 0;
         System.Int32 iMapRecordNo = 0;
         System.Int32 iData1PageNo = 0;
         System.Int32 iData1RecNo = 0;
         Byte[] arrPageBytes = null;
         Stream strmPage = null;
         BinaryReader brMetaData = null;
         try
         {
            // An out-of-range index returns false before any bytes are read.
            if (p_iPageIndex < 0 || p_iPageIndex >= p_contItemObj.ByteArrPages.Count)
               return false;

            arrPageBytes = (Byte[])p_contItemObj.ByteArrPages[p_iPageIndex];
            strmPage = new MemoryStream(arrPageBytes);
            brMetaData = new BinaryReader(strmPage);

            // The fixed header is 8 bytes, so a shorter page cannot be parsed at all.
            if (arrPageBytes != null && arrPageBytes.Length < 8)
               return false;

            MessageItem.PageData objPageData = new MessageItem.PageData();
            // Masking and then casting to Int16 makes any offset of 0x8000 or more negative, for
            // example 0x8000 becomes -32768. The range check below then rejects it.
            objPageData.IndexOffset = (System.Int16)(brMetaData.ReadUInt16() & 0xFFFF);
            iPageIndexOffset = (System.Int32)objPageData.IndexOffset;
            iType = (brMetaData.ReadUInt16() & 0xFFFF);
            iRefValue = (System.Int32)brMetaData.ReadInt32();

            // The bound keeps the 2-byte count read inside the page. Any offset outside the page
            // ends the parse with false.
            if (objPageData.IndexOffset >= 0 && objPageData.IndexOffset < arrPageBytes.Length - (1 + 2))
            {
               strmPage.Seek(objPageData.IndexOffset, SeekOrigin.Begin);
               objPageData.IndexCount = (System.Int16)(brMetaData.ReadInt16() & 0xFFFF);
            }
            else
               return false;

            //Index 0 will always be zero
            objPageData.IndexArray = new System.Collections.ArrayList();
            // The seek skips the 2-byte count and the 2-byte field after it, so reading starts at
            // the first stored record offset.
            if (objPageData.IndexOffset + 4 < arrPageBytes.Length)
            {
               strmPage.Seek(objPageData.IndexOffset + 4, SeekOrigin.Begin);
               objPageData.IndexArray.Add((System.Int32)(0));
            }
            else
               return false;

            // The loop runs IndexCount + 1 times. Together with the leading zero, a full array
            // holds IndexCount + 2 entries. For example, a count of 3 gives 4 reads and 5 entries.
            int count1 = objPageData.IndexCount;

            for (int iPoolPos = 1; iPoolPos < count1 + 2; iPoolPos++)
            {
               // Hitting the end of the page stops the reads early. The array is then too short,
               // and the count check below returns false.
               if (strmPage.Position + 2 > strmPage.Length)
                  break;

               iIndexArrayOffset = (brMetaData.ReadInt16() & 0xFFFF);
               // The first offset seeds the previous-offset tracker. The `|| 1 == iPoolPos` term
               // then accepts it whatever its value.
               if (1 == iPoolPos)
                  iPreIndexOffset = iIndexArrayOffset;

               //Rule applied to fix this issue is
               //increment iPreIndexOffset should be less than iIndexArrayOffset
               //decrement iIndexArrayOffset should be less than page offset
               if ((iIndexArrayOffset > 0) && (iIndexArrayOffset <= objPageData.IndexOffset) && (iPreIndexOffset <= iIndexArrayOffset) || (1 == iPoolPos))
               {
                  // Because && binds tighter than ||, every later offset must be positive, no
                  // greater than IndexOffset, and not smaller than the last accepted one. A
                  // rejected offset is dropped, which shortens the array and makes the count check
                  // fail. After the count check, the last entry must equal IndexOffset or be
                  // exactly one less.
                  iPreIndexOffset = iIndexArrayOffset;
                  objPageData.IndexArray.Add(iIndexArrayOffset);
               }
            }

            //Since index starts after IndexCount and Indices for start and end of page are also written.
            //Cross check if the number of arrays is according to the IndexCount.
            if (objPageData.IndexArray.Count != objPageData.IndexCount + 2)
               return false;

            //Index Array validation
            if (objPageData.IndexOffset != (int)objPageData.IndexArray[objPageData.IndexArray.Count - 1] &&
                objPageData.IndexOffset != (int)objPageData.IndexArray[objPageData.IndexArray.Count - 1] + 1)
               return false;

            // Only these two type values copy fields into the item. A page of any other type still
            // has its PageData appended and returns true.
            switch (iType)
            {
               case 0xbcec:
                  {
                     p_contItemObj.IndexOffset = iPageIndexOffset;
                     p_contItemObj.Type = iType;
                     p_contItemObj.RefValue = iRefValue;
                     // readRefValue fills the map page and record numbers from the page's ref
                     // value. These numbers locate the second-level header.
                     readRefValue(p_contItemObj.RefValue, ref iMapPageNo, ref iMapRecordNo);

                     // If either bound fails, the header is not read and b5HeaderObj keeps
                     // whatever values it already held. The 0xB5 test below then decides on those
                     // values.
                     if (iMapPageNo >= 0 && iMapPageNo < p_contItemObj.ByteArrPages.Count)
                     {
                        // read the second level index header
                        if (iMapRecordNo >= 0 && iMapRecordNo < objPageData.IndexArray.Count)
                        {
                           // A record starts at its IndexArray entry. The header is 8 bytes: four
                           // single bytes followed by a 32-bit ref value.
                           strmPage.Position = (int)objPageData.IndexArray[iMapRecordNo];
                           p_contItemObj.b5HeaderObj.Type = brMetaData.ReadByte();
                           p_contItemObj.b5HeaderObj.IdentifierSize = brMetaData.ReadByte();
                           p_contItemObj.b5HeaderObj.ValueSize = brMetaData.ReadByte();
                           p_contItemObj.b5HeaderObj.Level = brMetaData.ReadByte();
                           p_contItemObj.b5HeaderObj.RefValue = brMetaData.ReadInt32();
                        }
                     }
                     // Returning false here leaves the IndexOffset, Type and RefValue already
                     // written to the item in place, but no PageData is appended.
                     if (p_contItemObj.b5HeaderObj.Type != 0xB5)
                     {
                        return false;
                     }

                     // The header's own ref value is split again, and that page and record pair
                     // becomes the item's map location.
                     readRefValue(p_contItemObj.b5HeaderObj.RefValue, ref iMapPageNo, ref iMapRecordNo);
                     p_contItemObj.MapPageNo = iMapPageNo;
                     p_contItemObj.MapRecordNo = iMapRecordNo;
                  }
                  break;
               case 0x7cec:
                  {
                     p_contItemObj.IndexOffset = iPageIndexOffset;
                     p_contItemObj.Type = iType;
                     p_contItemObj.RefValue = iRefValue;

                     // The data page and record numbers are reset and then refilled from the
                     // page's ref value.
                     iData1PageNo = 0;
                     iData1RecNo = 0;
                     readRefValue(iRefValue, ref iData1PageNo, ref iData1RecNo);
                  }
                  break;
            }

            // Pages are appended only on success, so a PDataPages position need not match the same
            // position in ByteArrPages once any page has failed.
            p_contItemObj.PDataPages.Add(objPageData);
            return true;
         }
         catch (Exception ex)
         {
            // Every exception is logged in two lines and becomes a false return.
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
      }

      /// <summary>
      /// Decodes one node's bytes through decryptNodePageSimple and appends them to
      /// p_contItemObj.ByteArrPages. A failed decode appends nothing and returns false.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool decryptNodePage(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
      {
         Byte[] arrPage = null;
         try
         {
            if (!decryptNodePageSimple(p_iEncryption, p_IndexNodeObj, ref arrPage))
               return false;

            // An empty array from a size mismatch still counts as success and is appended.
            // readPageMetaData later rejects it because it is shorter than 8 bytes.
            p_contItemObj.ByteArrPages.Add(arrPage);

            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
      }

      /// <summary>
      /// Fetches p_IndexNodeObj.Size bytes at p_IndexNodeObj.Offset with getBuffer and decodes them
      /// in place. Each XBLOCK mode is decoded exactly like its base mode. An unknown mode returns
      /// false. After decoding, a buffer that is null or not exactly Size bytes long is replaced by
      /// an empty array, and the method still returns true.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool decryptNodePageSimple(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref Byte[] p_page)
      {
         // Clearing the output first means an unknown mode returns with a null page instead of the
         // caller's array.
         p_page = null;

         bool bSucceeded = false;
         try
         {
            if (!((p_iEncryption == EmailConstants.NDB_CRYPT_NONE) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_NONE_XBLOCK) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE_XBLOCK) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC_XBLOCK)))
               return bSucceeded;

            // getBuffer may hand back fewer bytes than requested. The length checks in each branch
            // turn that into an empty page.
            getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out p_page);

            if (p_iEncryption == EmailConstants.NDB_CRYPT_NONE || p_iEncryption == EmailConstants.NDB_CRYPT_NONE_XBLOCK)
            {
               // In the unencoded modes the bytes are kept exactly as read.
               if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
               {
                  p_page = new Byte[0];
               }
            }
            else if (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE || p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE_XBLOCK)
            {
               if (!DecryptCompressibleBlk(ref p_page, p_IndexNodeObj.Size))
                  return false;

               if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
               {
                  p_page = new Byte[0];
               }
            }
            else if (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC || p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC_XBLOCK)
            {
               // The cyclic decoder is keyed by the node Id, so the same bytes under another Id
               // decode differently.
               if (!DecryptStrongBlk(p_IndexNodeObj.Id, p_IndexNodeObj.Size, ref p_page))
                  return false;

               if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
               {
                  p_page = new Byte[0];
               }
            }

            bSucceeded = true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            bSucceeded = false;
         }
         return bSucceeded;
      }

      /// <summary>
      /// Takes the same decoding path as the node-based overload, but works on bytes the caller
      /// already put in p_page instead of reading them. It does not clear p_page first, so an
      /// unknown mode returns false and leaves the caller's buffer untouched.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool decryptNodePageSimple(int p_iEncryption, long p_lId, int p_iSize, ref Byte[] p_page)
      {
         bool bSucceeded = false;
         try
         {
            if (!((p_iEncryption == EmailConstants.NDB_CRYPT_NONE) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_NONE_XBLOCK) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE_XBLOCK) ||
                (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC_XBLOCK)))
               return bSucceeded;

            if (p_iEncryption == EmailConstants.NDB_CRYPT_NONE || p_iEncryption == EmailConstants.NDB_CRYPT_NONE_XBLOCK)
            {
               if (p_page == null || p_page.Length != p_iSize)
               {
                  p_page = new Byte[0];
               }
            }
            else if (p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE || p_iEncryption == EmailConstants.NDB_CRYPT_PERMUTE_XBLOCK)
            {
               if (!DecryptCompressibleBlk(ref p_page, p_iSize))
                  return false;

               if (p_page == null || p_page.Length != p_iSize)
               {
                  p_page = new Byte[0];
               }
            }
            else if (p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC || p_iEncryption == EmailConstants.NDB_CRYPT_CYCLIC_XBLOCK)
            {
               // p_lId is the key for the cyclic decode, taking the place of the node Id used by
               // the other overload.
               if (!DecryptStrongBlk(p_lId, p_iSize, ref p_page))
                  return false;
               if (p_page == null || p_page.Length != p_iSize)
               {
                  p_page = new Byte[0];
               }
            }

            bSucceeded = true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            bSucceeded = false;
         }
         return bSucceeded;
      }

      /// <summary>
      /// Reads Size bytes from m_BinaryReader at its current position and undoes the cyclic
      /// encoding in place. The caller must position the underlying stream first, as
      /// getEncryptionType does. Only sizes from 1 to MAX_PAGE_SIZE are accepted. On success, the
      /// buffer is wrapped in a new MemoryStream and BinaryReader for the caller.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool strongDecryption(BTreeIndexLeafNode p_IndexNodeObj,
                                  out Byte[] p_byteBuffer, out Stream p_strm,
                                  out BinaryReader p_arrayBinReader)
      {
         Byte bDecrypted;
         Int32 i = 0;
         int length = p_IndexNodeObj.Size;
         try
         {

            // The key is the low 32 bits of the Id with its high half XORed into its low half. For
            // example, Id 0x00010002 gives 0x00010002 ^ 0x00000001 = 0x00010003, so the first byte
            // uses key bytes 0x03 and 0x00.
            UInt32 lKey32 = (UInt32)p_IndexNodeObj.Id;
            lKey32 ^= lKey32 >> 16;

            // If the reader returns fewer bytes than requested near the end of the file, indexing
            // past the short buffer throws. The catch then returns false.
            if (length > 0 && length <= EmailConstants.MAX_PAGE_SIZE)
               p_byteBuffer = m_BinaryReader.ReadBytes(length);
            else
            {
               p_byteBuffer = null;
               p_strm = null;
               p_arrayBinReader = null;
               return false;
            }

            // The loop runs exactly `length` times while i walks from 0 upward.
            while (((length = (length - 1)) >= 0))
            {
               bDecrypted = p_byteBuffer[i];

               // Each step adds or subtracts a key byte, truncated to Byte so it wraps modulo 256,
               // and passes the result through one of three 256-entry sections of m_mpbbCrypt,
               // chosen by the +256 and +512 offsets.
               bDecrypted = (Byte)(bDecrypted + (Byte)(lKey32));
               bDecrypted = m_mpbbCrypt[bDecrypted];
               bDecrypted = (Byte)(bDecrypted + (Byte)(lKey32 >> 8));
               bDecrypted = m_mpbbCrypt[bDecrypted + 256];
               bDecrypted = (Byte)(bDecrypted - (Byte)(lKey32 >> 8));
               bDecrypted = m_mpbbCrypt[bDecrypted + 512];
               bDecrypted = (Byte)(bDecrypted - (Byte)(lKey32));

               p_byteBuffer[i++] = bDecrypted;

               // The key grows by one per byte, so consecutive bytes use different key bytes. In
               // the example above, the second byte uses 0x04.
               lKey32++;
            }
            p_strm = new MemoryStream(p_byteBuffer);
            p_arrayBinReader = new BinaryReader(p_strm);

            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);

            p_byteBuffer = null;
            p_strm = null;
            p_arrayBinReader = null;
            return false;
         }
      }

      /// <summary>
      /// Picks an encoding mode for a node from its first 8 bytes: a 16-bit value, a second 16-bit
      /// value, then a 32-bit value. The second 16-bit value is compared against the page type
      /// values that readPageMetaData switches on, so a plain page shows its type directly. If
      /// nothing matches, the first bytes are decoded cyclically and checked for a type. Returns
      /// true when a mode was chosen.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool getEncryptionType(ref Int32 p_iEncryption,ref BTreeIndexLeafNode p_IndexNodeObj)
      {
         Int32 iSig = 0;
         Int32 iCRCFull = 0;
         Int32 iCRCPartial = 0;
         bool bIdentified = false;
         BTreeIndexLeafNode objTmpLeafNode;
         Stream strmTmp = null;
         BinaryReader binReadTmp = null;
         BinaryReader binReadTmp1 = null;
         MemoryStream strmBytesToRead = null;
         Byte[] arrTmp = null;
         Byte[] arrBytesToRead = null;
         try
         {
            getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size,out arrBytesToRead);
            strmBytesToRead = new MemoryStream(arrBytesToRead);
            binReadTmp1 = new BinaryReader(strmBytesToRead);

            // The read assumes the block holds at least 8 bytes. A shorter block throws, which is
            // caught and returns false.
            iSig = binReadTmp1.ReadUInt16() & 0xFFFF;
            iCRCPartial = binReadTmp1.ReadUInt16() & 0xFFFF;
            iCRCFull = binReadTmp1.ReadInt32();

            // Check header values to detect encryption
            if (iSig == 0x0201 && iCRCFull > 8351780 && iCRCFull <= 4292814920L && iCRCPartial > 0 && iCRCPartial <= 514)
            {
               // The modes 4 and 3, like 7 below, are literal numbers and not named constants.
               p_iEncryption = 4;
               bIdentified = true;
            }
            else if (iSig == 0x0101 && iCRCFull > EmailConstants.MAX_PAGE_SIZE && iCRCFull <= 8351780 && iCRCPartial > 0 && iCRCPartial <= 1021)
            {
               p_iEncryption = 3;
               bIdentified = true;
            }
            else if (iCRCPartial == 0xbcec)
            {
               p_iEncryption = EmailConstants.NDB_CRYPT_NONE;
               bIdentified = true;
            }
            else if (iCRCPartial == 0x93ff)
            {
               p_iEncryption = EmailConstants.NDB_CRYPT_PERMUTE;
               bIdentified = true;
            }
            else if (iCRCPartial == 0x7cec)
            {
               p_iEncryption = EmailConstants.NDB_CRYPT_NONE_XBLOCK;
               bIdentified = true;
            }
            else if (iCRCPartial == 0x1cff)
            {
               p_iEncryption = EmailConstants.NDB_CRYPT_PERMUTE_XBLOCK;
               bIdentified = true;
            }         

            //Variable we cannot find the block type of the file so decrypt 
            //4 bytes strongly to see if we have valid data.
            if (!bIdentified)
            {
               objTmpLeafNode = new BTreeIndexLeafNode();
               objTmpLeafNode.Id = p_IndexNodeObj.Id;
               objTmpLeafNode.Offset = p_IndexNodeObj.Offset;
               // At most 4 bytes are decoded, which is enough to reach the type field at bytes 2
               // and 3.
               objTmpLeafNode.Size = ((System.Int32)p_IndexNodeObj.Size) > 4 ? (ushort)4 : p_IndexNodeObj.Size;

               // strongDecryption reads from the reader's current position, so the file stream
               // must be at the node offset before the call.
               m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);

               if (strongDecryption((BTreeIndexLeafNode) objTmpLeafNode,
                                     out arrTmp,
                                     out strmTmp,
                                     out binReadTmp))
               {
                  // Bytes 2 and 3 are little-endian, so 0xEC then 0xBC is type 0xBCEC, and 0xEC
                  // then 0x7C is 0x7CEC.
                  if (arrTmp[2] == 0xEC && arrTmp[3] == 0xBC)
                  {
                     p_iEncryption = EmailConstants.NDB_CRYPT_CYCLIC;
                     bIdentified = true;
                  }
                  else if (arrTmp[2] == 0xEC && arrTmp[3] == 0x7C)
                  {
                     p_iEncryption = EmailConstants.NDB_CRYPT_CYCLIC_XBLOCK;
                     bIdentified = true;
                  }
                  else
                  {
                     // Any other decoded content still counts as identified with mode 7. The
                     // method therefore returns true for any node whose first four bytes decode. A
                     // node shorter than 4 bytes makes arrTmp[3] throw, which is caught and
                     // returns false.
                     p_iEncryption = 7;
                     bIdentified = true;
                  }
               }
            }
            return bIdentified;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return bIdentified;
         }
      }

      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool validateStrongBC()
      {
         return true;
      }

      /// <summary>
      /// Opens its own read-only FileStream on m_StrFileName, so the shared reader's position is
      /// not disturbed. It reads Size bytes at the node offset and replaces each byte with its
      /// entry in m_arrCompressibleEncryption. Only sizes from 1 to MAX_PAGE_SIZE are accepted, and
      /// the file is closed in every path.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool compressibleDecryption(BTreeIndexLeafNode p_indexLeafNode,
                                          out Byte[] p_byteBuffer, out Stream p_strm,
                                          out BinaryReader p_arrayBinReader)
      {
         FileStream objFileStr = null;
         BinaryReader objBinReader = null;
         bool bRetn = false;
         Int32 length = p_indexLeafNode.Size;
         try
         {
            if (length > 0 && length <= EmailConstants.MAX_PAGE_SIZE)
            {
               objFileStr = new FileStream(base.m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
               objBinReader = new BinaryReader(objFileStr);
               objFileStr.Position = p_indexLeafNode.Offset;
               p_byteBuffer = objBinReader.ReadBytes(length);

               // The outer 512-byte stride and the inner bounds together visit each index below
               // both `length` and the buffer length once. A short read therefore leaves no
               // out-of-range access.
               for (int ibIndex = 0; ibIndex < length; ibIndex += 512)
               {
                  for (int i = 0; i < 512 && ibIndex + i < length && ibIndex + i < p_byteBuffer.Length; i++)
                  {
                     // A byte is always below 256, so the `% 512` never changes the index, and
                     // only the first 256 table entries are used.
                     int iBufferIndex = p_byteBuffer[ibIndex + i] % 512;
                     p_byteBuffer[ibIndex + i] = m_arrCompressibleEncryption[iBufferIndex];
                  }
               }

               p_strm = new MemoryStream(p_byteBuffer);
               p_arrayBinReader = new BinaryReader(p_strm);
               bRetn = true;
            }
            else
            {
               p_byteBuffer = null;
               p_strm = null;
               p_arrayBinReader = null;
               bRetn = false;
            }
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            p_byteBuffer = null;
            p_strm = null;
            p_arrayBinReader = null;
            bRetn = false;
         }
         finally
         {
            if (null != objBinReader)
               objBinReader.Close();

            objBinReader = null;

            if (null != objFileStr)
               objFileStr.Close();

            objFileStr = null;
         }
         return bRetn;
      }

      /// <summary>
      /// Does the same table substitution as the node overload, but reads from m_BinaryReader at
      /// its current position. The caller must seek the underlying stream before calling.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool compressibleDecryption(int p_iSize,
                                    out Byte[] p_byteBuffer, out Stream p_strm,
                                    out BinaryReader p_arrayBinReader)
      {
         int length = p_iSize;
         try
         {
            if (length > 0 && length <= EmailConstants.MAX_PAGE_SIZE)
               p_byteBuffer = m_BinaryReader.ReadBytes(length);
            else
            {
               p_byteBuffer = null;
               p_strm = null;
               p_arrayBinReader = null;
               return false;
            }

            for (int ibIndex = 0; ibIndex < length; ibIndex += 512)
            {
               for (Int32 i = 0; i < 512 && ibIndex + i < length && ibIndex + i < p_byteBuffer.Length; i++)
               {
                  int iBufferIndex = p_byteBuffer[ibIndex + i] % 512;
                  p_byteBuffer[ibIndex + i] = m_arrCompressibleEncryption[iBufferIndex];
               }
            }
            p_strm = new MemoryStream(p_byteBuffer);
            p_arrayBinReader = new BinaryReader(p_strm);
            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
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

      /// <summary>
      /// Reads fifteen 32-byte descriptor entries from p_binReader whatever ItemCount is. ItemCount
      /// is only checked to lie between 0 and 15. Each entry is an 8-byte Id, an 8-byte DescID, an
      /// 8-byte ListID, a 4-byte ParentID and 4 reserved bytes. On success the reader has advanced
      /// 480 bytes.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      internal override bool readDescLeafNode(BtreeDescNode p_DNode, BinaryReader p_binReader)
      {
         BTreeDescLeafNode objDLNode = new BTreeDescLeafNode();
         if (null == p_binReader ||
               p_DNode.ItemCount < 0 || p_DNode.ItemCount > 15)
         {
            m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
            return false;
         }

         try
         {

            int iIndex = 0;
            while (iIndex < 15)
            {

               BTreeDescLeafNode objChildNode = new BTreeDescLeafNode();
               objChildNode.Id = p_binReader.ReadInt64();
               objChildNode.DescID = p_binReader.ReadInt64();
               objChildNode.ListID = p_binReader.ReadInt64();
               objChildNode.ParentID = p_binReader.ReadInt32();

               //Read reserved bytes
               p_binReader.BaseStream.Position += 4;
              
               objChildNode.ChildNodes = null;
               

               // The mask clears the top bit and the lowest bit. For example, 0x8000000000000025
               // becomes 0x24.
               objChildNode.DescID = objChildNode.DescID & 0x7FFFFFFFFFFFFFFE;
               objChildNode.ListID = objChildNode.ListID & 0x7FFFFFFFFFFFFFFE;

               //Validations
               if (objChildNode.Id < 33 ||
                   objChildNode.DescID < 4 ||
                   objChildNode.ListID < 0 ||
                   objChildNode.ParentID < 0)
               {
               }
               else
                  this.Add(objChildNode.Id, objChildNode);

               iIndex++;
            }
            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
      }

      /// <summary>
      /// Reads ItemCount descriptor entries, up to 20, from p_DNode.Data using the same 32-byte
      /// layout and filters as the reader-based overload. shRecCnt must only be positive. Data
      /// shorter than ItemCount × 32 bytes throws partway through, and the catch returns false, but
      /// entries added before the throw stay added.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      internal override bool readDescLeafNode(BtreeDescNode p_DNode, int shRecCnt)
      {
         BTreeDescLeafNode objDLNode = new BTreeDescLeafNode();
         MemoryStream mstrmData = null;
         BinaryReader binReadTmp = null;

         if (shRecCnt <= 0 ||
               p_DNode.ItemCount < 0 || p_DNode.ItemCount > 20 ||
               p_DNode.Data == null || p_DNode.Data.Length == 0)
         {
            m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
            return false;
         }

         try
         {

            mstrmData = new MemoryStream(p_DNode.Data);
            binReadTmp = new BinaryReader(mstrmData);

            int iIndex = 0;
            while (iIndex < p_DNode.ItemCount)
            {

               BTreeDescLeafNode objChildNode = new BTreeDescLeafNode();
               objChildNode.Id = binReadTmp.ReadInt64();
               objChildNode.DescID = binReadTmp.ReadInt64();
               objChildNode.ListID = binReadTmp.ReadInt64();
               objChildNode.ParentID = binReadTmp.ReadInt32();

               //Read reserved bytes
               binReadTmp.BaseStream.Position += 4;

               objChildNode.ChildNodes = null;


               objChildNode.DescID = objChildNode.DescID & 0x7FFFFFFFFFFFFFFE;
               objChildNode.ListID = objChildNode.ListID & 0x7FFFFFFFFFFFFFFE;

               //Validations
               if (objChildNode.Id < 33 ||
                   objChildNode.DescID < 4 ||
                   objChildNode.ListID < 0 ||
                   objChildNode.ParentID < 0)
               {
               }
               else
                  this.Add(objChildNode.Id, objChildNode);

               iIndex++;
            }
            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
      }

      /// <summary>
      /// Checks for the 32-bit value 33924 at offset 17904 of p_byteBuffer. If it is there, no
      /// deletion is reported. Otherwise the method scans for that value as a 16-bit signature
      /// whose four-byte marker lies 17904 bytes earlier, and stores the marker position in
      /// m_lngStart. It returns true when the expected value was missing. The exceptions are the
      /// periodic case below, which returns false, and exceptions, which also return false.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool IsByteDeletionCase64bit(byte[] p_byteBuffer)
      {
         //Store and check
         Int64 i64Search = 17904;
         bool bDeletionDetected = false;
         UInt32 DBOL;
         Stream strmTmp = null;
         BinaryReader binReadTmp = null;
         try
         {
            strmTmp = new MemoryStream(p_byteBuffer);
            binReadTmp = new BinaryReader(strmTmp);

            strmTmp.Seek(i64Search, SeekOrigin.Begin);
            DBOL = binReadTmp.ReadUInt32();

            if (DBOL == 33924)
            {
               bDeletionDetected = false;
            }
            else
            {
               bDeletionDetected = true;
               UInt16 lSig;
               Byte[] bBlockMarker;

               long l64TmpOffset = p_byteBuffer.Length;

               strmTmp.Seek(0, SeekOrigin.Begin);

               // The scan reads 2 bytes and then steps back 1 at the end of each pass, so it moves
               // forward one byte at a time and tests every alignment.
               while (!(strmTmp.Position + 2 > p_byteBuffer.Length - 1))
               {
                  if (base.m_StopFlag)
                  {
                     return bDeletionDetected;
                  }

                  lSig = binReadTmp.ReadUInt16();
                  // The position test requires the signature to start at offset 17904 or later, so
                  // the marker position computed below is not negative.
                  if (lSig == 33924 && strmTmp.Position >= 17904 + 2)
                  {

                     long l64XbastartTmpFix = strmTmp.Position - 2;
                     // A signature at a 16-byte-aligned start other than 17904 is tested for being
                     // a 248 KiB multiple past 17904. For example, 17904 + 253952 = 271856 steps
                     // down to 17904, so the method sets m_lngStart to 0 and returns false.
                     if (17904 != l64XbastartTmpFix && 0 == l64XbastartTmpFix % 16)
                     {
                        while (l64XbastartTmpFix > 0)
                        {
                           l64XbastartTmpFix = l64XbastartTmpFix - 248 * 1024;
                           if (17904 == l64XbastartTmpFix)
                           {
                              m_lngStart = 0;
                              return false;
                           }
                        }
                     }

                     long l64TmpFix = strmTmp.Position;
                     // A marker within the first 17904 bytes has no room for the magic before it
                     // and is skipped by the check above.
                     strmTmp.Position = strmTmp.Position - 17904 - 2;
                     bBlockMarker = new Byte[4];

                     bBlockMarker = binReadTmp.ReadBytes(4);

                     // The position is restored to just after the signature so the byte-by-byte
                     // scan continues from there.
                     strmTmp.Position = l64TmpFix;
                     if (null != bBlockMarker && bBlockMarker.Length == 4 &&
                            bBlockMarker[0] == 0x21 && bBlockMarker[1] == 0x42 &&
                            bBlockMarker[2] == 0x44 && bBlockMarker[3] == 0x4E
                        )
                     {
                        // m_lngStart is the signature start minus 17904, which is the offset of
                        // the marker within the buffer.
                        m_lngStart = strmTmp.Position - 2 - 17904;
                        break;
                     }
                  }
                  strmTmp.Position -= 1;
               }

               //Somewhere searching all over the file
               if (0 == m_lngStart)
               {
                  // The rescan closes the first buffer's reader and stream, then reads the file
                  // from offset 0 in chunks the size of p_byteBuffer until fileSize is passed or
                  // getScanBuffer fails.
                  m_objLogFile.Error("Large Bytes Deletion detected, recovery may not be 100%...!!!");
                  binReadTmp.Close();
                  strmTmp.Close();

                  bool bMarkerFound = false;
                  l64TmpOffset = 0;
                  byte[] byteBuffer = null;

                  while (l64TmpOffset <= fileSize &&
                     getScanBuffer(null, l64TmpOffset, p_byteBuffer.Length, out byteBuffer))
                  {
                     if (base.m_StopFlag)
                     {
                        // A stop request returns the current result right away, leaving m_lngStart
                        // as it is.
                        return bDeletionDetected;
                     }

                     strmTmp = new MemoryStream(byteBuffer);
                     binReadTmp = new BinaryReader(strmTmp);

                     strmTmp.Seek(0, SeekOrigin.Begin);


                     while (!(strmTmp.Position + 2 > p_byteBuffer.Length - 1))
                     {
                        if (base.m_StopFlag)
                        {
                           return bDeletionDetected;
                        }

                        lSig = binReadTmp.ReadUInt16();
                        if (lSig == 33924 && strmTmp.Position >= 17904 + 2)
                        {
                           long l64TmpFix = strmTmp.Position;
                           strmTmp.Position = strmTmp.Position - 17904 - 2;
                           bBlockMarker = new Byte[4];
                           bBlockMarker = binReadTmp.ReadBytes(4);
                           if (null != bBlockMarker && bBlockMarker.Length == 4 &&
                                  bBlockMarker[0] == 0x21 && bBlockMarker[1] == 0x42 &&
                                  bBlockMarker[2] == 0x44 && bBlockMarker[3] == 0x4E
                              )
                           {
                              // The chunk's file offset is added, so here m_lngStart is an
                              // absolute file position, unlike the buffer-relative value set in
                              // the first scan.
                              m_lngStart = l64TmpOffset + l64TmpFix - 2 - 17904;
                              bMarkerFound = true;
                              break;
                           }
                           else
                           {
                              // This branch restores the position only when the marker does not
                              // match. A match breaks out of the loop instead.
                              strmTmp.Position = l64TmpFix;
                           }
                        }
                        strmTmp.Position -= 1;
                     }

                     if (bMarkerFound)
                     {
                        break;
                     }

                     l64TmpOffset += p_byteBuffer.Length;

                  }//while (i64TmpOffset <= fileSize &&
               }

            }

         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            bDeletionDetected = false;
         }
         finally
         {
            if (null != binReadTmp)
            {
               binReadTmp.Close();
               binReadTmp = null;
            }
            if (null != strmTmp)
            {
               strmTmp.Close();
               strmTmp = null;
            }
         }

         return bDeletionDetected;
      }

      /// <summary>
      /// Reads ItemCount index entries of 24 bytes each: an 8-byte id, an 8-byte offset, a 2-byte
      /// size and 6 reserved bytes. ItemCount must lie between 0 and 20. An entry is added under
      /// its id only if its offset is below fileSize and at least 18432, its id is at least 4, and
      /// its size is between 4 and 0x2000. The reader advances 24 × ItemCount bytes on success.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      internal override bool readIndexLeafNode(BTreeIndexNode p_INode, BinaryReader p_binReader)
      {
         if (null == p_binReader ||
               p_INode.ItemCount < 0 || p_INode.ItemCount > 20)
         {
            m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
            return false;
         }

         try
         {
            Int64 lID = 0;
            int iIndex = 0;


            while (iIndex < p_INode.ItemCount)
            {
               BTreeIndexLeafNodeBase objChildNode = new BTreeIndexLeafNodeBase();
               lID = p_binReader.ReadInt64();
               objChildNode.Offset = p_binReader.ReadInt64();
               objChildNode.Size = p_binReader.ReadUInt16();

               //Internal Reserved bytes
               p_binReader.BaseStream.Position += 6;
               
               objChildNode.ChildNodes = null;


               //Last check to prevent freespace from getting added
               if (objChildNode.Offset < fileSize)
               {
                  //Validations
                  if (lID < 4 || objChildNode.Offset < 18432 || objChildNode.Size < 4 ||
                        objChildNode.Size > 0x2000)
                  {
                  }
                  else
                  {
                     this.Add(lID, objChildNode);
                  }
               }

               iIndex++;
            }
            return true;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
      }

      /// <summary>
      /// Checks the 16-byte trailer at the end of the node's allocated block. calAllocatedBlockSize
      /// is given the node size, the trailer length of 16 and 64. The first 2 bytes of the trailer
      /// must equal the node size, and the 8 bytes after a 6-byte gap must equal p_lID. For
      /// example, a 512-byte block at 0x10000 has its trailer read at 0x101F0.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      internal override bool validatePageTrailer(BTreeIndexLeafNodeBase nodeToValidate, long p_lID)
      {

         MemoryStream memStream = null;
         BinaryReader memStreamReader = null;
         Byte[] pageBuffer = null;
         // local vars to store values from page trailer
         bool bRetn = false;
         Int32 iPageOffset = 16;
         //get the actual allocated block size
         try
         {
            long iBlockSize = calAllocatedBlockSize(nodeToValidate.Size, iPageOffset, 64L);
            // get the buffer to the page itself, in order to read the trailer from the bottom of the page itself.
            if (nodeToValidate.Offset + iBlockSize > fileSize)
            {
               // A block that would end past fileSize fails without being read.
               bRetn = false;
            }
            else
            {
               long seekOffset = (nodeToValidate.Offset + iBlockSize) - iPageOffset;
               getBuffer(seekOffset, iPageOffset, out pageBuffer);
               memStream = new MemoryStream(pageBuffer);
               memStreamReader = new BinaryReader(memStream);

               UInt16 i64BytesReproduced = memStreamReader.ReadUInt16();
               memStream.Position += 6;
               Int64 i64PageNID = memStreamReader.ReadInt64();

               if (i64BytesReproduced != nodeToValidate.Size || i64PageNID != p_lID)
               {
                  bRetn = false;
               }
               else if ((i64BytesReproduced == nodeToValidate.Size) && (i64PageNID == p_lID))
               {
                  bRetn = true;
               }
            }
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
            return false;
         }
         finally
         {
            pageBuffer = null;

            if (null != memStreamReader)
            {
               memStreamReader.Close();
               memStreamReader = null;
            }

            if (null != memStream)
            {
               memStream.Close();
               memStream = null;
            }
         }
         return bRetn;
      }

      /// <summary>
      /// Steps back 10 bytes from the reader's position and decodes 8 bytes as little-endian
      /// fields. Byte 0 is the used-item count, byte 1 goes to wItemSize, byte 2 to wLevel, byte 3
      /// to wSig, and the upper four bytes to wPad. On a match it hands off to validateDescPage.
      /// The saved position is restored after a normal run but not after an exception.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool validateNBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
      {
         bool bMarkerFound = false;
         if (null == p_binRead)
            return bMarkerFound;

         long i64SavedPosition = 0;
         try
         {
            //Save current stream position
            i64SavedPosition = p_binRead.BaseStream.Position;

            Int16 wUsedItem = 0,
                     wLevel = 0,
                     wItemSize = 0,
                     wSig = 0,
                     wPad = 0,
                     wSigAgain = 0,
                     wPadAgain = 0;

            const Int16 MaxUsedItem = 15;
            const Int16 MaxItemSize = 32;

            p_binRead.BaseStream.Position -= 10;	//Skip next 8 bytes and trailer signature, CRC

            ulong Tmp = p_binRead.ReadUInt64();

            // The cast to Int16 keeps only the low 16 bits of the upper dword, so only bytes 4 and
            // 5 reach the comparison.
            wPad = (Int16)((Tmp & 0xFFFFFFFF00000000) >> 32);
            wSig = (Int16)((Tmp & 0x00000000FF000000) >> 24);
            wLevel = (Int16)((Tmp & 0x0000000000FF0000) >> 16);
            wItemSize = (Int16)((Tmp & 0x000000000000FF00) >> 8);
            wUsedItem = (Int16)((Tmp & 0x00000000000000FF));



            // The Again variables stay 0, so a page passes only when bytes 3 to 5 are zero, the
            // used count is 1 to 15, byte 1 is 15 and byte 2 is 32. For example, 05 0F 20 00 00 00
            // passes.
            if (wUsedItem > 0 && wUsedItem <= MaxUsedItem &&
               wItemSize == MaxUsedItem && wLevel == MaxItemSize &&
               wSig == wSigAgain && wPad == wPadAgain)
            {
               //Keep on marker using bytes and Tab stub size we will get starting of the node
               bMarkerFound = validateDescPage(p_binRead, p_i64MarkerOffset, wUsedItem, wLevel, wSig);
            }
            //Restore original stream position
            p_binRead.BaseStream.Position = i64SavedPosition;
         }
         catch (Exception ex)
         {
            m_objLogFile.Error(ex.Message);
            m_objLogFile.Error(ex.StackTrace);
         }
         return bMarkerFound;
      }

      /// <summary>
      /// Moves the reader back 496 bytes from its position and reads an 8-byte node id. It then
      /// records a descriptor-table row at the marker offset minus 496 with that id and the
      /// used-item count. Only iUsedItem is used from the trailing parameters, and the caller
      /// restores the position afterwards.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool validateDescPage(BinaryReader p_binRead, long p_i64MarkerOffset, int iUsedItem, int iItemSize, int iLevel)
      {
         bool bRetn = false;
         try
         {
            Int16 iPageOffset = 496;
            p_binRead.BaseStream.Position -= iPageOffset;

            long i64NextNodeID = p_binRead.ReadInt64();

            long i64TmpOffset = p_i64MarkerOffset - iPageOffset;
            bRetn = AddRowToDescTab(i64TmpOffset, i64NextNodeID, (Int16)iUsedItem);
         }
         catch (Exception ex)
         {
            m_objLogFile.Error(ex.Message);
            m_objLogFile.Error(ex.StackTrace);
         }
         return bRetn;
      }

      /// <summary>
      /// Uses the same trailer decoding as validateNBTreePage. Here a page must have 1 to 20 used
      /// items, byte 1 equal to 20, byte 2 equal to 24, and zero in bytes 3 to 5. It then records
      /// the first and last keys of the page in the index table.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.NoInlining)]
      private bool validateBBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
      {
         bool bMarkerFound = false;
         if (null == p_binRead)
            return bMarkerFound;
         long liSavedPosition = p_binRead.BaseStream.Position;
         try
         {
            Int16 iPageOffset = 496;
            Int16 wUsedItem = 0,
                     wLevel = 0,
                     wItemSize = 0,
                     wSig = 0,
                     wPad = 0,
                     wSigAgain = 0,
                     wPadAgain = 0;
            Int16 MaxUsedItem = 20;
            Int16 MaxItemSize = 24;
            Int16 MaxLevel = 0;

            p_binRead.BaseStream.Position -= 10;	//Skip next 8 bytes and trailer signature, CRC
            ulong Tmp = p_binRead.ReadUInt64();

            wPad = (Int16)((Tmp & 0xFFFFFFFF00000000) >> 32);
            wSig = (Int16)((Tmp & 0x00000000FF000000) >> 24);
            wLevel = (Int16)((Tmp & 0x0000000000FF0000) >> 16);
            wItemSize = (Int16)((Tmp & 0x000000000000FF00) >> 8);
            wUsedItem = (Int16)((Tmp & 0x00000000000000FF));

            if (wUsedItem > 0 && wUsedItem <= MaxUsedItem &&
               wItemSize == MaxUsedItem && wLevel == MaxItemSize &&
               wSig == wPad && wPad == MaxLevel && wPad == 0)
            {
               // A position closer than 496 bytes to the start is clamped to 0 so the backward
               // seek cannot go negative.
               if (iPageOffset > p_binRead.BaseStream.Position)
                  p_binRead.BaseStream.Position = 0;
               else
                  p_binRead.BaseStream.Position -= iPageOffset;

               long i64ID = p_binRead.ReadInt64();
               // After the first 8-byte id, the jump of wLevel × count − (wLevel + 8) lands on the
               // last 24-byte entry. For example, with 3 items, 8 + 72 − 32 = 48, which is the
               // third entry's id.
               p_binRead.BaseStream.Position += ((long)(wLevel * wUsedItem) - ((long)wLevel + 8));
               long i64NextNodeID = p_binRead.ReadInt64();
               long i64TmpOffset = p_i64MarkerOffset - iPageOffset;

               // A row is added only when the first key is positive and no greater than the last
               // key, so the entries must be in ascending order.
               if (i64ID > 0L && i64ID <= i64NextNodeID)
                  AddRowToIndexTab(i64TmpOffset, i64ID, i64NextNodeID, wUsedItem);
            }
            p_binRead.BaseStream.Position = liSavedPosition;
         }
         catch (Exception ex)
         {
            m_objLogFile.Fatal(ex.Message);
            m_objLogFile.Fatal(ex.StackTrace);
         }
         return bMarkerFound;
      }
   }
}
