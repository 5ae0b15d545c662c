/*
 * Finds block and index structures in a raw 64-bit store file by scanning its bytes and by walking
 * its index B-tree. Two scan drivers read the file in chunks and keep at most two chunks in flight
 * on the thread pool. Each chunk worker tests every candidate position for three kinds of
 * structure: a page trailer, a 0x8181 marker, and a data-block trailer whose signature matches.
 * Hits go into dictionaries that the workers share, and every write to m_uniqueBBTList is made
 * under a lock. The chunk at file offset 0 sets m_bBytesDeleted and the scan stride before any
 * later chunk is queued. SearchRecordInNode walks index pages down from a root reference until it
 * finds a leaf to load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// This class contains all the method to process 64 bit pst
    /// </summary>
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Method to check index leaf node inside page trailer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getIndexLeafNodeFromPgTrailer(long p_PgTrailerSzOff, byte[] bytArrPgTrailer, out long p_lngId, out BTreeIndexLeafNodeBase p_nodeToRet)
        {
            // Reads a 16-byte candidate trailer. It takes a 2-byte length cb at offset 0 and an
            // 8-byte id at offset 8. When both pass the checks it builds a node whose offset steps
            // back from the trailer's end. It returns false on a null or short array, on any
            // failed check, on a non-positive offset, or on any exception, which is swallowed.
            // Callers should use p_nodeToRet only when the result is true, because p_lngId may
            // still hold a value that was read and then rejected.
            bool m_rVal = false;
            p_nodeToRet = null;
            p_lngId = 0;
            // Both the minimum accepted array length and the amount added to the trailer offset to
            // reach the trailer's end.
            short sngPgTrailer = 16; // ptyp + ptypRef + cmp + padding + trailer(union)
            try
            {
                if (bytArrPgTrailer != null && bytArrPgTrailer.Length >= sngPgTrailer)
                {
                    // Only lengths from 12 through 8192 inclusive are accepted. Any other value is
                    // rejected before the id is read.
                    ushort shortMin = 12;
                    ushort shortMax = 8192;
                    var m_streamPgTrailer = new MemoryStream(bytArrPgTrailer);
                    BinaryReader m_binReadPgTrailer = new BinaryReader(m_streamPgTrailer);

                    ushort cb = m_binReadPgTrailer.ReadUInt16();
                    if (cb >= shortMin && cb <= shortMax)
                    {
                        // Skips bytes 2 through 7, so the id is read from bytes 8 through 15 of
                        // the array.
                        m_streamPgTrailer.Position += 6;// put the position on cmp(padding)
                        p_lngId = m_binReadPgTrailer.ReadInt64();

                        // The mask covers bits 56 to 62. Bit 63 is not in the mask, but an id with
                        // the sign bit set is negative and fails the ">= 4" test below.
                        long m_validate = 0x7F00000000000000 & p_lngId;// check for validity: bit 63, bit 57-62 should be clear

                        // The id must be at least 4, even, and have zero in every masked bit. For
                        // example, 0x1A fails because it is odd, and 0x0100000000000004 fails
                        // because bit 56 is set.
                        if ((p_lngId >= 0x00000004 && p_lngId % 2 == 0)// TREE BID: "4" is the smallest valid BID value
                            && ((long)m_validate == 0))// TREE BID check, bit 57 - 63 should be clear
                        {
                            p_nodeToRet = new BTreeIndexLeafNodeBase();
                            p_nodeToRet.Size = (ushort)cb;

                            // The trailer ends at p_PgTrailerSzOff + 16, and the node starts that
                            // many bytes before the end as given by calAllocatedBlockSize. For
                            // example, if that call returns 128 for a trailer at 0x10070, the node
                            // offset is 0x10070 + 16 - 128 = 0x10000.
                            p_nodeToRet.Offset = (p_PgTrailerSzOff + sngPgTrailer) - calAllocatedBlockSize(cb, sngPgTrailer, 64);//Index b-tree node offset start from actual data length start
                            // A trailer that sits too close to the start of the file gives a zero
                            // or negative offset. Such a node is still returned through
                            // p_nodeToRet, but the method reports false.
                            if (p_nodeToRet.Offset > 0) m_rVal = true;
                        }
                    }
                }
            }
            catch (Exception ex) { }

            return m_rVal;
        }

        /// <summary>
        /// This method is to get Correct Offset for individual O by reading first byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getCorrectOffset64Bit()
        {
            // Looks for a page marker in the first 256000 bytes and records how far it sits from
            // the expected position in m_lngOffsetDiff. It returns true at once when the marker is
            // at the expected place, and then leaves m_lngOffsetDiff unchanged.
            byte[] m_buffer;
            // The position where the marker is expected when no correction is needed.
            long m_lngIndexBTreeNodeOffset = 0x45F0;
            uint cbPtypBBT = 0;
            ulong ulID;

            Stream m_streamBuffer = null;
            BinaryReader m_binBuffer = null;
            try
            {
                if (null != m_BinaryReader)
                {
                    m_BinaryReader.BaseStream.Position = 0;
                    // Rewinds the shared reader to the start of the file. Afterwards that reader
                    // is left at the end of the bytes just read. A file shorter than 256000 bytes
                    // gives a shorter buffer.
                    m_buffer = m_BinaryReader.ReadBytes(256000);
                }
                else
                {
                    getBuffer(0, 256000, out m_buffer);
                }
                //create a memory stream of first 256kb
                m_streamBuffer = new MemoryStream(m_buffer);
                m_binBuffer = new BinaryReader(m_streamBuffer);
                // If the buffer ends before 0x45F0 + 4, this read throws, and the catch block
                // returns false.
                m_streamBuffer.Seek(m_lngIndexBTreeNodeOffset, SeekOrigin.Begin);
                cbPtypBBT = m_binBuffer.ReadUInt32();
                if (cbPtypBBT == (uint)0x00008484)
                {
                    return true;
                }
                //Find out corrected offset
                for (int m_iOffset = 0; m_iOffset < m_streamBuffer.Length - 16; m_iOffset++)
                {
                    // The loop stops 16 bytes before the end, so the 4-byte marker, the 4 skipped
                    // bytes and the 8-byte id always fit in the buffer. Every byte offset is
                    // tried, not only aligned ones.
                    m_streamBuffer.Seek(m_iOffset, SeekOrigin.Begin);
                    cbPtypBBT = m_binBuffer.ReadUInt32();
                    if (cbPtypBBT == 0x00008484)
                    {
                        // The id checked below sits 8 bytes after the start of the marker.
                        m_streamBuffer.Seek(4, SeekOrigin.Current); //move 4 bytes forward
                        ulID = (ulong)m_binBuffer.ReadUInt64();
                        //if the current offset is less than IndexBTreeRootNodeOffset
                        //then minus the current offset againt the index offset to calculate 
                        //the offset difference
                        if (m_iOffset < m_lngIndexBTreeNodeOffset && ulID == 0x0000000000004400)
                        {
                            // The difference is negative when the marker sits before the expected
                            // position. For example, a match at 0x4500 gives 0x4500 - 0x45F0 =
                            // -240.
                            m_lngOffsetDiff = (m_iOffset - m_lngIndexBTreeNodeOffset);

                            break;
                        }//if the current offset is greater than IndexBTreeRootNodeOffset
                        else if (m_iOffset > m_lngIndexBTreeNodeOffset && ulID == 0x0000000000004400)
                        {
                            // The difference is positive when the marker sits after the expected
                            // position. For example, a match at 0x46F0 gives +256. A match exactly
                            // at 0x45F0 falls into neither branch, so the scan goes on.
                            m_lngOffsetDiff = (m_iOffset - m_lngIndexBTreeNodeOffset);

                            break;
                        }
                    }
                }
                // After a break, cbPtypBBT still holds the marker, so the method returns true.
                // When the loop ends without a break, the result depends only on the last 4 bytes
                // read.
                if (cbPtypBBT == 0x00008484) return true;
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Fatal(m_objException.Message);
                m_objLogFile.Fatal(m_objException.StackTrace);
                // Any read or seek failure is logged as fatal and reported as false, so the caller
                // cannot tell it apart from "marker not found".
                return false;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread(object param)
        {
            // Drives a ranged scan. It reads chunks with the thread's own stream and hands each
            // one to ProcessChunk. The thread-local range is checked before any reading starts,
            // and the method returns quietly when the range is impossible or the buffer size is
            // zero.
            threadParam m_thParam = (threadParam)param;
            //to assert the function parameters
            if (m_thParam.startPos < 0 || m_thParam.startPos > fileSize || m_thParam.startPos > m_thParam.endPos ||
                m_thParam.endPos > fileSize || m_thParam.iBufferSize == 0) return;

            short CurPercentage = 0;
            // This size can shrink for the last chunk, so later loop passes see the reduced value.
            int iScanBufferSize = m_thParam.iBufferSize;

            try
            {
                byte[] m_bytArrScanBuf = null;

                int m_iStart = 0;
                // The stride is settled only when the chunk at offset 0 is read. Every chunk
                // queued with new parameters after that uses the same value.
                int m_iIncreament = 1;
                long m_lngBufFileOffset = 0;
                ProcessChnkParams m_objProcessChnkParams = null;
                List<ManualResetEvent> m_objManualEvntList = new List<ManualResetEvent>();
                ProcessChnkParams m_objProcessChnkParamstmp;
                List<ProcessChnkParams> m_objPrcChnkParmList = new List<ProcessChnkParams>();
                ManualResetEvent m_objManualEvnt = null;
                // The number of chunk slots that can be queued before the loop must wait for one
                // of them to finish.
                int m_iAvailableProcessors = 2;
                // A chunk reaching endPos makes the next pass compute a size of zero or less,
                // which leaves through the break below.
                while (m_lngBufFileOffset <= m_thParam.endPos)
                {
                    // An offset of 0x1003, for example, has a remainder of 3 and moves forward by
                    // 13 to 0x1010.
                    if (0 != m_lngBufFileOffset % 16)
                    {
                        // Rounds later chunk starts onto the 16-byte grid that the stride-16 scan
                        // relies on. An offset already aligned is kept.
                        long modifiedOffeset = m_lngBufFileOffset % 16;
                        m_lngBufFileOffset += (16 - modifiedOffeset);
                    }
                    // Trims the last chunk to end at endPos. ProcessChunk also stops two bytes
                    // before endPos.
                    if (m_lngBufFileOffset + iScanBufferSize > m_thParam.endPos)
                    {
                        // The cast is safe here because the difference is smaller than the
                        // previous buffer size, which was itself an int.
                        iScanBufferSize = (int)(m_thParam.endPos - m_lngBufFileOffset);
                        if (iScanBufferSize <= 0)
                            break;

                    }

                    // A stop request signals the waiter and returns. The finally block still runs,
                    // so doneEvent is set once more and the stream is closed.
                    if (m_StopFlag)//"m_StopFlag" flag is to stop the read operation when user want to stop
                    {
                        if (null != m_thParam.doneEvent) m_thParam.doneEvent.Set();
                        return;
                    }

                    // The first two chunks each get a new event, a new parameter object and a new
                    // buffer. From the third chunk on, a finished slot is reused.
                    if (m_objManualEvntList.Count < m_iAvailableProcessors)
                    {
                        //Scan the buffer for required data identification
                        getScanBuffer(m_thParam.fstream, m_lngBufFileOffset, iScanBufferSize, out m_bytArrScanBuf);
                        // Only the chunk at file offset 0 decides the mode. If
                        // IsByteDeletionCase64bit reports true, every byte is scanned (stride 1)
                        // and the page-trailer check in ProcessChunk is switched on through
                        // m_bBytesDeleted. Otherwise only 16-byte-aligned positions are scanned.
                        if (m_lngBufFileOffset == 0)
                        {
                            if (IsByteDeletionCase64bit(m_bytArrScanBuf))
                            {
                                m_iStart = 0;
                                m_iIncreament = 1;
                                m_bBytesDeleted = true;
                            }
                            else
                            {
                                m_iStart = 0;
                                m_iIncreament = 16;
                            }
                        }
                        //process the buffer
                        m_objManualEvnt = new ManualResetEvent(false);
                        // The event list and the parameter list are filled in the same order, so
                        // an index returned by WaitAny points to the matching parameters.
                        m_objProcessChnkParams = new ProcessChnkParams(m_thParam, m_bytArrScanBuf, m_iStart, m_iIncreament, m_lngBufFileOffset, m_objManualEvnt);
                        m_objManualEvntList.Add(m_objManualEvnt);
                        m_objPrcChnkParmList.Add(m_objProcessChnkParams);
                        // The chunk runs on the thread pool, and the loop goes on reading the next
                        // chunk at the same time.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessChunk), m_objProcessChnkParams);
                    }
                    else
                    {
                        // Blocks until one of the two in-flight chunks sets its event. For
                        // example, chunk 3 waits here and then reuses whichever slot, 1 or 2,
                        // finished first.
                        int index = WaitHandle.WaitAny(m_objManualEvntList.ToArray());
                        m_objManualEvnt = m_objManualEvntList[index];
                        // The event must be reset before it is queued again. Otherwise the next
                        // WaitAny would return at once for a chunk that is still running.
                        m_objManualEvnt.Reset();
                        m_objProcessChnkParamstmp = m_objPrcChnkParmList[index];
                        m_objProcessChnkParamstmp.m_objDone = m_objManualEvnt;
                        // Clears the finished chunk's buffer and refills it in place, so each slot
                        // keeps using one array. The stride stored in the slot is not changed
                        // here.
                        Array.Clear(m_objProcessChnkParamstmp.m_byTmpBuffer, 0, m_objProcessChnkParamstmp.m_byTmpBuffer.Length);
                        getDataBuffer(m_thParam.fstream, m_lngBufFileOffset, iScanBufferSize, ref m_objProcessChnkParamstmp.m_byTmpBuffer);
                        m_bytArrScanBuf = m_objProcessChnkParamstmp.m_byTmpBuffer;
                        // The start index and the file offset are the only parameters refreshed
                        // when a slot is reused.
                        m_objProcessChnkParamstmp.m_iStart = m_iStart;
                        m_objProcessChnkParamstmp.m_lBufFileOff = m_lngBufFileOffset;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessChunk), m_objProcessChnkParamstmp);
                    }
                    // Advances by the length of the buffer just queued. That length can differ
                    // from iScanBufferSize if the read returned fewer bytes.
                    m_lngBufFileOffset += m_bytArrScanBuf.Length;
                    // The integer factor 10 / m_iNoOfThreads caps each thread's share of the
                    // progress. For example, with 2 threads the factor is 5, so reaching
                    // 400,000,000 bytes of a 1,000,000,000-byte file gives 400,000,000 * 5 /
                    // 1,000,000,000 = 2.
                    CurPercentage = (short)(((m_lngBufFileOffset) * (10 / m_iNoOfThreads)) / fileSize);
                    if (CurPercentage > m_iPrevPercentage)
                    {
                        // A full collection is forced only when the reported percentage rises, not
                        // once per chunk.
                        GC.Collect();
                        {
                            if (null != Progress64Bit) Progress64Bit(CurPercentage, m_iThreadBytesRead);
                            updateReaderPercentage(CurPercentage);
                        }
                    }

                }
                // Waits for the last two in-flight chunks, so every hit is recorded before
                // doneEvent is set in the finally block.
                WaitHandle.WaitAll(m_objManualEvntList.ToArray());
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Fatal(m_objException.Message);
                m_objLogFile.Fatal(m_objException.StackTrace);
            }
            finally
            {
                // Runs on the normal path, on an error and on a stop request. The thread's stream
                // is closed here after all chunks have finished with it.
                if (null != m_thParam.doneEvent) m_thParam.doneEvent.Set();
                if (null != m_thParam.fstream)
                {
                    m_thParam.fstream.Close();
                    m_thParam.fstream = null;
                }
            }
        }

        /// <summary>
        /// This method is check for the Valid Node present in the Given offset
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool ValidateNode(BTreeIndexLeafNodeBase p_objNode, long p_lngId)
        {
            // Re-reads a candidate node from the file and accepts it only if its last 8 bytes
            // equal the expected id. It returns false on bad input, on a failed read, or on an
            // exception, which is logged.
            bool m_bIsValid = false;
            // Rejects a missing node, an offset that is zero or negative or beyond m_lFileSize,
            // and a zero size, before anything is read.
            if (p_objNode == null || p_objNode.Offset > m_lFileSize || p_objNode.Offset <= 0 || p_objNode.Size <= 0)
                return m_bIsValid;

            MemoryStream m_objMemStrmOSTFile = null;
            BinaryReader m_binreadOSTFile = null;
            byte[] m_bytarrScanBuf = null;

            ulong m_uiId = 0;

            // Set to the node's allocated size, so the read covers the node's trailing bytes where
            // the id is stored.
            int iScanBuffer = 0;
            try
            {
                //Increase the scan buffer by 16 bytes
                //to make sure to scan the footer bytes for 
                //even the last Node in the file
                iScanBuffer = (int)calAllocatedBlockSize(p_objNode.Size, 16, 64);// 16 is the footer size

                //Move to the Offset which we have scanned and check whether the BLOCK
                //ID is present in that position or not.
                if (getScanBuffer(null, p_objNode.Offset, iScanBuffer, out m_bytarrScanBuf))
                {
                    // getScanBuffer is called with a null stream. This differs from the chunk
                    // scan, which reads through the thread's own stream.
                    m_objMemStrmOSTFile = new MemoryStream(m_bytarrScanBuf);
                    m_binreadOSTFile = new BinaryReader(m_objMemStrmOSTFile);

                    //Forward padding & CRC before dword BID
                    m_objMemStrmOSTFile.Position = m_bytarrScanBuf.Length - 8;
                    // Reads the last 8 bytes of the allocation. For example, if the allocation is
                    // 128 bytes, the id is taken from bytes 120 through 127.
                    m_uiId = m_binreadOSTFile.ReadUInt64();
                    // The signed id is compared as unsigned, so the comparison is bit for bit.
                    if (m_uiId == (ulong)p_lngId)
                        m_bIsValid = true;
                }
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Error(m_objException.Message);
                m_objLogFile.Error(m_objException.StackTrace);
            }
            finally
            {
                if (null != m_binreadOSTFile)
                {
                    m_binreadOSTFile.Close();
                    m_binreadOSTFile = null;
                }
                if (null != m_objMemStrmOSTFile)
                {
                    m_objMemStrmOSTFile.Close();
                    m_objMemStrmOSTFile = null;
                }
            }
            return m_bIsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessChunk(Object p_objParam)
        {
            // Scans one chunk from the ranged scan. At each position it tests for a page trailer,
            // the 0x8181 marker, and a data-block trailer whose stored signature matches
            // ComputeBlkSig. It signals m_objDone when it finishes, and the producer then reuses
            // the slot.
            ProcessChnkParams m_objProcessChnkParams = (ProcessChnkParams)p_objParam;
            threadParam m_thParam = m_objProcessChnkParams.m_thParamObj;
            byte[] m_bytArrScanBuf = m_objProcessChnkParams.m_byTmpBuffer;
            int iStart = m_objProcessChnkParams.m_iStart;
            int iIncreament = m_objProcessChnkParams.m_iIncreament;
            // The chunk's absolute file offset. Adding the loop index to it gives positionTocast,
            // the file position passed to every check.
            long m_lngBufFileOffset = m_objProcessChnkParams.m_lBufFileOff;

            MemoryStream m_strmReadBuf = null;
            BinaryReader m_binRead = null;
            MemoryStream m_memStream = null;
            BinaryReader m_binReader = null;
            byte[] m_bytBuf = null;
            BTreeIndexLeafNodeBase m_brLeafNode = null;
            long m_lngTestFindCheck = 0;
            uint cb = 0;
            int i = 0;
            long positionTocast = 0;
            ushort bn;
            // Sizes, in bytes, of the page trailer read for getIndexLeafNodeFromPgTrailer and of
            // the span given to getStreamOnBufBoundary.
            short pgtrailerSz = 16;// = 4 + 2 + 2 + 8 + 4;
            short IndxtrailerSz = 496;
            try
            {
                m_strmReadBuf = new MemoryStream(m_bytArrScanBuf);
                m_binRead = new BinaryReader(m_strmReadBuf);

                // Stops one byte before the buffer end, so a 2-byte read always fits. It also
                // stops two bytes before the thread's endPos, so neighbouring ranges do not both
                // scan the same last positions.
                for (i = iStart; i < m_bytArrScanBuf.Length - 1 && (m_lngBufFileOffset + i) < m_thParam.endPos - 2; i+= iIncreament)
                {
                    try
                    {
                        m_strmReadBuf.Position = i;
                        // This one value is tested against the page-trailer range, the 0x8181
                        // marker and, after being re-read, the data-block range.
                        bn = m_binRead.ReadUInt16();
                        positionTocast = m_lngBufFileOffset + i;
                        #region Get Indx leaf node from all page trailer
                        // Only in byte-deletion mode is every position also treated as a possible
                        // page trailer.
                        if (m_bBytesDeleted && bn >= 12 && bn <= 8192)
                        {
                            long p_lngId = 0;
                            BTreeIndexLeafNodeBase p_nodeToRet = null;
                            byte[] bytArrPgTrailer = null;
                            // The check uses the position after the 2-byte read, so the 16 bytes
                            // taken from the buffer must end before the buffer ends.
                            if (m_strmReadBuf.Position + pgtrailerSz < m_strmReadBuf.Length)
                            {
                                long pos = m_strmReadBuf.Position;
                                // Steps back over the 2 bytes just read, so the 16-byte trailer
                                // starts at i. The saved position is restored afterwards.
                                m_strmReadBuf.Position -= 2;// get the fields from ptype(1), ptypRef(4), cmp(2) to read
                                bytArrPgTrailer = m_binRead.ReadBytes(pgtrailerSz);
                                m_strmReadBuf.Position = pos;
                            }
                            else
                            {
                                // Near the chunk's end the trailer is read straight from the file.
                                // If it would run past the file's end, bytArrPgTrailer stays null
                                // and the check below fails.
                                if (positionTocast + 16 < fileSize)
                                {
                                    //by default trailer size is 16 bytes
                                    getBuffer(positionTocast, pgtrailerSz, out bytArrPgTrailer);
                                }
                            }
                            // The same id can be found more than once. AddToIndexDict receives
                            // every hit.
                            if (getIndexLeafNodeFromPgTrailer(positionTocast, bytArrPgTrailer, out p_lngId, out p_nodeToRet))
                            {
                                AddToIndexDict(p_lngId, p_nodeToRet);
                            }
                        }
                        #endregion
                        // Only the 0x8181 marker is handled. Every other value goes straight on to
                        // the data-block check.
                        switch (bn)
                        {
                            case 0x8181:
                                if (positionTocast < m_thParam.endPos)
                                {
                                    // Matches in the first 512 bytes of a chunk, at file offsets
                                    // past 496, are validated through a separate reader. Every
                                    // other match uses the chunk's own reader.
                                    if (i < 512 && positionTocast > IndxtrailerSz)// check for the packet can read upto index indxtrailer
                                    {
                                        // The temporary stream and reader are closed only when
                                        // getStreamOnBufBoundary reports success.
                                        if (getStreamOnBufBoundary(positionTocast, IndxtrailerSz, out m_memStream, out m_binReader, out m_bytBuf))
                                        {
                                            //read from the indx page rec
                                            validateNBTreePage(ref m_binReader, positionTocast);
                                            m_memStream.Close();
                                            m_binReader.Close();
                                            m_memStream = null;
                                            m_binReader = null;
                                            m_bytBuf = null;
                                        }
                                    }
                                    else
                                        validateNBTreePage(ref m_binRead, positionTocast);
                                }
                                break;
                        }
                        // validateNBTreePage can move the shared reader, so the position is reset
                        // to i before the data-block check.
                        m_binRead.BaseStream.Position = i;
                        // Requires at least 19 bytes from i: the 16 bytes read below plus room
                        // past them.
                        if (m_binRead.BaseStream.Position + 18 < m_binRead.BaseStream.Length)
                        {
                            try
                            {
                                #region Check Data Block Here
                                // The candidate layout read here is cb at i, a 2-byte signature at
                                // i+2, 4 skipped bytes, and an 8-byte bid at i+8.
                                ushort MaxEntryCount = 0;
                                m_lngTestFindCheck = m_binRead.BaseStream.Position;
                                // The position is saved before each read and restored after it, so
                                // every offset below is measured from i.
                                bn = m_binRead.ReadUInt16();// cb
                                m_binRead.BaseStream.Position = m_lngTestFindCheck;// restore the pointer to avoid wrong preallocation of memory
                                m_binRead.BaseStream.Position += 8;
                                long bid = m_binRead.ReadInt64();
                                m_binRead.BaseStream.Position = m_lngTestFindCheck;// restore the pointer to avoid wrong preallocation of memory

                                // Block lengths from 1 through 0x1FF8 are accepted. Any other
                                // value skips this position.
                                if (bn > 0 && bn <= 0x1FF8)
                                {
                                    m_binRead.BaseStream.Position += 2;
                                    // Although named MaxEntryCount, this value is compared with
                                    // ComputeBlkSig below.
                                    MaxEntryCount = m_binRead.ReadUInt16();
                                    m_binRead.BaseStream.Position += 4;
                                    bid = m_binRead.ReadInt64();

                                    // The trailer is taken to end 16 bytes after positionTocast,
                                    // and the block starts that many bytes before the end as given
                                    // by calAllocatedBlockSize.
                                    cb = (uint)calAllocatedBlockSize((ushort) bn,16,64);//calculate allocated block size based on cb
                                    // ComputeBlkSig receives the block start minus m_lngStart and
                                    // the bid. A block is recorded only when the result equals the
                                    // stored 2-byte value and the bid is positive.
                                    if (bid > 0 && ComputeBlkSig(positionTocast + 16 - cb - m_lngStart, bid) == MaxEntryCount)
                                    {
                                        //If OST file is decrypted
                                        m_brLeafNode = new BTreeIndexLeafNodeBase();
                                        // For example, with positionTocast at 0x2070 and an
                                        // allocated size of 128, the block is recorded at 0x2070 +
                                        // 16 - 128 = 0x2000.
                                        m_brLeafNode.Offset = (positionTocast + 16 - cb);
                                        m_brLeafNode.Size = (ushort)bn;
                                        // Chunks run at the same time on the thread pool, so the
                                        // check and the insert are made under one lock. The first
                                        // node found for a bid is kept, and later duplicates are
                                        // ignored.
                                        lock (m_uniqueBBTList)
                                        {
                                            if (!m_uniqueBBTList.ContainsKey(bid))
                                                m_uniqueBBTList.Add(bid, m_brLeafNode);
                                        }
                                    }

                                }
                                m_brLeafNode = null;
                                bn = 0;
                                #endregion

                            }
                            catch (Exception m_objException)
                            {
                                m_objLogFile.Error("position : " + positionTocast);
                                m_objLogFile.Error("Error while checking data blocks..!!");

                                m_objLogFile.Error(m_objException.Message);
                                m_objLogFile.Error(m_objException.StackTrace);
                            }
                        }
                    }
                    catch (Exception m_objException)
                    {
                        // A failure at one position is logged with its index, and the scan goes on
                        // to the next position.
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + i);

                        m_objLogFile.Error(m_objException.Message);
                        m_objLogFile.Error(m_objException.StackTrace);
                    }
                }
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Error(m_objException.Message);
                m_objLogFile.Error(m_objException.StackTrace);
            }
            finally
            {
                // Signals the producer first. The producer may then clear and refill m_byTmpBuffer
                // for the next chunk.
                if (null != m_objProcessChnkParams.m_objDone) m_objProcessChnkParams.m_objDone.Set();
                if (null != m_binRead)
                {
                    m_binRead.Close();
                    m_binRead = null;
                }
                if (null != m_strmReadBuf)
                {
                    m_strmReadBuf.Close();
                    m_strmReadBuf = null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateECBlk(BinaryReader p_binRead)
        {
            // Checks three bytes at the reader's current position and advances the reader by those
            // three bytes. It returns false without reading when the reader is null or fewer than
            // 3 bytes remain.
            bool m_bIsValid = false;
            if (p_binRead == null || p_binRead.BaseStream.Position + 3 > p_binRead.BaseStream.Length)
                return m_bIsValid;
            byte m_btePtype = 0;
            byte m_btecRun = 0;
            byte m_bteCEnt = 0;

            //First reads 2 bytes
            m_btePtype = p_binRead.ReadByte();
            m_btecRun = p_binRead.ReadByte();

            //Reads 3rd byte
            m_bteCEnt = p_binRead.ReadByte();

            // For example, the bytes B5 08 05 pass. The bytes B5 03 05 fail because 3 is not one
            // of 2, 4, 8 or 16, and B5 08 21 fails because 33 is above 32.
            if (//ptype - always set to this value
                (0xB5 == m_btePtype) &&
                //cEntRun - 2, 4, 8, or 16
                (2 == m_btecRun || 4 == m_btecRun || 8 == m_btecRun || 16 == m_btecRun) &&
                //cEnt - 1+
                (m_bteCEnt > 0 && m_bteCEnt <= 32))
            {
                m_bIsValid = true;
            }
            return m_bIsValid;
        }

        /// <summary>
        /// This method contains logic to validate BBTENTRY based on size
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateBBT(BinaryReader p_binRead)
        {
            // Checks five bytes at the reader's current position and advances the reader by those
            // five bytes. It returns false without reading when the reader is null or fewer than 5
            // bytes remain.
            bool m_bIsValid = false;
            if (p_binRead == null || p_binRead.BaseStream.Position + 5 > p_binRead.BaseStream.Length)
                return m_bIsValid;

            Int16 m_i16BREFCB = 0;
            Int16 m_i16CREFEntMax = 0;
            Int16 m_i16CREFEnt = 0;

            //64/4k (m_i16BREFCB)
            Int16 m_i16BbtCbMax = ((4096 - 8 - 3 - 12) / 24);
            // With integer division, the maximum works out to (4096 - 23) / 24 = 4073 / 24 = 169.
            // The fixed entry size is 24.
            Int16 m_i16BCBR = (24);

            // The bytes are read as a 2-byte count, a 2-byte maximum and a 1-byte entry size, in
            // that order.
            m_i16BREFCB = p_binRead.ReadInt16();
            m_i16CREFEntMax = p_binRead.ReadInt16();
            m_i16CREFEnt = p_binRead.ReadByte();

            // The count must be from 1 through 169, the stored maximum must equal exactly 169, and
            // the entry size must equal exactly 24.
            if (m_i16BREFCB > 0 && m_i16BREFCB <= m_i16BbtCbMax &&
                m_i16CREFEntMax == m_i16BbtCbMax &&
                m_i16CREFEnt == m_i16BCBR)
                m_bIsValid = true;
            return m_bIsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessImageChunk(Object p_objParam)
        {
            // Does the same per-position checks as ProcessChunk for the whole-file scan. It takes
            // no thread parameters, so its bound is m_lFileSize rather than a thread's endPos.
            ProcessChnkParams m_objProcessChnkParams = (ProcessChnkParams)p_objParam;
            byte[] m_bytArrScanBuf = m_objProcessChnkParams.m_byTmpBuffer;
            int iStart = m_objProcessChnkParams.m_iStart;
            int iIncreament = m_objProcessChnkParams.m_iIncreament;
            long m_lngBufFileOffset = m_objProcessChnkParams.m_lBufFileOff;

            MemoryStream m_strmReadBuf = null;
            BinaryReader m_binRead = null;
            MemoryStream m_memStream = null;
            BinaryReader m_binReader = null;
            byte[] m_bytBuf = null;
            BTreeIndexLeafNodeBase m_brLeafNode = null;
            long m_lngTestFindCheck = 0;
            uint cb = 0;
            int i = 0;
            long positionTocast = 0;
            ushort bn;
            short pgtrailerSz = 16;//= 4 + 2 + 2 + 8 + 4;
            short IndxtrailerSz = 496;
            try
            {
                m_strmReadBuf = new MemoryStream(m_bytArrScanBuf);
                m_binRead = new BinaryReader(m_strmReadBuf);

                // Stops two bytes before the end of the file instead of at a thread's endPos.
                for (i = iStart; i < m_bytArrScanBuf.Length - 1 && (m_lngBufFileOffset + i) < m_lFileSize - 2; i += iIncreament)
                {
                    try
                    {
                        m_strmReadBuf.Position = i;
                        bn = m_binRead.ReadUInt16();
                        positionTocast = m_lngBufFileOffset + i;
                        #region check for all page trailer
                        // As in ProcessChunk, this check runs only when the first chunk switched
                        // on byte-deletion mode.
                        if (m_bBytesDeleted && bn >= 12 && bn <= 8192)
                        {
                            long p_lngId = 0;
                            BTreeIndexLeafNodeBase p_nodeToRet = null;
                            byte[] bytArrPgTrailer = null;
                            if (m_strmReadBuf.Position + pgtrailerSz < m_strmReadBuf.Length)
                            {
                                long pos = m_strmReadBuf.Position;
                                m_strmReadBuf.Position -= 2;// get the fields from ptype(1), ptypRef(4), cmp(2) to read
                                bytArrPgTrailer = m_binRead.ReadBytes(pgtrailerSz);
                                m_strmReadBuf.Position = pos;
                            }
                            else
                            {
                                if (positionTocast + 16 < fileSize)
                                {
                                    //by default trailer size is 16 bytes
                                    getBuffer(positionTocast,pgtrailerSz, out bytArrPgTrailer);
                                }
                            }
                            if (getIndexLeafNodeFromPgTrailer(positionTocast, bytArrPgTrailer, out p_lngId, out p_nodeToRet))
                            {
                                AddToIndexDict(p_lngId, p_nodeToRet);
                            }
                            
                            #endregion
                        }
                        // Only the 0x8181 marker is handled here. Any other value falls through to
                        // the data-block check.
                        switch (bn)
                        {
                            case 0x8181:
                                if (positionTocast < m_lFileSize)
                                {
                                    // Matches in the first 512 bytes of a chunk, at file offsets
                                    // past 496, go through a separate reader from
                                    // getStreamOnBufBoundary. Every other match uses the chunk
                                    // reader.
                                    if (i < 512 && positionTocast> IndxtrailerSz)// check for the packet can read upto index indxtrailer
                                    {
                                        if (getStreamOnBufBoundary(positionTocast, IndxtrailerSz, out m_memStream, out m_binReader, out m_bytBuf)) 
                                        {
                                            //read from the indx page rec
                                            validateNBTreePage(ref m_binReader, positionTocast);
                                            m_memStream.Close();
                                            m_binReader.Close();
                                            m_memStream = null;
                                            m_binReader = null;
                                            m_bytBuf = null;
                                        }
                                    }
                                    else
                                        validateNBTreePage(ref m_binRead, positionTocast);
                                }
                                break;
                        }
                        // There is no length check before the data-block reads. Near the buffer's
                        // end a short read throws, and the inner catch logs it before the loop
                        // moves on.
                        m_binRead.BaseStream.Position = i;
                        {
                            try
                            {
                                #region Check Data Block
                                ushort MaxEntryCount = 0;
                                m_lngTestFindCheck = m_binRead.BaseStream.Position;
                                bn = m_binRead.ReadUInt16();// cb
                                m_binRead.BaseStream.Position = m_lngTestFindCheck;// restore the pointer to avoid wrong preallocation of memory
                                m_binRead.BaseStream.Position += 8;
                                long bid = m_binRead.ReadInt64();
                                m_binRead.BaseStream.Position = m_lngTestFindCheck;// restore the pointer to avoid wrong preallocation of memory

                                // Block lengths from 1 through 0x1FF8 are accepted. For such a
                                // length, cb is the allocated size and the block start is
                                // positionTocast + 16 - cb.
                                if (bn > 0 && bn <= 0x1FF8)
                                {
                                    m_binRead.BaseStream.Position += 2;
                                    MaxEntryCount = m_binRead.ReadUInt16();
                                    m_binRead.BaseStream.Position += 4;
                                    bid = m_binRead.ReadInt64();
                                    cb = (uint)calAllocatedBlockSize(bn, 16, 64);//calculate allocated block size based on cb
                                    // The signature is computed from positionTocast + 16 - cb
                                    // directly, with no m_lngStart subtracted.
                                    if (bid > 0 && ComputeBlkSig(positionTocast + 16 - cb, bid) == MaxEntryCount)
                                    {
                                        //If OST file is decrypted
                                        m_brLeafNode = new BTreeIndexLeafNodeBase();
                                        m_brLeafNode.Offset = (positionTocast + 16 - cb);
                                        m_brLeafNode.Size = (ushort)bn;
                                        // Shared with the other chunk running at the same time, so
                                        // the first node found for each bid is kept under the
                                        // lock.
                                        lock (m_uniqueBBTList)
                                        {
                                            if (!m_uniqueBBTList.ContainsKey(bid))
                                                m_uniqueBBTList.Add(bid, m_brLeafNode);
                                        }
                                    }
                                }
                                m_brLeafNode = null;
                                bn = 0;
                                #endregion
                            }
                            catch (Exception m_objException)
                            {
                                m_objLogFile.Error("position : " + positionTocast);
                                m_objLogFile.Error("Error while checking data blocks..!!");

                                m_objLogFile.Error(m_objException.Message);
                                m_objLogFile.Error(m_objException.StackTrace);
                            }
                        }
                    }
                    catch (Exception m_objException)
                    {
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + i);

                        m_objLogFile.Error(m_objException.Message);
                        m_objLogFile.Error(m_objException.StackTrace);
                    }
                }
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Error(m_objException.Message);
                m_objLogFile.Error(m_objException.StackTrace);
            }
            finally
            {
                // Setting the event lets searchObjectsMarkerThread reuse this slot's buffer for
                // the next 10 MB chunk.
                if (null != m_objProcessChnkParams.m_objDone) m_objProcessChnkParams.m_objDone.Set();

                if (null != m_binRead)
                {
                    m_binRead.Close();
                    m_binRead = null;
                }
                if (null != m_strmReadBuf)
                {
                    m_strmReadBuf.Close();
                    m_strmReadBuf = null;
                }
            }
        }

        /// <summary>
        /// This method identify index b-tree page and leave node back up
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread()
        {
            // Scans the whole file from offset 0 in 10 MB chunks with ProcessImageChunk, using the
            // same two-slot reuse as the ranged scan. It returns after all queued chunks finish,
            // or at once on a stop request.
            short CurPercentage = 0;
            // 10 * 1024 * 1024 is a multiple of 16, so every chunk start stays 16-byte aligned
            // without any rounding.
            int iScanBufferSize = 10 * 1024 * 1024; // 10 MB

            try
            {
                byte[] m_bytArrScanBuf = null;

                int m_iStart = 0;
                int m_iIncreament = 1;
                ProcessChnkParams m_objProcessChnkParams = null;
                List<ManualResetEvent> m_objManualEvntList = new List<ManualResetEvent>();
                ProcessChnkParams m_objProcessChnkParamstmp;
                List<ProcessChnkParams> m_objPrcChnkParmList = new List<ProcessChnkParams>();
                ManualResetEvent m_objManualEvnt = null;
                int m_iAvailableProcessors = 2;

                long m_lngOffset = 0;
                // The loop leaves through the break below once the offset reaches the file size.
                while (m_lngOffset <= m_lFileSize)
                {
                    // A file of exactly 20 MB, for example, gives chunks at 0 and 10 MB. At 20 MB
                    // the loop leaves here.
                    if (!(m_lngOffset < m_lFileSize))
                    {
                        break;
                    }
                    // Trims the last chunk to the bytes that remain. For example, a 25 MB file
                    // gives a last chunk of 5 MB.
                    if (m_lngOffset + iScanBufferSize > m_lFileSize)
                        iScanBufferSize = (int)(m_lFileSize - m_lngOffset);

                    // Returns without waiting for chunks already queued. They keep running on the
                    // pool.
                    if (m_StopFlag)//"m_StopFlag" flag is to stop the read operation when user want to stop
                    {
                        return;
                    }

                    // Reads with a null stream, so the data comes through the reader's shared file
                    // access.
                    if (m_objManualEvntList.Count < m_iAvailableProcessors)
                    {
                        //Scan the buffer for required data identification
                        getScanBuffer(null, m_lngOffset, iScanBufferSize, out m_bytArrScanBuf);
                        // The first chunk decides the stride and m_bBytesDeleted for the whole
                        // scan, in the same way as the ranged scan.
                        if (m_lngOffset == 0)
                        {
                            if (IsByteDeletionCase64bit(m_bytArrScanBuf))
                            {
                                m_iStart = 0;
                                m_iIncreament = 1;
                                m_bBytesDeleted = true;
                            }
                            else
                            {
                                m_iStart = 0;
                                m_iIncreament = 16;
                            }
                        }
                        //process the buffer
                        m_objManualEvnt = new ManualResetEvent(false);
                        m_objProcessChnkParams = new ProcessChnkParams(m_bytArrScanBuf, m_iStart, m_iIncreament, m_lngOffset, m_objManualEvnt);
                        m_objManualEvntList.Add(m_objManualEvnt);
                        m_objPrcChnkParmList.Add(m_objProcessChnkParams);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessImageChunk), m_objProcessChnkParams);
                    }
                    else
                    {
                        // Waits for either in-flight chunk, then resets its event and refills its
                        // buffer in place for the next offset.
                        int index = WaitHandle.WaitAny(m_objManualEvntList.ToArray());
                        m_objManualEvnt = m_objManualEvntList[index];
                        m_objManualEvnt.Reset();
                        m_objProcessChnkParamstmp = m_objPrcChnkParmList[index];
                        m_objProcessChnkParamstmp.m_objDone = m_objManualEvnt;
                        Array.Clear(m_objProcessChnkParamstmp.m_byTmpBuffer, 0, m_objProcessChnkParamstmp.m_byTmpBuffer.Length);
                        // The buffer is passed by ref, so the slot's m_byTmpBuffer is the array
                        // that ProcessImageChunk will scan.
                        getDataBuffer(null, m_lngOffset, iScanBufferSize, ref m_objProcessChnkParamstmp.m_byTmpBuffer);
                        m_bytArrScanBuf = m_objProcessChnkParamstmp.m_byTmpBuffer;
                        m_objProcessChnkParamstmp.m_iStart = m_iStart;
                        m_objProcessChnkParamstmp.m_lBufFileOff = m_lngOffset;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessImageChunk), m_objProcessChnkParamstmp);
                    }

                    // Advances by the length actually queued. The local reference is then dropped,
                    // but the slot still holds the array.
                    m_lngOffset += m_bytArrScanBuf.Length;
                    if (null != m_bytArrScanBuf)
                        m_bytArrScanBuf = null;

                    // Uses the same integer progress formula as the ranged scan. Unlike the ranged
                    // scan, no forced collection happens when the value rises.
                    CurPercentage = (short)(((m_lngOffset) * (10 / m_iNoOfThreads)) / fileSize);
                    if (CurPercentage > m_iPrevPercentage)
                    {
                        {
                            if (null != Progress64Bit) Progress64Bit(CurPercentage, m_iThreadBytesRead);
                            updateReaderPercentage(CurPercentage);
                        }
                    }

                }
                // Makes sure every queued chunk has recorded its hits before the method returns.
                WaitHandle.WaitAll(m_objManualEvntList.ToArray());
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Fatal(m_objException.Message);
                m_objLogFile.Fatal(m_objException.StackTrace);
            }
            finally
            {
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void removeInvalidCharacters(ref string f_strTempValue)
        {
            // Rewrites a value in place so it holds no line breaks, quotes or commas. A null value
            // makes Contains throw, the exception is swallowed, and the value stays null.
            try
            {
                // The full newline sequence is replaced before single characters, so on a platform
                // whose newline is "\r\n", "a\r\nb" becomes "a;b" rather than "a ;b".
                if (f_strTempValue.Contains(Environment.NewLine))
                    f_strTempValue = f_strTempValue.Replace(Environment.NewLine, ";");
                if (f_strTempValue.Contains("\n"))
                    f_strTempValue = f_strTempValue.Replace("\n", ";");
                if (f_strTempValue.Contains("\r"))
                    f_strTempValue = f_strTempValue.Replace("\r", " ");
                // Double and single quotes both become a backtick, and commas become semicolons.
                // For example, "it's a,b" becomes "it`s a;b".
                if (f_strTempValue.Contains("\""))
                    f_strTempValue = f_strTempValue.Replace("\"", "`");
                if (f_strTempValue.Contains("'"))
                    f_strTempValue = f_strTempValue.Replace("'", "`");
                if (f_strTempValue.Contains(","))
                    f_strTempValue = f_strTempValue.Replace(",", ";");
            }
            catch (Exception m_objException) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void removeInvalidCharactersFromName(ref string f_strTempValue)
        {
            // Turns a value into something usable as a file name, then applies the same
            // replacements as removeInvalidCharacters plus one for backslashes. Null or empty
            // input is left as it is.
            try
            {
                if (string.IsNullOrEmpty(f_strTempValue)) return;
                // This pass runs first, so any character the platform lists as invalid becomes '_'
                // before the later replacements see it. Those later steps only act on characters
                // the list leaves.
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                foreach (char c in invalidFileNameChars)
                {
                    f_strTempValue = f_strTempValue.Replace(c, '_');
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
                if (f_strTempValue.Contains(@"\"))
                    f_strTempValue = f_strTempValue.Replace(@"\", "`");
                // Keeps at most the first 250 characters. Shorter values are left unchanged.
                if (f_strTempValue.Length > 250)
                {
                    f_strTempValue = f_strTempValue.Substring(0, 250);
                }
            }
            catch (Exception m_objException) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool SearchRecord(long p_lngRecordId, BLKREF p_brefBTree)
        {
            // Starts at the root with int.MaxValue as the parent level, so the root always passes
            // the level check.
            return SearchRecordInNode(p_lngRecordId, p_brefBTree, int.MaxValue);
        }

        /// <summary>
        /// Searches the record below the given node; every child page must sit on a lower level than its parent
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SearchRecordInNode(long p_lngRecordId, BLKREF p_brefBTree, int p_iParentLevel)
        {
            // Searches the index B-tree below p_brefBTree. Each call reads one 512-byte page,
            // checks its header, and then either loads a leaf or descends into chosen children.
            // Because every child's level must be strictly below its parent's, and the level is
            // one byte, the descent ends even on corrupt pages.
            bool m_bFoundRequiredRecord = false;
            int cbEnt = 20; // taken from m_binBuffer.ReadbyteS();
            int cbEntWithPagePtrs = 24;
            int entireData = 0;


            // If an earlier lookup already put the record into m_uniqueIndexDictList, no page is
            // read.
            lock (m_objBBTDictLock)
            {
                if (m_uniqueIndexDictList.ContainsKey(p_lngRecordId))
                    return true;
            }

            // A zero record id, a zero offset or a zero block id ends the search with false,
            // before any read.
            if (p_lngRecordId == 0 || p_brefBTree.iBlockOffset == 0 || p_brefBTree.iBlockId == 0)
                return m_bFoundRequiredRecord;

            Stream m_Buffer = null;
            BinaryReader m_binBuffer = null;
            BTreeIndexNode m_objBTreeIndexNode = new BTreeIndexNode();
            try
            {
                //First Primitive test of finding out root (bottom/leaf note of the b-tree)
                getBuffer(p_brefBTree.iBlockOffset, 512, out m_objBTreeIndexNode.Data);
                // Header bytes are read from offset 488 on: item count, two entry-size bytes, and
                // level at 488 to 491. After four skipped bytes, the 2-byte value tested below is
                // at 496.
                m_Buffer = new MemoryStream(m_objBTreeIndexNode.Data);
                m_binBuffer = new BinaryReader(m_Buffer);
                m_binBuffer.BaseStream.Seek(488, SeekOrigin.Begin);

                m_objBTreeIndexNode.ItemCount = m_binBuffer.ReadByte(); //+2
                cbEnt = m_binBuffer.ReadByte(); //+1
                cbEntWithPagePtrs = m_binBuffer.ReadByte(); //+1
                m_objBTreeIndexNode.Level = m_binBuffer.ReadByte(); //+1
                m_binBuffer.BaseStream.Position += 4;
                entireData = m_binBuffer.ReadUInt16();
                m_objBTreeIndexNode.Childs = new ArrayList();

                // A page whose level is not lower than its parent's is refused. This stops a page
                // that points back up the tree from looping forever.
                if (m_objBTreeIndexNode.Level >= p_iParentLevel)
                    return m_bFoundRequiredRecord;

                m_binBuffer.BaseStream.Position = 0;

                // Pages at level 0 are leaves and are loaded whole. Pages at a higher level are
                // inner pages, whose entries lead to child pages.
                if (m_objBTreeIndexNode.Level == 0)//is bottom or Leaf node
                {
                    lock (m_objBBTDictLock)
                    {
                        // Only a leaf whose 2-byte value at 496 equals 0x8080 is read. Any other
                        // value reports the record as not found.
                        if (entireData == 0x8080)
                        {
                            // The leaf's entries are added to those of earlier lookups, so the
                            // blocks an item needs stay found together. The lock is held across
                            // the fill so no reader sees a partial table.
                            m_Buffer.Position = 488;//move pointer to 488
                            byte itemcount = m_binBuffer.ReadByte(); //+2
                            BTreeIndexNode m_objBTreeIndexNodeNew = new BTreeIndexNode();
                            m_objBTreeIndexNodeNew.ItemCount = itemcount;
                            m_objBTreeIndexNodeNew.Level = 0;
                            m_Buffer.Position = 0; //goto root Node start address
                            // readIndexLeafNode reads from offset 0 with the item count taken from
                            // byte 488. Its result becomes this call's result.
                            m_bFoundRequiredRecord = readIndexLeafNode(m_objBTreeIndexNodeNew, m_binBuffer);
                        }
                        else
                        {
                            m_bFoundRequiredRecord = false;
                        }
                    }

                }
                else if (m_objBTreeIndexNode.Level > 0)
                {
                    bool boolItfoundn = false;
                    int m_iRecordCounter = 0;
                    BLKREF m_objChildRef = new BLKREF();
                    BLKREF m_objPreChildRef = new BLKREF();
                    m_iRecordCounter = 0;
                    // Each inner entry is 24 bytes, read as three 8-byte values: key, block id and
                    // offset. For example, with ItemCount 3 the loop reads bytes 0 through 71.
                    for (; m_iRecordCounter < m_objBTreeIndexNode.ItemCount; m_iRecordCounter++)  //inner node
                    {
                        m_objChildRef = new BLKREF();
                        // Every child read is kept in Childs, so the entry before it can be found
                        // by index.
                        m_objChildRef.Id = m_binBuffer.ReadInt64();
                        m_objChildRef.iBlockId = m_binBuffer.ReadInt64();
                        m_objChildRef.iBlockOffset = m_binBuffer.ReadInt64();
                        m_objBTreeIndexNode.Childs.Add(m_objChildRef);

                        m_objPreChildRef = new BLKREF();
                        // For the first entry, the previous entry is a freshly constructed BLKREF
                        // rather than a child read from the page.
                        if (m_iRecordCounter > 0)
                            m_objPreChildRef = (BLKREF)m_objBTreeIndexNode.Childs[m_iRecordCounter - 1];

                        // An exact key match descends into that child at once.
                        if (!m_bFoundRequiredRecord && m_objChildRef.Id == p_lngRecordId)// to handle duplicate with next node
                        {
                            boolItfoundn = true;
                            m_bFoundRequiredRecord = SearchRecordInNode(p_lngRecordId, m_objChildRef, m_objBTreeIndexNode.Level);
                        }
                        // Otherwise the previous child is searched when its key equals this one or
                        // when this key passes the target. For example, with target 0x50 and keys
                        // 0x10, 0x40 and 0x60, the search reaches key 0x60 and descends into the
                        // 0x40 child.
                        if (!m_bFoundRequiredRecord && (m_objPreChildRef.Id == m_objChildRef.Id || m_objChildRef.Id > p_lngRecordId))
                        {
                            boolItfoundn = true;
                            m_bFoundRequiredRecord = SearchRecordInNode(p_lngRecordId, m_objPreChildRef, m_objBTreeIndexNode.Level);
                        }

                        //if we find the breakup
                        if (m_bFoundRequiredRecord)
                        {
                            // The loop stops at the first successful descent. If a descent fails,
                            // later entries are still tried.
                            break;
                        }
                    }
                    // Pattern 4, the last middle child page, which is located at RecordCount-1, is the penultimate page
                    if (!m_bFoundRequiredRecord && !boolItfoundn && m_objPreChildRef.Id != m_objChildRef.Id)// to handle duplicate with next node
                    {
                        // If no entry matched or passed the target, the target is above every key.
                        // The last child is searched, for example the 0x60 child when the target
                        // is 0x90 and the keys are 0x10, 0x40 and 0x60.
                        boolItfoundn = true;

                        m_bFoundRequiredRecord = SearchRecordInNode(p_lngRecordId, m_objChildRef, m_objBTreeIndexNode.Level);
                    }
                    // When the last two keys are equal, the earlier of the two children is
                    // searched instead.
                    if (!m_bFoundRequiredRecord && !boolItfoundn && m_objPreChildRef.Id == m_objChildRef.Id)
                    {
                        boolItfoundn = true;
                        m_bFoundRequiredRecord = SearchRecordInNode(p_lngRecordId, m_objPreChildRef, m_objBTreeIndexNode.Level);
                    }
                }
            }
            catch (Exception m_objException)
            {
                // A failed read or parse is logged as fatal, and the method returns whatever
                // result was reached before the failure.
                m_objLogFile.Fatal(m_objException.Message);
                m_objLogFile.Fatal(m_objException.StackTrace);
            }
            finally
            {
                if (null != m_objBTreeIndexNode.Data)
                    m_objBTreeIndexNode.Data = null;
                if (null != m_binBuffer)
                {
                    m_binBuffer.Close();
                    m_binBuffer = null;
                }
                if (null != m_Buffer)
                {
                    m_Buffer.Close();
                    m_Buffer = null;
                }
            }
            // A true result means the record was already known, or a leaf on its path was loaded
            // successfully.
            return m_bFoundRequiredRecord;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool FindRecord(long p_i64DescSearchKey, long p_i64ListNodeSearchKey)
        {
            // Both lookups start at m_BrefBlockBTreeRootNode. A key of zero or less is never
            // searched.
            bool m_bSuccessfullyFound = false;
            try
            {
                {
                    // The list node key is looked up only after the descriptor key succeeds. Its
                    // own result does not change the return value.
                    if (p_i64DescSearchKey > 0 && SearchRecord(p_i64DescSearchKey, m_BrefBlockBTreeRootNode))
                    {
                        if (p_i64ListNodeSearchKey > 0)
                            SearchRecord(p_i64ListNodeSearchKey, m_BrefBlockBTreeRootNode);
                        m_bSuccessfullyFound = true;
                    }
                    else
                        m_bSuccessfullyFound = false;
                }
            }
            catch (Exception m_objException)
            {
                m_objLogFile.Fatal(m_objException.Message);
                m_objLogFile.Fatal(m_objException.StackTrace);
            }
            // Returns false when the descriptor key is zero or less, when its search fails, or
            // when an exception is logged.
            return m_bSuccessfullyFound;
        }
    }


}
