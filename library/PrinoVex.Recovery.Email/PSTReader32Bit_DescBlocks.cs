/*
 * Reads one descriptor block into a MessageItem, choosing a reader by the block's encryption code.
 * readDescBlock gets the code from getEncryptionType and dispatches on it. Each reader resets
 * ByteArrPages, lets decryptNodePage fill it using its own code, resets PDataPages and calls
 * readPageMetaData with 0. The normal BC reader then always calls readMappingRecord, while the
 * buffer variant does so only when bytes 2 and 3 of the block are 236 and 188. Failures come back
 * as false, and exceptions are logged rather than thrown.
 */
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Returns true only if both the encryption lookup and the chosen reader succeed. The
        /// reader still runs after a failed lookup, using whatever code p_iEncryption then holds.
        /// Codes 4 and 3 go to readXXBlock and readXBlock, 0, 1 and 2 go to the BC readers, and 8,
        /// 9 and 10 go to the 7C readers. Any other code gives false without reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readDescBlock(ref int p_iMailItemType, ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bSuccess = true;

            try
            {
                // p_iEncryption is passed by ref, so the code found here is both the dispatch key
                // below and visible to the caller afterwards.
                if (false == getEncryptionType(ref p_iEncryption, ref p_IndexNodeObj))
                    bSuccess = false;
                if (p_iEncryption == 4)
                {
                    if (false == readXXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (p_iEncryption == 3)
                {
                    //SINGLE ENCRYPTED BLOCK
                    if (false == readXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (p_iEncryption == 0)
                {
                    //NORMAL BLOCK
                    //last bit of bytes 4-5 of dNODE
                    if (false == readNormalBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (p_iEncryption == 1)
                {
                    //COMPRESSIBLE BLOCK
                    if (false == readCompressibleBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;

                }
                else if (p_iEncryption == 2)
                {
                    //STRONG ENCRYPTED BLOCK
                    if (false == readStrongBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (p_iEncryption == 8)
                {
                    //NORMAL BLOCK
                    //last bit of bytes 4-5 of dNODE
                    if (false == readNormal7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }

                else if (p_iEncryption == 9)
                {
                    //COMPRESSIBLE BLOCK
                    if (false == readCompressible7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;

                }
                else if (p_iEncryption == 10)
                {
                    //STRONG ENCRYPTED BLOCK
                    if (false == readStrong7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else
                {
                    //UNKNOWN ENCRYPTION
                    bSuccess = false;
                }
            }
            catch (Exception localE)
            {
                // Logs the node offset with the message; the exception is not rethrown, so the
                // caller sees only false.
                m_objLogFile.Fatal("readDescBlock : Exception recovering item(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + localE.Message);
                bSuccess = false;
            }

            return (bSuccess);
        }
        /// <summary>
        /// Passes code 10 to decryptNodePage, then parses page metadata only; no readMappingRecord
        /// call follows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readStrong7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                // A fresh list replaces any pages kept from an earlier block, so decryptNodePage
                // starts from an empty ByteArrPages.
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                if (false == decryptNodePage(10, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                // PDataPages is likewise reset just before readPageMetaData, which takes 0 as its
                // first argument.
                p_contItemObj.PDataPages = new System.Collections.ArrayList();

                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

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
        /// Same steps as readStrong7CBlock with code 9; its log text names readCompressibleBCBlock,
        /// so that name in the log can come from either method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressible7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                if (false == decryptNodePage(9, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new System.Collections.ArrayList();

                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

                return true;
            }
            catch (Exception localE)
            {
                m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + localE.Message);
                return false;
            }
        }
        /// <summary>
        /// Same steps with code 8; exceptions log both message and stack trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormal7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                if (false == decryptNodePage(8, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new System.Collections.ArrayList();

                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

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
        /// Works on bytes the caller has already read instead of decryptNodePage output: the array
        /// becomes the single page of ByteArrPages. Null or empty input returns false before
        /// anything on the item is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalBlock_Buffer(ref byte[] p_byteArrBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode, ref MessageItem p_tempTblObj)
        {
            if (null == p_byteArrBlk)
                return false;
            if (0 == p_byteArrBlk.Length)
                return false;

            try
            {
                p_tempTblObj.ByteArrPages = new System.Collections.ArrayList();

                p_tempTblObj.ByteArrPages.Add(p_byteArrBlk);
                
                p_tempTblObj.PDataPages = new System.Collections.ArrayList();

                //read 7c and 16a
                if (false == readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // Mapping records are read only when bytes 2 and 3 are 236 and 188; other blocks
                // succeed after metadata alone. An array shorter than four bytes makes this
                // indexing throw, which the catch turns into false.
                if (236 == p_byteArrBlk[2] && 188 == p_byteArrBlk[3])
                {
                    //read btrees
                    if (false == readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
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
        /// Code 0 path: decrypts through decryptNodePage, reads page metadata, then always reads
        /// mapping records; a failure in any of the three steps returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new System.Collections.ArrayList();
                if (false == decryptNodePage(0, p_tempDNode, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new System.Collections.ArrayList();

                //read 7c and 16a
                if (false == readPageMetaData(0, ref p_tempTblObj))
                    return false;

                //read btrees
                if (false == readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (Exception localE)
            {
                m_objLogFile.Fatal("readNormalBCBlock : Exception recovering Normal BC Block(offset)=" + p_tempDNode.Offset.ToString() + "; Exception : " + localE.Message);
                return false;
            }
        }
    }
}
