/*
 * Reads a descriptor block from the file in a single getBuffer call, works out its encryption code
 * from those bytes and hands the same array to a buffer-based reader. Codes 0 and 8 share a
 * reader, as do 1 and 9, and 2 and 10. Codes 4 and 3 go to the double and single readers, and any
 * other code returns false.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readDescBlock_Buffered(ref int p_iMailItemType, ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bSuccess = true;
            byte[] byteArrTempBlock = null;
            try
            {
                // The block is read once here at the node's offset and size; every branch below
                // parses this same array instead of reading the file again.
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out byteArrTempBlock);
                
                // A false lookup sets the result to false but does not stop the dispatch below,
                // which then uses whatever code p_iEncryption holds.
                if (false == getEncryptionType_Buffer(ref byteArrTempBlock, ref p_iEncryption, ref p_IndexNodeObj))
                    bSuccess = false;
                
                if (p_iEncryption == 0x0 || 8 == p_iEncryption)
                {
                    //NORMAL BLOCK
                    //last bit of bytes 4-5 of dNODE
                    if (false == readNormalBlock_Buffer(ref byteArrTempBlock, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;

                }
                else if (1 == p_iEncryption || 9 == p_iEncryption)
                {
                    //COMPRESSIBLE BLOCK
                    if (false == readCompressibleBlock_Buffer(ref byteArrTempBlock, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (2 == p_iEncryption || 10 == p_iEncryption)
                {
                    //STRONG ENCRYPTED BLOCK
                    if (false == readStrongBlock_Buffer(ref byteArrTempBlock, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (4 == p_iEncryption)
                {
                    //DOUBLE ENCRYPTED BLOCK
                    if (false == readXXBlock_Buffer(ref byteArrTempBlock, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        bSuccess = false;
                }
                else if (3 == p_iEncryption)
                {
                    //SINGLE ENCRYPTED BLOCK
                    if (false == readXBlock_Buffer(ref byteArrTempBlock, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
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
                m_objLogFile.Fatal(localE.Message);
                m_objLogFile.Fatal(localE.StackTrace);
                bSuccess = false;
            }
            finally
            {
                // Clears the local reference once parsing ends, whether it succeeded, failed or
                // threw.
                byteArrTempBlock = null;
            }

            return (bSuccess);
        }
    }
}
