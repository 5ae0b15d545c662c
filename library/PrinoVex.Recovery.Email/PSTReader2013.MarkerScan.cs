/*
 * Finds candidate index entries and data blocks in a mail store file by scanning raw bytes, and
 * turns a folder's property block into a table row. searchObjectsMarkerThread splits the file, or
 * a given range, into buffers and queues each one on the thread pool to ProcessChunk or
 * ProcessImageChunk. It keeps at most two buffers in flight and reuses a finished buffer and its
 * event for the next range. Each worker tests byte positions in its buffer as 24-byte trailers,
 * sends passing trailers to AddToIndexDict or to the locked m_uniqueBBTList, and hands 0x8181
 * markers to validateNBTreePage. The scan mode picked from the buffer at offset 0 (every byte, or
 * every 16th byte from 8) and m_bBytesDeleted are shared by all later buffers, so that buffer must
 * be read first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        #region getIndexLeafNodes
        /// <summary>
        /// Reads ItemCount 24-byte entries from p_binReader's current position and registers each
        /// one that passes the filters through Add, keyed by its id; p_INode supplies only the
        /// count. A null reader or a count outside 0..169 is logged and returns false without
        /// reading. A read past the stream end is logged and returns false, but entries already
        /// added stay added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool readIndexLeafNode(BTreeIndexNode p_INode, BinaryReader p_binReader)
        {
            if (null == p_binReader || p_INode.ItemCount < 0 || p_INode.ItemCount > 169)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                long p_iId = 0; //store id for given index  2013
                // Only the ItemCount slots in use are read: the slots after them hold stale
                // entries (older locations of blocks). Each slot is 24 bytes (8 id, 8 offset, 2
                // size, 6 skipped). Garbage slots are dropped by the filters below.
                for (int cnt = 0; cnt < p_INode.ItemCount; cnt++)
                {
                    BTreeIndexLeafNodeBase objNode = new BTreeIndexLeafNodeBase();

                    p_iId = p_binReader.ReadInt64();

                    objNode.Offset = p_binReader.ReadInt64();  //off
                    objNode.Size = p_binReader.ReadUInt16();  //size
                    p_binReader.BaseStream.Position += 6; //skip ref_count is of 2 bytes, _pad is of 4 bytes

                    objNode.ChildNodes = null;

                    // Entries pointing at or past the end of the file cannot be read, so they are
                    // dropped before the range checks.
                    if (objNode.Offset >= fileSize)
                        continue;
                    // Only ids of at least 4, offsets of at least 18432 and sizes from 4 to 65512
                    // are kept. Skipping with continue is sound here because the reader has
                    // already moved past all 24 bytes of the entry.
                    if (p_iId < 4 || objNode.Offset < 18432 || objNode.Size < 4 || objNode.Size > 65512)
                        continue;
                    Add(p_iId, objNode);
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
        /// Parses a 24-byte page trailer: size at bytes 0-1, id at bytes 8-15 and type at bytes
        /// 16-17. Returns true with a node only when the size is 12..8192, the type is 2 and the
        /// derived block start is positive. Any exception, such as a short read, is swallowed and
        /// gives false; p_lngId may already hold the id even when false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getIndexLeafNodeFromPgTrailer(long p_PgTrailerSzOff, byte[] bytArrPgTrailer, out long p_lngId, out BTreeIndexLeafNodeBase p_nodeToRet)
        {
            bool blnRet = false;
            p_nodeToRet = null;
            p_lngId = 0;
            const short PAGETRAILERSIZE = 24;
            const ushort MINSIZE = 12;
            ushort MAXSIZE = 8192;
            try
            {
                // A null or short array, as when the caller could not fetch 24 bytes, gives false
                // without parsing.
                if (null != bytArrPgTrailer && bytArrPgTrailer.Length >= PAGETRAILERSIZE)
                {
                    MemoryStream streamPageTrailer = new MemoryStream(bytArrPgTrailer);
                    BinaryReader brPageTrailer = new BinaryReader(streamPageTrailer);
                    ushort wSizeVal = brPageTrailer.ReadUInt16();   //0-1
                    if (wSizeVal >= MINSIZE && wSizeVal <= MAXSIZE)
                    {
                        streamPageTrailer.Position += 6;            //skip Nid(2), _pad(4) bytes
                        p_lngId = brPageTrailer.ReadInt64();        //Id Value
                        Int16 vType = brPageTrailer.ReadInt16();    //type
                        if (2 == vType)         //external b-tree node
                        {
                            p_nodeToRet = new BTreeIndexLeafNodeBase();
                            p_nodeToRet.Size = wSizeVal;                    //size is in header
                            // The block is taken to end where its trailer ends. For example, a
                            // trailer at 0x5000 ends at 0x5018, and the node's Offset is 0x5018
                            // minus the allocated size that calAllocatedBlockSize returns for
                            // wSizeVal.
                            long updatedStart = p_PgTrailerSzOff + PAGETRAILERSIZE;
                            //udatedstart = end of block size
                            p_nodeToRet.Offset = updatedStart - calAllocatedBlockSize(wSizeVal, PAGETRAILERSIZE, 512);
                            if (p_nodeToRet.Offset > 0x00)
                                blnRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return blnRet;
        }
        #endregion

        #region getObjectMarkers
        /// <summary>
        /// Splits the range startPos..endPos into buffers and hands each one to ProcessChunk on the
        /// thread pool. At most THREAD_COUNT buffers are in flight; after that, a finished buffer
        /// and its event are reused for the next range. p.doneEvent is set when every chunk has
        /// finished, the user stops or the range fails. p.fstream is always closed on exit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread(object param)
        {
            // param must be a threadParam; this cast runs before the try, so any other type throws
            // to the caller.
            threadParam p = (threadParam)param;

            // The range must satisfy 0 <= startPos <= endPos <= fileSize and the buffer size must
            // be nonzero; otherwise nothing is scanned.
            if ((p.startPos < 0) || (p.startPos > fileSize) || 
                (p.startPos > p.endPos) || (p.endPos > fileSize) || 
                p.iBufferSize == 0)
                return;

            short percentageCompleted = 0;
            // A local copy is used, so shrinking the final buffer leaves p.iBufferSize unchanged.
            int iBufferSize = p.iBufferSize;
            #region try for searchObjectMarker
            try
            {
                byte[] bytes = null;
                // These defaults scan every byte from index 0. They change only when the range
                // starts at file offset 0, where the first buffer decides the mode.
                int iStart = 0;
                int iIncreament = 1;
                long bufferFileOffset = p.startPos;

                //thread pool implementation//
                ProcessChnkParams chnkObj = null;
                // resetEvents and lstChnkObj are parallel lists: the event at index i is the
                // m_objDone of the chunk at index i, so the index that WaitAny returns picks the
                // buffer to reuse.
                List<ManualResetEvent> resetEvents = new List<ManualResetEvent>();
                ProcessChnkParams tmpchnkObj;
                List<ProcessChnkParams> lstChnkObj = new List<ProcessChnkParams>();
                ManualResetEvent doneEvent = null;
                // Caps the chunks handed to the pool at two, so at most two buffers of iBufferSize
                // bytes are allocated for the whole scan.
                const int THREAD_COUNT = 2;

                while (bufferFileOffset <= p.endPos) //All data has been processed
                {
                    // Buffer starts are moved up to a multiple of 16, e.g. 1000 % 16 = 8, so 1000
                    // becomes 1008; the aligned-mode offsets 8, 24, 40 then match file offsets.
                    if (0 != bufferFileOffset % 16)
                    {
                        long roundoff = bufferFileOffset % 16;
                        bufferFileOffset += 16 - roundoff;
                    }

                    // Example: with endPos 1000, offset 992 and a 4096-byte buffer size, the final
                    // buffer holds 8 bytes.
                    if ((bufferFileOffset + iBufferSize) > p.endPos)   // We are reaching the bottom of the file!
                    {
                        // The final buffer is shortened to end at endPos. If the aligned start has
                        // reached or passed endPos, the loop stops.
                        iBufferSize = (int)(p.endPos - bufferFileOffset);    // Adjust the Size of the Remaining File Buffer
                        if (iBufferSize <= 0)
                        {
                            break;
                        }
                    }// End of if( (BufferFileOffset + iBufferSize) > fileSize )

                    // The stop flag is checked once per buffer. Workers already queued are not
                    // waited for on this path.
                    if (m_StopFlag) //user has stopped processing
                    {
                        if (null != p.doneEvent)
                            p.doneEvent.Set();
                        return;
                    }

                    if (resetEvents.Count < THREAD_COUNT)//Create the Threads..
                    {
                        getScanBuffer(p.fstream, bufferFileOffset, iBufferSize, out bytes);
                        
                        // Only the buffer at file offset 0 sets the mode. In the deleted-bytes
                        // case every byte is tested and m_bBytesDeleted enables trailer parsing at
                        // each position. Otherwise the scan starts at 8 and steps by 16, so a
                        // 16-aligned buffer tests file offsets 8, 24, 40 and so on.
                        if (0x00 == bufferFileOffset)
                        {
                            if (IsByteDeletionCase2013(bytes))
                            {
                                iStart = 0;
                                iIncreament = 1;
                                m_bBytesDeleted = true;
                            }
                            else
                            {
                                iStart = 8;
                                iIncreament = 16;
                            }
                        }
                        // Each new chunk gets its own unsignalled event, which ProcessChunk sets
                        // in its finally block, even after an exception.
                        doneEvent = new ManualResetEvent(false); 
                        chnkObj = new ProcessChnkParams(p, bytes, iStart, iIncreament, bufferFileOffset, doneEvent);
                        resetEvents.Add(doneEvent);
                        lstChnkObj.Add(chnkObj);

                        ThreadPool.QueueUserWorkItem(ProcessChunk, chnkObj);
                    }
                    else
                    {
                        // Blocks until a worker finishes, then resets that worker's event before
                        // requeueing, so the next WaitAny cannot return the same busy chunk at
                        // once.
                        int iIndex = WaitHandle.WaitAny(resetEvents.ToArray());
                        doneEvent = resetEvents[iIndex];
                        doneEvent.Reset();
                        tmpchnkObj = lstChnkObj[iIndex];
                        tmpchnkObj.m_objDone = doneEvent;                       
                        // The buffer is cleared before refilling, so bytes that getDataBuffer does
                        // not fill are zeros rather than data from the previous range.
                        Array.Clear(tmpchnkObj.m_byTmpBuffer,0, tmpchnkObj.m_byTmpBuffer.Length);
                        getDataBuffer(p.fstream, bufferFileOffset, iBufferSize, ref tmpchnkObj.m_byTmpBuffer);
                        bytes = tmpchnkObj.m_byTmpBuffer;
                       
                        // m_iIncreament keeps the value set at creation; iStart and iIncreament
                        // change only while handling offset 0, before any reuse.
                        tmpchnkObj.m_iStart = iStart;
                        tmpchnkObj.m_lBufFileOff = bufferFileOffset;
                        ThreadPool.QueueUserWorkItem(ProcessChunk, tmpchnkObj);
                    }

                    //Add the number of Bytes in the integer buffer
                    bufferFileOffset += bytes.Length;
                    // 10 / m_iNoOfThreads is integer division. With 2 threads the factor is 5, so
                    // 50 MB read of a 100 MB file gives 50M*5/100M = 2; with more than 10 threads
                    // the factor is 0 and the value stays 0.
                    percentageCompleted = (short)(bufferFileOffset * (10 / m_iNoOfThreads) / fileSize);

                    if (percentageCompleted > m_iPrevPercentage)
                    {
                        // A full collection runs only when the percentage rises, not on every
                        // buffer.
                        GC.Collect();
                        if(null != Progress2013)
                            Progress2013(percentageCompleted, m_iThreadBytesRead);
                        updateReaderPercentage(percentageCompleted);
                    }
                }//End of  while ( BufferFileOffset <= fileSize )                

                // Waits for the last one or two workers before signalling p.doneEvent, so the
                // caller sees the event only after every queued chunk has finished.
                WaitHandle.WaitAll(resetEvents.ToArray());
                if(null != p.doneEvent)
                    p.doneEvent.Set();
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                if (null != p.doneEvent)
                    p.doneEvent.Set();
            }
            finally
            {
                // Runs on normal completion, on the stop path and after an exception alike.
                if (null != p.fstream)
                {
                    p.fstream.Close();
                    p.fstream = null;
                }
            }
            #endregion
        }
        #endregion

        #region ValidateNode
        /// <summary>
        /// Validates the Node 
        /// </summary>
        /// <param name="node">Node to be validated</param>
        /// <param name="nodeId">PAGE TRAILER Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool ValidateNode(BTreeIndexLeafNodeBase p_objNode, long p_lngId)
        {
            // Confirms that a node points at a real block. It reads
            // calAllocatedBlockSize2013(Size, 24) bytes at Offset and compares the 8 bytes
            // starting 16 from the end with p_lngId; that is the id field of a trailer filling the
            // last 24 bytes. A null node, an offset outside 1..m_lFileSize or a zero size returns
            // false at once; read failures are logged and give false.
            bool blnRet = false;
            if (null == p_objNode || p_objNode.Offset > m_lFileSize || 
                p_objNode.Offset <= 0 || p_objNode.Size <= 0)
                return blnRet;

            MemoryStream memStream = null;
            BinaryReader brPbklatform = null;
            byte[] brPlatformBytes = null;
            ulong Id =0;
            int size = 0;
            try
            {
                size = (int)calAllocatedBlockSize2013(p_objNode.Size, 24);

                    if (getScanBuffer(null, p_objNode.Offset, size, out brPlatformBytes))
                    {                   
                        {
                            memStream = new MemoryStream(brPlatformBytes);
                            brPbklatform = new BinaryReader(memStream);

                            //ID is at the last 16 bytes
                            //-----------------------------------------------------
                            memStream.Position = brPlatformBytes.Length - 16;
                            Id = brPbklatform.ReadUInt64();
                                               
                            if((long)Id == p_lngId)
                                blnRet = true;
                        }
                    }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            
            finally
            {
                if (null != brPbklatform)
                {
                    brPbklatform.Close();
                    brPbklatform = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
            }

            return blnRet;
        }
        #endregion

       #region ProcessChunk
        [MethodImpl(MethodImplOptions.NoInlining)]
       private void ProcessChunk(object p_objParam)
       {
           // Worker for the ranged scan: it tests positions iStart, iStart+iIncreament and so on
           // in one buffer as trailer starts. At each position it may record an index node from a
           // trailer (deleted-bytes mode), pass a 0x8181 marker to validateNBTreePage and record a
           // data block in m_uniqueBBTList. m_objDone is set in finally whatever happens, which is
           // what lets the scheduler reuse the buffer.
           ProcessChnkParams objChnkParms = (ProcessChnkParams)p_objParam;
           threadParam p =objChnkParms.m_thParamObj;
           byte[] bytes = objChnkParms.m_byTmpBuffer;
           int iStart = objChnkParms.m_iStart;
           int iIncreament = objChnkParms.m_iIncreament;
           long bufferFileOffset = objChnkParms.m_lBufFileOff;

            BTreeIndexLeafNodeBase objNode = null;
            long tmpBTree = 0;
            long tmpByteOffset = 0;
            uint sizeVal = 0;
            int index;
            long getId;

            ushort wSig;
            MemoryStream memStreamTmp = null;
            BinaryReader brTmp = null;
            const short PAGETRAILERSIZE = 24;
            const short ENCRYPTEDPAGESIZE = 496;
            MemoryStream pageStreamTmp = null;
            BinaryReader brPageRead = null;
            byte[] bytPgData = null;
            #region block
            try
            {
                memStreamTmp = new MemoryStream(bytes);
                brTmp = new BinaryReader(memStreamTmp);
                #region for loop
                index = iStart;
                // Stops when fewer than two bytes are left in the buffer, or when the file offset
                // comes within two bytes of p.endPos, so the last buffer tests no positions past
                // the range.
                while (index < bytes.Length - 1 && bufferFileOffset + index < p.endPos - 2)
                {
                    #region try
                    // This per-position try logs a failure at one index and moves the scan on to
                    // the next index.
                    try
                    {

                        memStreamTmp.Position = index;
                        wSig = brTmp.ReadUInt16();  //Read the second 2 bytes for signature
                        getId = bufferFileOffset + index;   //Get the Value of file offset.


                        // In deleted-bytes mode a trailer may start at any byte. Every position
                        // whose first two bytes fall in 12..8192 is parsed as a trailer; this is
                        // the same range getIndexLeafNodeFromPgTrailer accepts, so positions it
                        // would reject are not copied.
                        if (m_bBytesDeleted)
                        {
                            //Added for deleted emails case.
                            if (wSig >= 0x000c && wSig <= 8192)    // we are checking for size value range
                            {
                                long Id = 0;
                                BTreeIndexLeafNodeBase objNodeTmp = null;
                                byte[] bytTmp = null;
                                long prev;
                                // The 24 bytes are copied from the buffer when they fit: the
                                // stream rewinds two bytes to the trailer start at index, and
                                // Position is restored afterwards. Otherwise they are fetched from
                                // the file with getBuffer. If neither applies, bytTmp stays null
                                // and the parse returns false.
                                if (memStreamTmp.Position + PAGETRAILERSIZE < memStreamTmp.Length)
                                {
                                    prev = memStreamTmp.Position;
                                    memStreamTmp.Position -= 2;
                                    bytTmp = brTmp.ReadBytes(PAGETRAILERSIZE);
                                    memStreamTmp.Position = prev;
                                }
                                else if (getId + PAGETRAILERSIZE < fileSize)
                                {
                                    getBuffer(getId, PAGETRAILERSIZE, out bytTmp);
                                }

                                if (getIndexLeafNodeFromPgTrailer(getId, bytTmp, out Id, out objNodeTmp))
                                {
                                    AddToIndexDict(Id, objNodeTmp);
                                }
                            }//if
                        }// if(m_bBytesDeleted)

                        switch (wSig)
                        {
                            case 33153: //0x8181 )
                                {
                                    if (getId < p.endPos)
                                    {
                                        // When index is below 4096 and the file offset is above
                                        // 496, the page is read through getStreamOnBufBoundary
                                        // instead of the buffer. Elsewhere brTmp is passed as is,
                                        // positioned just after the marker.
                                        if (index < 4096 && getId > ENCRYPTEDPAGESIZE)
                                        {
                                            //read byte stream including v boundary
                                            if (getStreamOnBufBoundary(getId, ENCRYPTEDPAGESIZE, out pageStreamTmp, out brPageRead, out bytPgData))
                                            {
                                                validateNBTreePage(ref brPageRead, getId);
                                                pageStreamTmp.Close();
                                                brPageRead.Close();

                                                pageStreamTmp = null;
                                                brPageRead = null;
                                                bytPgData = null;
                                            }
                                        }
                                        else
                                            validateNBTreePage(ref brTmp, getId);
                                    }
                                    break;
                                }                            
                        }


                        // With Position still at index+2, this needs index+20 < Length, which
                        // covers the reads from index to index+15 below. After a 0x8181 check, the
                        // test uses whatever Position validateNBTreePage left.
                        if (brTmp.BaseStream.Position + 18 < brTmp.BaseStream.Length)
                        {
                            brTmp.BaseStream.Position = index + 8;

                            #region //try block
                            try
                            {
                                UInt16 wSignVal = 0;
                                // The trailer fields are read relative to index: the id at
                                // index+8..15, then back to index for the size (bytes 0-1) and the
                                // signature (bytes 2-3).
                                tmpByteOffset = brTmp.BaseStream.Position;
                                tmpBTree = brTmp.ReadInt64(); //Node Id

                                brTmp.BaseStream.Position = tmpByteOffset - 8;
                                UInt16 wSizeVal = brTmp.ReadUInt16();   //0-1
                                // The block is taken to start sizeVal bytes before the trailer end
                                // at getId+24.
                                sizeVal = (uint)calAllocatedBlockSize(wSizeVal, 24, 512);

                                // To ignore any block of garbage values
                                if (wSizeVal <= 65512)
                                {
                                    wSignVal = brTmp.ReadUInt16();   //1 -2 

                                    // A candidate is kept only when ComputeBlkSig, given the block
                                    // start relative to m_lngStart and the id, matches the stored
                                    // signature, which rejects most random byte runs. Example: a
                                    // trailer at 0x9FE8 ends at 0xA000; with a sizeVal of 512 the
                                    // block starts at 0x9E00.
                                    if (wSizeVal > 0 && tmpBTree > 0 && ComputeBlkSig(getId + 24 - sizeVal - m_lngStart, tmpBTree) == wSignVal)
                                    {
                                        // After the signature, Position is index+4; skipping 4
                                        // bytes lands on index+8, so tmpOffsetVal is read from the
                                        // same bytes as tmpBTree.
                                        brTmp.BaseStream.Position += 4; // skip 4 bytes
                                        long tmpOffsetVal = brTmp.ReadInt64(); //offset  
                                        if (tmpOffsetVal > 0)
                                        {
                                            objNode = new BTreeIndexLeafNodeBase();
                                            objNode.Offset = getId + 24 - sizeVal;
                                            // The size in the trailer is the block's data size,
                                            // whether the data is deflated or not.
                                            objNode.Size = wSizeVal;
                                            // Both workers write m_uniqueBBTList concurrently,
                                            // hence the lock. For a key seen twice, the first
                                            // block recorded is kept.
                                            lock (m_uniqueBBTList)
                                            {
                                                if (!m_uniqueBBTList.ContainsKey(tmpOffsetVal))
                                                    m_uniqueBBTList.Add(tmpOffsetVal, objNode);
                                            }
                                        }
                                    }
                                }
                                objNode = null;
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.Error("Error while checking data blocks..!!");
                                m_objLogFile.Error(ex.Message);
                                m_objLogFile.Error(ex.StackTrace);
                            }
                            #endregion
                        }// Exchange Databse Page 2013
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + index);
                        m_objLogFile.Error(ex.Message);
                        m_objLogFile.Error(ex.StackTrace);
                    }
                    #endregion //try

                    // Steps by 16 in aligned mode and by 1 in deleted-bytes mode.
                    index += iIncreament;
                }//End of //for loop  index for buffer...                  
                #endregion for loop
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                // The event is set before the readers close. The readers are not used after this,
                // so the scheduler refilling the buffer does not affect them.
                if (null != objChnkParms.m_objDone)
                    objChnkParms.m_objDone.Set();

                if (null != brTmp)
                {
                    brTmp.Close();
                    brTmp = null;
                }

                if (null != memStreamTmp)
                {
                    memStreamTmp.Close();
                    memStreamTmp = null;
                }
            }
            #endregion block
        }
       #endregion ProcessChunk

       #region ValidateECBlk
       /// <summary>
       /// Reads three bytes at the reader's position and accepts them only as signature 181, a
       /// level value of 2, 4, 8 or 16, and an entry count of 1..32. With fewer than three bytes
       /// left it returns false without reading; otherwise the reader has moved three bytes
       /// whatever the result.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       private bool ValidateECBlk(BinaryReader p_binRead)
       {
           bool blnRet = false;
           if (null == p_binRead || p_binRead.BaseStream.Position + 3 > p_binRead.BaseStream.Length)
               return blnRet;

           Byte bSig = 0; // read 1 byte
           Byte bLevels = 0; // read 1 byte
           Byte bEntryCount = 0; // read 1 byte
           bSig = p_binRead.ReadByte();
           bLevels = p_binRead.ReadByte();
           bEntryCount = p_binRead.ReadByte();

           if (181 == bSig && (2 == bLevels || 4 == bLevels || 8 == bLevels || 16 == bLevels) && (bEntryCount > 0 && bEntryCount <= 32))
               blnRet = true;

           return blnRet;
       }
       #endregion ValidateECBlk

       #region ValidateBBT
       /// <summary>
       /// Reads two 16-bit values and one byte, five bytes in all. It accepts them only when the
       /// first value is 1..169, the second is exactly 169 and the byte is exactly 24; with fewer
       /// than five bytes left it returns false without reading.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       private bool ValidateBBT(BinaryReader p_binRead)
       {
           bool blnRet = false;
           if (null == p_binRead || p_binRead.BaseStream.Position + 5 > p_binRead.BaseStream.Length)
               return blnRet;

           Int16 iLvlc = 0; // read 2 bytes
           Int16 iLvle = 0; // read 2 bytes
           Int16 iMax = 0; // read 1 byte
           Int16 addLeaf = 169;
           Int16 addLeafChk = 24;

           iLvlc = p_binRead.ReadInt16();
           iLvle = p_binRead.ReadInt16();
           iMax = p_binRead.ReadByte();
           if (iLvlc > 0 && iLvlc <= addLeaf && iLvle == addLeaf && iMax == addLeafChk)
               blnRet = true;
           return blnRet;
       }
       #endregion ValidateBBT

       #region ValidateNBT
       /// <summary>
       /// Same five-byte layout as ValidateBBT, with 126 and 32 in place of 169 and 24. For
       /// example, 40, 126, 32 passes and 40, 169, 24 fails.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       private bool ValidateNBT(BinaryReader p_binRead)
       {
           bool blnRet = false;
           if (null == p_binRead || p_binRead.BaseStream.Position + 5 > p_binRead.BaseStream.Length)
               return blnRet;

           Int16 iLvlc = 0; // read 2 bytes
           Int16 iLvle = 0; // read 2 bytes
           Int16 iMax = 0; // read 1 byte
           Int16 addLeaf = 126;
           Int16 addLeafChk = 32;

           iLvlc = p_binRead.ReadInt16();
           iLvle = p_binRead.ReadInt16();
           iMax = p_binRead.ReadByte();
           if (iLvlc > 0 && iLvlc <= addLeaf && iLvle == addLeaf && iMax == addLeafChk)
               blnRet = true;
           return blnRet;
       }
       #endregion ValidateNBT

        #region ProcessImageChunk
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessImageChunk(object p_objParam)
        {
            // Runs the same per-position tests as ProcessChunk for the whole-file scan, with three
            // differences. The bound is m_lFileSize rather than a threadParam range. The block
            // signature uses the absolute block start, with no m_lngStart subtracted. The
            // data-block check is gated on index+16 < Length.
            ProcessChnkParams objChnkParms = (ProcessChnkParams)p_objParam;
            byte[] bytes = objChnkParms.m_byTmpBuffer;
            int iStart = objChnkParms.m_iStart;
            int iIncreament = objChnkParms.m_iIncreament;
            long bufferFileOffset = objChnkParms.m_lBufFileOff;

            BTreeIndexLeafNodeBase objNode = null;
            long tmpBTree = 0;
            long tmpByteOffset = 0;
            uint sizeVal = 0;
            int index;
            long getId;

            ushort wSig;
            MemoryStream memStreamTmp = null;
            BinaryReader brTmp = null;
            const short PAGETRAILERSIZE = 24;
            const short ENCRYPTEDPAGESIZE = 496;
            MemoryStream pageStreamTmp = null;
            BinaryReader brPageRead = null;
            byte[] bytPgData = null;
            #region block
            try
            {
                memStreamTmp = new MemoryStream(bytes);
                brTmp = new BinaryReader(memStreamTmp);
                #region for loop
                index = iStart;
                // Stops within two bytes of the file end, or when fewer than two buffer bytes
                // remain.
                while (index < bytes.Length - 1 && bufferFileOffset + index < this.m_lFileSize - 2)
                {
                    #region try
                    try
                    {

                        memStreamTmp.Position = index;
                        wSig = brTmp.ReadUInt16();  //Read the second 2 bytes for signature
                        getId = bufferFileOffset + index;   //Get the Value of file offset.


                        if (m_bBytesDeleted)
                        {
                            //Added for deleted emails case.
                            if (wSig >= 0x000c && wSig <= 8192)    // we are checking for size value range
                            {
                                long Id = 0;
                                BTreeIndexLeafNodeBase objNodeTmp = null;
                                byte[] bytTmp = null;
                                long prev;
                                if (memStreamTmp.Position + PAGETRAILERSIZE < memStreamTmp.Length)
                                {
                                    prev = memStreamTmp.Position;
                                    memStreamTmp.Position -= 2;
                                    bytTmp = brTmp.ReadBytes(PAGETRAILERSIZE);
                                    memStreamTmp.Position = prev;
                                }
                                else if (getId + PAGETRAILERSIZE < fileSize)
                                {
                                    getBuffer(getId, PAGETRAILERSIZE, out bytTmp);
                                }

                                if (getIndexLeafNodeFromPgTrailer(getId, bytTmp, out Id, out objNodeTmp))
                                {
                                    AddToIndexDict(Id, objNodeTmp);
                                }
                            }//if
                        }// if(m_bBytesDeleted)

                        switch (wSig)
                        {
                            case 33153: //0x8181 )
                                {
                                    if (getId < m_lFileSize)
                                    {
                                        if (index < 4096 && getId > ENCRYPTEDPAGESIZE)
                                        {
                                            //read byte stream including v boundary
                                            if (getStreamOnBufBoundary(getId, ENCRYPTEDPAGESIZE, out pageStreamTmp, out brPageRead, out bytPgData))
                                            {
                                                validateNBTreePage(ref brPageRead, getId);
                                                pageStreamTmp.Close();
                                                brPageRead.Close();

                                                pageStreamTmp = null;
                                                brPageRead = null;
                                                bytPgData = null;
                                            }
                                        }
                                        else
                                            validateNBTreePage(ref brTmp, getId);
                                    }
                                    break;
                                }
                        }


                        // Unlike ProcessChunk, this tests index directly, so it does not depend on
                        // the Position that validateNBTreePage left. index+16 < Length covers the
                        // reads from index to index+15.
                        if (index + 16 < brTmp.BaseStream.Length)
                        {
                            brTmp.BaseStream.Position = index + 8;

                            #region //try block
                            try
                            {
                                UInt16 wSignVal = 0;
                                tmpByteOffset = brTmp.BaseStream.Position;
                                tmpBTree = brTmp.ReadInt64(); //Node Id

                                brTmp.BaseStream.Position = tmpByteOffset - 8;
                                UInt16 wSizeVal = brTmp.ReadUInt16();   //0-1
                                sizeVal = (uint)calAllocatedBlockSize(wSizeVal, 24, 512);

                                // To ignore any block of garbage values
                                if (wSizeVal <= 65512)
                                {
                                    wSignVal = brTmp.ReadUInt16();   //1 -2 

                                    // The block start is absolute here, whereas ProcessChunk
                                    // subtracts m_lngStart before computing the signature.
                                    if (wSizeVal > 0 && tmpBTree > 0 && ComputeBlkSig(getId + 24 - sizeVal, tmpBTree) == wSignVal)
                                    {
                                        brTmp.BaseStream.Position += 4; // skip 4 bytes
                                        long tmpOffsetVal = brTmp.ReadInt64(); //offset  
                                        if (tmpOffsetVal > 0)
                                        {
                                            objNode = new BTreeIndexLeafNodeBase();
                                            objNode.Offset = getId + 24 - sizeVal;
                                            // The size in the trailer is the block's data size,
                                            // whether the data is deflated or not.
                                            objNode.Size = wSizeVal;
                                            lock (m_uniqueBBTList)
                                            {
                                                if (!m_uniqueBBTList.ContainsKey(tmpOffsetVal))
                                                    m_uniqueBBTList.Add(tmpOffsetVal, objNode);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.Error("Error while checking data blocks..!!");
                                m_objLogFile.Error(ex.Message);
                                m_objLogFile.Error(ex.StackTrace);
                            }
                            #endregion
                        }

                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + index);
                        m_objLogFile.Error(ex.Message);
                        m_objLogFile.Error(ex.StackTrace);
                    }
                    #endregion //try


                    index += iIncreament;

                }//End of //for loop  index for buffer...                  
                #endregion for loop
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                if (null != objChnkParms.m_objDone)
                    objChnkParms.m_objDone.Set();

                if (null != brTmp)
                {
                    brTmp.Close();
                    brTmp = null;
                }

                if (null != memStreamTmp)
                {
                    memStreamTmp.Close();
                    memStreamTmp = null;
                }
            }
            #endregion block
        }
        #endregion ProcessImageChunk

        #region getImageMarkers
        /// <summary>
        /// Whole-file variant: scans 0..m_lFileSize in 10 MB buffers through ProcessImageChunk,
        /// with the same two-buffer reuse as the ranged overload. It reads with a null stream and
        /// uses no 16-byte alignment and no completion event. A stop returns without waiting for
        /// queued workers; exceptions are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread()
        {
            short percentageCompleted = 0;
            int iBufferSize = 1024 * 1024 * 10;                    // Scan the Stream for data in chunks of 10MB;
            #region try for searchObjectMarker
            try
            {
                byte[] bytes;
                int iStart = 0;
                int iIncreament = 1;
                ProcessChnkParams chnkObj = null;
                List<ManualResetEvent> resetEvents = new List<ManualResetEvent>();
                ProcessChnkParams tmpchnkObj;
                List<ProcessChnkParams> lstChnkObj = new List<ProcessChnkParams>();
                ManualResetEvent doneEvent = null;
                int THREAD_COUNT = 2;

                long bufferFileOffset = 0;
                // Work happens only while bufferFileOffset is below m_lFileSize; reaching the end
                // breaks out of the loop.
                while (bufferFileOffset <= this.m_lFileSize)
                {
                    if (bufferFileOffset < this.m_lFileSize)
                    {

                        // Example: a 25 MB file is read as buffers of 10, 10 and 5 MB.
                        if ((bufferFileOffset + iBufferSize) > this.m_lFileSize)   // We are reaching the bottom of the file!
                            iBufferSize = (int)(this.m_lFileSize - bufferFileOffset);    // Adjust the Size of the Remaining File Buffer


                        if (m_StopFlag) //user has stopped processing
                        {                           
                            return;
                        }
                        #region LOp
                        if (resetEvents.Count < THREAD_COUNT)//Create the Threads..
                        {
                            getScanBuffer(null, bufferFileOffset, iBufferSize, out bytes);
                            
                            // This scan always starts at 0, so its first buffer always sets the
                            // mode for every later buffer.
                            if (0x00 == bufferFileOffset)
                            {
                                if (IsByteDeletionCase2013(bytes))
                                {
                                    //Byte Deletion Scenario.
                                        iStart = 0;
                                        iIncreament = 1;
                                        m_bBytesDeleted = true;
                                }
                                else
                                {
                                    iStart = 8;
                                    iIncreament = 16;
                                }
                            }
                            doneEvent = new ManualResetEvent(false);                         
                            chnkObj = new ProcessChnkParams(bytes, iStart, iIncreament, bufferFileOffset, doneEvent);
                            resetEvents.Add(doneEvent);
                            lstChnkObj.Add(chnkObj);

                            ThreadPool.QueueUserWorkItem(ProcessImageChunk, chnkObj);
                        }
                        else
                        {
                            int iIndex = WaitHandle.WaitAny(resetEvents.ToArray());
                            doneEvent = resetEvents[iIndex];
                            doneEvent.Reset();
                            tmpchnkObj = lstChnkObj[iIndex];
                            tmpchnkObj.m_objDone = doneEvent;
                            Array.Clear(tmpchnkObj.m_byTmpBuffer, 0, tmpchnkObj.m_byTmpBuffer.Length);
                            getDataBuffer(null, bufferFileOffset, iBufferSize, ref tmpchnkObj.m_byTmpBuffer);
                            bytes = tmpchnkObj.m_byTmpBuffer;
                            
                            tmpchnkObj.m_iStart = iStart;
                            tmpchnkObj.m_lBufFileOff = bufferFileOffset;
                            ThreadPool.QueueUserWorkItem(ProcessImageChunk, tmpchnkObj);
                        }
                          #endregion
                        //Add the number of Bytes in the integer buffer
                        bufferFileOffset += bytes.Length;
                        // Drops only the local reference; the array lives on in its chunk object
                        // for reuse.
                        bytes = null;
                        percentageCompleted = (short)(bufferFileOffset * (10 / m_iNoOfThreads) / fileSize);

                        if (percentageCompleted > m_iPrevPercentage)
                        {
                            if(null != Progress2013)
                                Progress2013(percentageCompleted, m_iThreadBytesRead);
                            updateReaderPercentage(percentageCompleted);
                        }
                    }
                    else
                        break;
                }//End of  while ( BufferFileOffset <= m_lFileSize )                
                // Returns only after every queued chunk has signalled.
                WaitHandle.WaitAll(resetEvents.ToArray());
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            { 
            }
            #endregion
        }
        #endregion

        #region Remove Invalid Characters
        /// <summary>
        /// Rewrites a value for delimited text: line breaks become ';', carriage returns become
        /// spaces, both quote kinds become backticks and commas become ';'. Environment.NewLine is
        /// replaced first as a whole, so on Windows "a\r\nb" becomes "a;b" rather than "a ;b". A
        /// null value throws inside the try and is left null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void removeInvalidCharacters(ref string f_strTempValue)
        {
            try
            {
                if (f_strTempValue.Contains(Environment.NewLine))
                    f_strTempValue = f_strTempValue.Replace(Environment.NewLine, ";");
                if (f_strTempValue.Contains("\n"))
                    f_strTempValue = f_strTempValue.Replace("\n", ";");
                if (f_strTempValue.Contains("\r"))
                    f_strTempValue = f_strTempValue.Replace("\r", " ");
                if (f_strTempValue.Contains("\""))
                    f_strTempValue = f_strTempValue.Replace("\"", "`");
                if (f_strTempValue.Contains("'"))
                    f_strTempValue = f_strTempValue.Replace("'", "`");
                if (f_strTempValue.Contains(","))
                    f_strTempValue = f_strTempValue.Replace(",", ";");
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Applies the same replacements as removeInvalidCharacters. Before them, every character
        /// from Path.GetInvalidFileNameChars is mapped to '_'; after them, backslashes become
        /// backticks and the result is cut to 250 characters. Characters the platform's list holds
        /// are already '_' when the later steps run. Null or empty input returns unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void removeInvalidCharactersFromName(ref string f_strTempValue)
        {
            try
            {
                if(string.IsNullOrEmpty(f_strTempValue))
                    return;

                char invalidchar;
                char[] invalidFileChars = Path.GetInvalidFileNameChars();
                for (int iI = 0; iI < invalidFileChars.Length; iI++)
                {
                    invalidchar = invalidFileChars[iI];
                    f_strTempValue = f_strTempValue.Replace(invalidchar, '_');
                }


                if (f_strTempValue.Contains(Environment.NewLine))
                    f_strTempValue = f_strTempValue.Replace(Environment.NewLine, ";");
                if (f_strTempValue.Contains("\n"))
                    f_strTempValue = f_strTempValue.Replace("\n", ";");
                if (f_strTempValue.Contains("\r"))
                    f_strTempValue = f_strTempValue.Replace("\r", " ");
                if (f_strTempValue.Contains("\""))
                    f_strTempValue = f_strTempValue.Replace("\"", "`");
                if (f_strTempValue.Contains("'"))
                    f_strTempValue = f_strTempValue.Replace("'", "`");
                if (f_strTempValue.Contains(","))
                    f_strTempValue = f_strTempValue.Replace(",", ";");
                if (f_strTempValue.Contains("\\"))
                    f_strTempValue = f_strTempValue.Replace("\\", "`");
                // Limit the name length to avoid path limit issues.
                if (f_strTempValue.Length > 250)                   
                {
                    f_strTempValue = f_strTempValue.Substring(0, 250);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region readFolderObject
        /// <summary>
        /// Reads one folder's property block and adds a row to p_dTblFolders. The row has a "Folder
        /// ID" column plus one column per property with RefType 0x1F, 0x1E, 0x03 or 0x0B, named by
        /// its ItemType in lower-case hex. It returns false with no row when the block is missing,
        /// when neither it nor any child node reads, or when a property fails. Columns are added as
        /// new types appear, so earlier rows can lack later columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readFolderObject(ref BTreeDescLeafNode p_contactObj, ref DataTable p_dTblFolders)
        {
            // When system folders are skipped, children of IPM_SUBTREE_ID are moved under
            // ROOT_FOLDER_ID; the change goes through ref, so the caller's node keeps it.
            if (m_objScanParams.m_bSkipSystemFolders)
            {
                if (p_contactObj.ParentID == IPM_SUBTREE_ID)
                    p_contactObj.ParentID = ROOT_FOLDER_ID;
            }

            MessageItem objEmail = new MessageItem();
            BTreeIndexLeafNodeBase treeNode;
            MessageItem.listdata listdata;
            byte[] bytMessageData = new byte[0];
            byte[] bytMessageSubData = new byte[0];
            int readOffset = 0;
            int readLen = 0;
            long localValue;
            long listVal;
            bool blnRet = false;
            object f_oMeesage = new object();

            // Bit 0 is cleared before the lookup, e.g. 0x21 becomes 0x20.
            localValue = p_contactObj.DescID & 0XFFFFFFFE;
            listVal = p_contactObj.ListID & 0XFFFFFFFE;


            if (1 == m_iScanType)
                FindRecord(p_contactObj.DescID, 0);

            // The node must exist and lie fully inside the file; e.g. Offset 0x1000 with Size
            // 0x200 needs a fileSize of at least 0x1200.
            if (localValue > 0 && TryGetValue(localValue, out treeNode) && treeNode.Offset + treeNode.Size <= fileSize)
            {
                BTreeIndexLeafNode descBlock = new BTreeIndexLeafNode(treeNode, localValue);

                if (!readDescBlock_Buffered(ref readOffset, ref readLen, ref descBlock, ref objEmail) || null == objEmail.DataItems)
                {
                    // Fallback: the child nodes are tried from last to first, each with a new
                    // MessageItem and readOffset/readLen of -1. The first one that reads ends the
                    // search; if none reads, the method returns false.
                    BTreeIndexLeafNode tmpTreeNode = null;
                    bool bBitFound = false;
                    int iItemCount = null != treeNode.ChildNodes ? treeNode.ChildNodes.Count : 0;
                    while (!bBitFound && iItemCount > 0)
                    {
                        tmpTreeNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)treeNode.ChildNodes[--iItemCount], localValue);
                        readOffset = -1;
                        readLen = -1;
                        objEmail = new MessageItem();

                        if (null != tmpTreeNode && readDescBlock_Buffered(ref readOffset, ref readLen, ref tmpTreeNode, ref objEmail))
                        {
                            bBitFound = true;
                        }
                    }
                    if (!bBitFound)
                        return false;
                }
            }
            else
                return false;

            //Folders alone.
            string strFieldName = string.Empty;
            bool blnMailListItem = false;
            string strDataCols = string.Empty;

            // The row is built before the system-folder check, so a row may be built and then
            // dropped.
            DataRow dRow = p_dTblFolders.NewRow();
            strDataCols = "Folder ID";
            if (!p_dTblFolders.Columns.Contains(strDataCols))
                p_dTblFolders.Columns.Add(strDataCols, typeof(string));
            if (p_dTblFolders.Columns.Contains(strDataCols))
                dRow[strDataCols] = p_contactObj.Id.ToString();
            try
            {

                foreach (MessageItem.listdata listRead in objEmail.DataItems)
                {
                    listdata = listRead;
                    strFieldName = string.Empty;
                    blnMailListItem = false;
                    if (((listdata.RefType == 0x001F) || (listdata.RefType == 0x001E) || (listdata.RefType == 0x0003) || (listdata.RefType == 0x000B)))
                    {
                        getItemValue(ref objEmail, ref listdata, ref f_oMeesage);
                        strFieldName = (string)f_oMeesage;
                        blnMailListItem = true;

                    }
                    if (blnMailListItem == true)
                    {
                        // Column names come from ItemType in lower-case hex, e.g. 0x3001 gives
                        // "3001"; that is the only column whose value goes through
                        // removeInvalidCharactersFromName.
                        strDataCols = listdata.ItemType.ToString("x");
                        if (!p_dTblFolders.Columns.Contains(strDataCols))
                            p_dTblFolders.Columns.Add(strDataCols, typeof(string));
                        if (!string.IsNullOrEmpty(strDataCols))
                        {
                            if (("3001" == strDataCols))
                            {
                                removeInvalidCharactersFromName(ref strFieldName);

                            }   
                        }
                        if (p_dTblFolders.Columns.Contains(strDataCols))
                            dRow[strDataCols] = strFieldName;
                    }
                }

            }
            catch (Exception)
            {
                // Any failure while reading properties discards the row.
                blnRet = false;
                return blnRet;
            }
            // With skipping on, a row whose id IsSysFolder matches is not added, yet the method
            // still returns true.
            if (m_objScanParams.m_bSkipSystemFolders)
            {
                if (!(IsSysFolder(p_contactObj.Id.ToString())))
                    p_dTblFolders.Rows.Add(dRow);
            }
            else
                p_dTblFolders.Rows.Add(dRow);
            blnRet = true;
            return blnRet;
        }
        #endregion
    }
}
