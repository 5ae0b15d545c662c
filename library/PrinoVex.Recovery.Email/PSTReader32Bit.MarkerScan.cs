/*
 * Scans a file's bytes for marker words and records candidate tree pages and data blocks in shared
 * tables. Both searchObjectsMarkerThread overloads split the file into chunks and keep at most two
 * chunks queued on the thread pool at once. Each queued chunk is paired with a ManualResetEvent,
 * and a finished chunk's event and buffer are reused for the next chunk. The first chunk decides
 * whether every byte offset is examined or every 16th one. ProcessChunk and ProcessImageChunk then
 * read a 16-bit word at each examined offset, try trailer, 0x8181 page and block-signature checks,
 * and add hits to tables shared across workers under locks. findObjectsMarkerThread separately
 * collects the file offsets of 0x8080 and 0x8181 words, and two helpers rewrite characters in
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Check for the NBTree page marker(0x8181)
        /// </summary>
        /// <param name="p_binRead"></param>Reference to the read pointer
        /// <param name="p_i64MarkerOffset"></param>offset of the marker in the file stream
        /// <returns></returns>bool value indicating validity of node
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateNBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
        {
            // Stays false unless the trailer passes every check below and validateDescPage accepts
            // the entry.
            bool bValid = false;
            if (null == p_binRead)
                return bValid;
            // The caller's position is saved because the checks move the reader backwards and
            // forwards; it is restored after the checks so the scan loop's position is unchanged.
            long iPosSave = p_binRead.BaseStream.Position;

            try
            {
                // iOffset stays 0 and is used only as the value the trailer's top byte must match.
                short iOffset = 0;
                short iUsed = 0;
                short iItem = 0;
                short iDwReserved2 = 0;
                short iEntSize = 0;
                const short MAX_NCBSINNNBTPAGE = 31;
                const short ENTRY_SIZE_NBTPAGE = 16; // Size of a single Entry in NBT page

                // The scan loop has just read the 2-byte marker, so the reader sits 2 bytes past
                // the marker's start; stepping back 6 lands 4 bytes before the marker.
                p_binRead.BaseStream.Position -= 6;

                // BinaryReader decodes little-endian, so the byte just 4 before the marker becomes
                // iItem and the byte just before the marker becomes the top byte. Example: bytes
                // 05 1F 10 00 give 0x00101F05, so iItem 5, iUsed 31, iEntSize 16 and top byte 0,
                // which is accepted.
                uint dwPageTrailer = p_binRead.ReadUInt32();
                iDwReserved2 = (short)((dwPageTrailer & 0xFF000000) >> 24);
                iEntSize = (short)((dwPageTrailer & 0x00FF0000) >> 16);
                iUsed = (short)((dwPageTrailer & 0x0000FF00) >> 8);
                iItem = (short)(dwPageTrailer & 0x000000FF);

                // Accepts only 1 to 31 items, a used count of exactly 31, an entry size of 16 and
                // a top byte of 0.
                if (iItem > 0 &&
                    iItem <= MAX_NCBSINNNBTPAGE &&
                    iUsed == MAX_NCBSINNNBTPAGE &&
                    iEntSize == ENTRY_SIZE_NBTPAGE &&
                    iDwReserved2 == iOffset)
                {
                    // After the 4-byte read the reader is back at the marker's first byte, which
                    // is where validateDescPage steps back from. The top byte passed as the level
                    // is always 0 on this path.
                    bValid = validateDescPage(
                        p_binRead,
                        p_i64MarkerOffset,
                        iItem,
                        iEntSize,
                        iDwReserved2);
                }
                p_binRead.BaseStream.Position = iPosSave;
            }
            catch (Exception)
            {

            }
            // False on a null reader, on failed trailer checks, or when any read throws, because
            // exceptions are swallowed.
            return bValid;
        }

        /// <summary>
        /// Called after a valid entry for NBT page is found.
        /// Confirm if the entry is indeed a valid entry and do the required
        /// additions in the required structures
        /// </summary>
        /// <param name="p_binRead"></param>Reference to the read pointer
        /// <param name="p_i64MarkerOffset"></param>offset of the entry in the file stream
        /// <param name="iUsedItem"></param>
        /// <param name="iItemSize"></param>
        /// <param name="iLevel"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateDescPage(BinaryReader p_binRead, long p_i64MarkerOffset, int iUsedItem, int iItemSize, int iLevel)
        {
            bool bValid = false;
            try
            {
                // Reaches 500 bytes before the current position. From validateNBTreePage that
                // position is the marker's start, so a marker at file offset 10000 gives a read at
                // 9500 and a recorded address of 9500.
                short iOffset = 500;
                // With fewer than 500 bytes before the position, the stream position would go
                // negative. The resulting exception is caught, and the method returns false.
                p_binRead.BaseStream.Position -= iOffset;

                // The Int32 is sign-extended into a long, so a set top bit gives a negative id.
                long iNid = p_binRead.ReadInt32();
                long iAddr = p_i64MarkerOffset - iOffset;

                // The result depends only on whether AddRowToDescTab accepts the row.
                bValid = AddRowToDescTab(iAddr, iNid, (short)iUsedItem);
            }
            catch (Exception)
            {

            }
            return bValid;
        }

        /// <summary>
        /// Check for the BB Tree page marker
        /// </summary>
        /// <param name="p_binRead"></param>Reference to the read pointer
        /// <param name="p_i64MarkerOffset"></param>offset of the marker in the file stream
        /// <returns></returns>bool value indicating validity of node
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateBBTreePage(ref BinaryReader p_binRead, long p_i64MarkerOffset)
        {
            bool bValid = false; ;
            if (null == p_binRead)
                return bValid;

            // Saved so the scan loop's position can be put back after the page is examined.
            long iPosSave = p_binRead.BaseStream.Position;

            try
            {
                short iOffset = 500;
                short iUsed = 0;
                short iItem = 0;
                short iDwReserved2 = 0;
                short iEntSize = 0;
                const short MAX_NCBSINNBBTPAGE = 41;
                const short ENTRY_SIZE_BBTPAGE = 12; // as per wiki this is sum of all the entries i.e. = 8 + 2 + 2

                // Same trailer layout as the NBT check: the 4 bytes just before the 2-byte marker
                // the caller has read.
                p_binRead.BaseStream.Position -= 6;

                uint dwPageTrailer = p_binRead.ReadUInt32();
                iDwReserved2 = (short)((dwPageTrailer & 0xFF000000) >> 24);
                iEntSize = (short)((dwPageTrailer & 0x00FF0000) >> 16);
                iUsed = (short)((dwPageTrailer & 0x0000FF00) >> 8);
                iItem = (short)(dwPageTrailer & 0x000000FF);

                // Accepts 1 to 41 items, a used count of exactly 41, an entry size of 12 and a
                // zero top byte.
                if (iItem > 0 &&
                    iItem <= MAX_NCBSINNBBTPAGE &&
                    iUsed == MAX_NCBSINNBBTPAGE &&
                    iEntSize == ENTRY_SIZE_BBTPAGE &&
                    iDwReserved2 == 0)
                {
                    // Clamps to the stream start when fewer than 500 bytes precede the position,
                    // which keeps the position from going negative.
                    if (iOffset > p_binRead.BaseStream.Position)
                        p_binRead.BaseStream.Position = 0;
                    else
                        p_binRead.BaseStream.Position -= iOffset;

                    // The first 4 bytes of the 500-byte-back window are read as the lowest id of
                    // the range.
                    long iBIdStart = p_binRead.ReadInt32();
                    // After the 4-byte read, this skip lands on the first 4 bytes of the last
                    // entry. Example: 41 items of 12 bytes skip 492 - 16 = 476 bytes, reaching
                    // window offset 480, which is entry 40 counted from 0.
                    p_binRead.BaseStream.Position += (iEntSize * iItem) - (iEntSize + 4); //I dont't need the whole page
                    long iBIdEnd = p_binRead.ReadInt32();

                    // The recorded address is the marker's file offset minus 500, whichever branch
                    // above was taken.
                    long iAddr = p_i64MarkerOffset - iOffset;
                    // Only a positive, non-descending id range is recorded. A zero or reversed
                    // pair is dropped silently.
                    if (iBIdStart > 0 && iBIdStart <= iBIdEnd)
                        AddRowToIndexTab(iAddr, iBIdStart, iBIdEnd, iItem);
                }
                p_binRead.BaseStream.Position = iPosSave;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal(exc.Message);
                m_objLogFile.Fatal(exc.StackTrace);
            }
            return bValid;
        }

        /// <summary>
        /// check for the Block trailer marker while scanning deleted
        /// </summary>
        /// <param name="p_PgTrailerSzOff"></param>
        /// <param name="bytArrPgTrailer"></param>
        /// <param name="p_lngId"></param>
        /// <param name="p_nodeToRet"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool getIndexLeafNodeFromPgTrailer(long p_PgTrailerSzOff, byte[] bytArrPgTrailer, out long p_lngId, out BTreeIndexLeafNodeBase p_nodeToRet)
        {
            // The out values are reset first so callers see 0 and null whenever validation fails
            // early.
            bool blnRetVal = false;
            p_nodeToRet = null;
            p_lngId = 0;
            const short blckTrailerSz = 12;

            try
            {
                // Callers pass null when the 12 bytes could not be fetched, which is rejected
                // here.
                if (bytArrPgTrailer != null &&
                    bytArrPgTrailer.Length >= blckTrailerSz)
                {
                    UInt16 minMaxSz = 12;
                    UInt16 maxMaxSz = 8192;

                    MemoryStream tempStm = new MemoryStream(bytArrPgTrailer);
                    BinaryReader tempBinRd = new BinaryReader(tempStm);
                    // The first 2 bytes are taken as the node's size and must lie between 12 and
                    // 8192.
                    UInt16 nodeMaxSize = tempBinRd.ReadUInt16();
                    if (nodeMaxSize >= minMaxSz && nodeMaxSize <= maxMaxSz)
                    {
                        // Skips bytes 2 and 3. The id comes from bytes 4 to 7, and the mask keeps
                        // it as an unsigned 32-bit value, never negative.
                        tempStm.Position += 2;
                        p_lngId = tempBinRd.ReadInt32() & 0xFFFFFFFF;
                        const long mask_1_obj = 0x10000000;
                        ulong iLastNibble = (ulong)(mask_1_obj & p_lngId);
                        // The id must be at least 4, even, and have bit 28 (0x10000000) clear.
                        // Example: 0x10000004 is rejected, while 0x00000004 passes.
                        if (p_lngId >= 4 && p_lngId % 2 == 0 && iLastNibble == 0)
                        {
                            p_nodeToRet = new BTreeIndexLeafNodeBase();
                            p_nodeToRet.Size = nodeMaxSize;
                            // size is the trailer's end offset, the start plus 12. The node's
                            // offset is that end minus the allocated size computed for
                            // nodeMaxSize.
                            long size = p_PgTrailerSzOff + blckTrailerSz;
                            p_nodeToRet.Offset = size - calAllocatedBlockSize(nodeMaxSize, blckTrailerSz, 64);
                            // A non-positive offset returns false, but the out values stay filled
                            // on this path, so callers must go by the return value.
                            if (p_nodeToRet.Offset > 0)
                                blnRetVal = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return blnRetVal;
        }

        /// <summary>
        /// scan method that scans the whole file chunk by chunk
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread()
        {
            Int16 progressBar = 0;
            // Chunk size is 10 MiB (10485760 bytes). Only the last chunk is shortened.
            Int32 iSz = 10 * 1024 * 1024;
            try
            {
                System.Collections.Generic.List<ManualResetEvent> eventsArrLst = new System.Collections.Generic.List<ManualResetEvent>();
                ProcessChnkParams pthVar;
                System.Collections.Generic.List<ProcessChnkParams> lstPthVar = new System.Collections.Generic.List<ProcessChnkParams>();
                ManualResetEvent pms = null;
                // At most two chunks are in flight. eventsArrLst and lstPthVar are parallel lists,
                // so index k in both describes the same slot.
                Int32 iAllocate = 2;
                byte[] bytTempRd = null;
                Int32 iStart = 0;
                // Defaults to checking every byte; the first chunk overwrites both values.
                Int32 iIncreament = 1;
                Int64 i64CurPos = 0;
                do
                {
                    // Ends once the position reaches m_lFileSize. Example: a 25 MiB file is read
                    // as 10, 10 and 5 MiB chunks.
                    if (i64CurPos < m_lFileSize)
                    {
                        if ((i64CurPos + iSz) > m_lFileSize)
                            iSz = (Int32)(m_lFileSize - i64CurPos);
                    }
                    else
                        break;

                    // Returns at once without waiting for chunks already queued.
                    if (m_StopFlag)
                    {
                        return;
                    }

                    // While fewer than two slots exist, each chunk gets a new buffer and a new
                    // event.
                    if (eventsArrLst.Count < iAllocate)
                    {
                        getScanBuffer(null, i64CurPos, iSz, out bytTempRd);

                        // Only the first chunk chooses the scan mode. The chosen iStart and
                        // iIncreament then apply to every later chunk.
                        if (i64CurPos == 0)
                        {
                            // The deletion case checks every byte from offset 0. Otherwise offsets
                            // 4, 20, 36 and so on are checked, stepping by 16.
                            if (IsByteDeletionCase32bit(bytTempRd))
                            {
                                iStart = 0;
                                iIncreament = 1;
                                m_bBytesDeleted = true;
                            }
                            else
                            {
                                iStart = 4;
                                iIncreament = 16;
                            }
                        }

                        // Created unsignalled; ProcessImageChunk sets it in its finally block when
                        // the chunk is done.
                        pms = new ManualResetEvent(false);
                        pthVar = new ProcessChnkParams(bytTempRd, iStart, iIncreament, i64CurPos, pms);
                        eventsArrLst.Add(pms);
                        lstPthVar.Add(pthVar);

                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessImageChunk), pthVar);
                    }
                    else
                    {
                        // Once both slots are busy, this blocks until either chunk finishes, then
                        // reuses that slot's event, parameters and buffer.
                        Int32 i = WaitHandle.WaitAny(eventsArrLst.ToArray());

                        pms = eventsArrLst[i];
                        // Reset before requeueing, so a later WaitAny does not pick this slot
                        // until the new chunk has finished.
                        pms.Reset();
                        pthVar = lstPthVar[i];
                        pthVar.m_objDone = pms;
                        // The reused buffer is cleared before refilling, so bytes of the previous
                        // chunk are not rescanned if fewer bytes are written.
                        Array.Clear(pthVar.m_byTmpBuffer, 0, pthVar.m_byTmpBuffer.Length);
                        getDataBuffer(null, i64CurPos, iSz, ref pthVar.m_byTmpBuffer);
                        bytTempRd = pthVar.m_byTmpBuffer;
                        // m_iIncreament is not reassigned because the step never changes after the
                        // first chunk.
                        pthVar.m_iStart = iStart;
                        pthVar.m_lBufFileOff = i64CurPos;

                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessImageChunk), pthVar);
                    }
                    // Advances by the length of the buffer just queued.
                    i64CurPos += bytTempRd.Length;
                    if (null != bytTempRd)
                        bytTempRd = null;

                    progressBar = (short)(((i64CurPos * (10 / m_iNoOfThreads) / fileSize)));
                    // Progress is reported only when it rises above m_iPrevPercentage, which
                    // limits how often callbacks fire.
                    if (progressBar > m_iPrevPercentage)
                    {
                        if (null != Progress32Bit)
                            Progress32Bit(progressBar, m_iThreadBytesRead);
                        updateReaderPercentage(progressBar);
                    }
                #region while loop
                } while (true);
                // Waits for every queued chunk to finish before the method returns.
                WaitHandle.WaitAll(eventsArrLst.ToArray());
                #endregion
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal(exc.Message);
                m_objLogFile.Fatal(exc.StackTrace);
            }
            finally
            {
            }
        }

        /// <summary>
        /// scan method for the threads created by the user defined in no of threads
        /// </summary>
        /// <param name="param"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void searchObjectsMarkerThread(object param)
        {
            // Rejects a negative start, a start past fileSize or endPos, an endPos past fileSize,
            // and a zero buffer size. This early return does not set p.doneEvent.
            threadParam p = (threadParam)param;
            if (p.startPos < 0 || p.startPos > fileSize ||
                p.startPos > p.endPos ||
                p.endPos > fileSize || p.iBufferSize == 0)
                return;

            Int16 progressBar = 0;
            // The chunk size comes from the caller's parameters instead of a fixed 10 MiB.
            Int32 iSz = p.iBufferSize;
            try
            {
                byte[] bytTempRd = null;

                Int32 iStart = 0;
                Int32 iIncreament = 1;
                Int64 i64CurPos = 0;

                System.Collections.Generic.List<ManualResetEvent> eventsArrLst = new System.Collections.Generic.List<ManualResetEvent>();
                ProcessChnkParams pthVar;
                System.Collections.Generic.List<ProcessChnkParams> lstPthVar = new System.Collections.Generic.List<ProcessChnkParams>();
                ManualResetEvent pms = null;
                Int32 iAllocate = 2;

                // Each pass aligns the position, clamps the chunk to p.endPos, and then fills a
                // new slot or reuses a finished one.
                do
                {
                    // After the first chunk, the position is rounded up to the next 16-byte
                    // boundary; an already aligned value is kept. Example: 10485761 becomes
                    // 10485776.
                    if (0 != i64CurPos % 16)
                    {
                        Int64 iTmp = i64CurPos % 16;
                        i64CurPos = i64CurPos + 16 - iTmp;
                    }
                    if ((i64CurPos + iSz) > p.endPos)
                    {
                        // A remainder of 0 or less ends the loop.
                        iSz = (Int32)(p.endPos - i64CurPos);
                        if (iSz <= 0)
                        {
                            break;
                        }
                    }
                    if (m_StopFlag)
                    {
                        if (null != p.doneEvent)
                            p.doneEvent.Set();
                        return;
                    }

                    // Same two-slot scheme as the overload without parameters, but reads go
                    // through p.fstream.
                    if (eventsArrLst.Count < iAllocate)
                    {
                        getScanBuffer(p.fstream, i64CurPos, iSz, out bytTempRd);
                        if (i64CurPos == 0)
                        {
                            if (IsByteDeletionCase32bit(bytTempRd))
                            {
                                iStart = 0;
                                iIncreament = 1;
                                m_bBytesDeleted = true;
                            }
                            else
                            {
                                iStart = 4;
                                iIncreament = 16;
                            }
                        }

                        pms = new ManualResetEvent(false);
                        // The parameters carry p, so ProcessChunk bounds its scan by p.endPos
                        // instead of the file size.
                        pthVar = new ProcessChnkParams(p, bytTempRd, iStart, iIncreament, i64CurPos, pms);
                        eventsArrLst.Add(pms);
                        lstPthVar.Add(pthVar);

                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessChunk), pthVar);

                    }
                    else
                    {
                        // Blocks until one of the two in-flight chunks finishes, then refills that
                        // slot.
                        Int32 i = WaitHandle.WaitAny(eventsArrLst.ToArray());

                        pms = eventsArrLst[i];
                        pms.Reset();
                        pthVar = lstPthVar[i];
                        pthVar.m_objDone = pms;
                        Array.Clear(pthVar.m_byTmpBuffer, 0, pthVar.m_byTmpBuffer.Length);
                        // Reads the next chunk through p.fstream into the reused buffer.
                        getDataBuffer(p.fstream, i64CurPos, iSz, ref pthVar.m_byTmpBuffer);
                        bytTempRd = pthVar.m_byTmpBuffer;
                        pthVar.m_iStart = iStart;
                        pthVar.m_lBufFileOff = i64CurPos;

                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessChunk), pthVar);

                    }
                    // Advances past the data just queued; the alignment step at the top of the
                    // loop may then move it further.
                    i64CurPos += bytTempRd.Length;
                    progressBar = (short)(((i64CurPos * (10 / m_iNoOfThreads) / fileSize)));
                    if (progressBar > m_iPrevPercentage)
                    {
                        // A full garbage collection is forced at each progress step, because large
                        // chunk buffers are allocated repeatedly.
                        GC.Collect();
                        if (null != Progress32Bit)
                            Progress32Bit(progressBar, m_iThreadBytesRead);
                        updateReaderPercentage(progressBar);
                    }
                #region while loop
                } while (true);
                // doneEvent is set only after all chunk workers have finished, so a caller waiting
                // on it sees complete tables.
                WaitHandle.WaitAll(eventsArrLst.ToArray());
                if (null != p.doneEvent)
                    p.doneEvent.Set();
                #endregion
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal(exc.Message);
                m_objLogFile.Fatal(exc.StackTrace);
                // Also set on failure, so a caller waiting on doneEvent is not left blocked.
                if (null != p.doneEvent)
                    p.doneEvent.Set();
            }
            finally
            {
                // The stream in p is closed and cleared here, so p.fstream cannot be reused after
                // this call.
                if (null != p.fstream)
                {
                    p.fstream.Close();
                    p.fstream = null;
                }
            }
        }


        /// <summary>
        /// check entries for the node btree and entry for leaf nodes for deleted case
        /// </summary>
        /// <param name="p_objParam"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessChunk(object p_objParam)
        {
            // Runs on a pool thread and shares m_uniqueBBTList and the index and descriptor tables
            // with other workers.
            ProcessChnkParams pTParam = (ProcessChnkParams)p_objParam;
            threadParam p = pTParam.m_thParamObj;
            byte[] bytTempRd = pTParam.m_byTmpBuffer;
            Int32 iStart = pTParam.m_iStart;
            Int32 iIncreament = pTParam.m_iIncreament;
            Int64 i64CurPos = pTParam.m_lBufFileOff;
            Int32 i = 0;
            Int64 iFileOffset = 0;
            UInt16 bytToCheck;
            MemoryStream objMemStm = null;
            BinaryReader objBinRd = null;
            // HEADER_OFFSET is where the block fields start relative to each examined offset.
            // MAX_DESC_OFFSET is the least file offset that needs a boundary stream.
            short HEADER_OFFSET = 12;
            short MAX_DESC_OFFSET = 496;
            MemoryStream objMemLeafStm = null;
            BinaryReader binLeafRd = null;
            byte[] bytes = null;
            BTreeIndexLeafNodeBase pLdInfo = null;
            Int32 ibID = 0;
            uint calSz = 0;
            try
            {
                // intiate memory stream and binary stream                
                objMemStm = new MemoryStream(bytTempRd);
                objBinRd = new BinaryReader(objMemStm);

                #region Header
                i = iStart;
                // Stops one byte before the buffer's end so ReadUInt16 always has 2 bytes, and
                // stops 2 bytes before p.endPos in file terms.
                while (i < bytTempRd.Length - 1 &&
                     i64CurPos + i < p.endPos - 2)
                {
                    try
                    {
                        objMemStm.Position = i;
                        bytToCheck = objBinRd.ReadUInt16();
                        iFileOffset = i64CurPos + i;

                        // In the deletion case, any word from 12 to 8192 is treated as a possible
                        // block trailer.
                        if (m_bBytesDeleted && bytToCheck >= 12 && bytToCheck <= 8192)
                        {
                            const short blckTrailerSz = 12;
                            long lngId = 0;
                            BTreeIndexLeafNodeBase nodeToRet = null;
                            byte[] bytArrPgTrailer = null;
                            // When the 12 trailer bytes fit in the buffer, the stream steps back 2
                            // to the word's start, copies them and restores the position.
                            // Otherwise they are fetched from the file, or left null near the
                            // file's end so the trailer check rejects them.
                            if ((objMemStm.Position + blckTrailerSz) < objMemStm.Length)
                            {
                                long lngTmp = objMemStm.Position;
                                objMemStm.Position -= 2;
                                bytArrPgTrailer = objBinRd.ReadBytes(blckTrailerSz);
                                objMemStm.Position = lngTmp;
                            }
                            else if ((iFileOffset + blckTrailerSz) < fileSize)
                            {
                                getBuffer(iFileOffset, blckTrailerSz, out bytArrPgTrailer);
                            }
                            // The word's file offset is passed as the trailer start, from which
                            // the node's offset is derived.
                            if (getIndexLeafNodeFromPgTrailer(iFileOffset, bytArrPgTrailer, out lngId, out nodeToRet))
                            {
                                AddToIndexDict(lngId, nodeToRet);
                            }
                        }

                        switch (bytToCheck)
                        {
                            #region NBT Node
                            case (ushort)0x8181:
                                {
                                    if (iFileOffset < p.endPos)
                                    {
                                        // The descriptor check reads 500 bytes before the marker.
                                        // For i below 512 those bytes may lie in the previous
                                        // chunk, so a stream around the file offset is built
                                        // instead, unless the marker is too close to the file
                                        // start.
                                        if (i < 512 && iFileOffset > MAX_DESC_OFFSET)
                                        {
                                            // we've reached the end of buffered stream..now wat we have to do is make a stream of whole enty and move accordingly..!!
                                            if (getStreamOnBufBoundary(iFileOffset, MAX_DESC_OFFSET, out objMemLeafStm, out binLeafRd, out bytes))
                                            {
                                                // The result is not used; hits are recorded through
                                                // AddRowToDescTab. The temporary stream and reader
                                                // are closed at once so each hit does not hold its
                                                // bytes.
                                                validateNBTreePage(ref binLeafRd, iFileOffset);
                                                objMemLeafStm.Close();
                                                binLeafRd.Close();
                                                objMemLeafStm = null;
                                                binLeafRd = null;
                                                bytes = null;
                                            }
                                        }
                                        else
                                            validateNBTreePage(ref objBinRd, iFileOffset);
                                    }
                                    break;
                                }
                            #endregion
                            default:
                                {
                                    break;
                                }
                        }
                        // Guards the block-field reads below against running past the chunk's end.
                        if ((objBinRd.BaseStream.Position + 18) < objBinRd.BaseStream.Length)
                        {
                            objBinRd.BaseStream.Position = i + HEADER_OFFSET;
                            try 
                            {
                                pLdInfo = null;
                                long posSave = objBinRd.BaseStream.Position;
                                // Relative to i, maxSzPage is read at i+16, bid0 at i+18 and ibID
                                // at i+20 to i+23.
                                objBinRd.BaseStream.Position = posSave + 4;
                                UInt16 bid0, maxSzPage;

                                maxSzPage = objBinRd.ReadUInt16();
                                bid0 = objBinRd.ReadUInt16();
                                ibID = objBinRd.ReadInt32();
                                // Allocated block size for the candidate size, computed with the
                                // same 12 and 64 arguments as the trailer path.
                                calSz = (uint)calAllocatedBlockSize(maxSzPage,12,64);//64 is the max offset value
                                // Accepts a size of 1 to 8180 only when the signature over the
                                // candidate start and id matches bid0. The start is iFileOffset +
                                // 28 - calSz; for example, offset 1000 and calSz 128 give 900. The
                                // signature input is measured from m_lngStart.
                                if (maxSzPage > 0 && maxSzPage <= 8180 &&
                                    ComputeBlkSig(iFileOffset + 28 - calSz - m_lngStart, ibID) == bid0)
                                {
                                    pLdInfo = new BTreeIndexLeafNodeBase();
                                    // The stored offset is absolute, not relative to m_lngStart.
                                    pLdInfo.Offset = iFileOffset + 28 - calSz;
                                    pLdInfo.Size = maxSzPage;
                                    // Locked because several chunk workers add to the same table.
                                    // The first entry found for an id is kept, and later hits for
                                    // that id are ignored unless the stored value is null.
                                    lock (m_uniqueBBTList)
                                    {
                                        if (!m_uniqueBBTList.ContainsKey(ibID))
                                            m_uniqueBBTList.Add(ibID, pLdInfo);
                                        else
                                        {
                                            BTreeIndexLeafNodeBase tmpData = null;
                                            if (m_uniqueBBTList.TryGetValue(ibID, out tmpData))
                                                if(tmpData == null)
                                                    m_uniqueBBTList.Add(ibID, pLdInfo);
                                        }
                                    }
                                }
                                pLdInfo = null;
                            }
                            catch (Exception exc1)
                            {
                                m_objLogFile.Error("Error while checking data blocks..!!");
                                m_objLogFile.Error(exc1.Message);
                                m_objLogFile.Error(exc1.StackTrace);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure at one offset is logged and the scan moves on to the next
                        // offset.
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + i);
                        m_objLogFile.Error(exc.Message);
                        m_objLogFile.Error(exc.StackTrace);
                    }
                    // Steps by 1 in the deletion case or by 16 otherwise, as chosen from the first
                    // chunk.
                    i += iIncreament;
                }
                #endregion

            }
            catch (Exception exc)
            {
                m_objLogFile.Error(exc.Message);
                m_objLogFile.Error(exc.StackTrace);
            }
            finally
            {
                // The event is set first so the producer can reuse this slot; the streams are then
                // closed.
                if (null != pTParam.m_objDone)
                    pTParam.m_objDone.Set();
                if (null != objBinRd)
                {
                    objBinRd.Close();
                    objBinRd = null;
                }

                if (null != objMemStm)
                {
                    objMemStm.Close();
                    objMemStm = null;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessImageChunk(object p_objParam)
        {
            // Same scan as ProcessChunk but for the whole file: bounds come from m_lFileSize, and
            // there is no threadParam.
            ProcessChnkParams pTParam = (ProcessChnkParams)p_objParam;
            byte[] bytTempRd = pTParam.m_byTmpBuffer;
            Int32 iStart = pTParam.m_iStart;
            Int32 iIncreament = pTParam.m_iIncreament;
            Int64 i64CurPos = pTParam.m_lBufFileOff;
            Int32 i = 0;
            Int64 iFileOffset = 0;
            UInt16 bytToCheck;
            MemoryStream objMemStm = null;
            BinaryReader objBinRd = null;
            short HEADER_OFFSET = 12;
            short MAX_DESC_OFFSET = 496;
            MemoryStream objMemLeafStm = null;
            BinaryReader binLeafRd = null;
            byte[] bytes = null;
            BTreeIndexLeafNodeBase pLdInfo = null;
            Int32 ibID = 0;
            uint calSz = 0;
            try
            {
                // intiate memory stream and binary stream                
                objMemStm = new MemoryStream(bytTempRd);
                objBinRd = new BinaryReader(objMemStm);

                #region Header
                i = iStart;
                // Stops one byte before the buffer's end and 2 bytes before the file's end.
                while (i < bytTempRd.Length - 1 &&
                     i64CurPos + i < m_lFileSize - 2)
                {
                    try
                    {
                        objMemStm.Position = i;
                        bytToCheck = objBinRd.ReadUInt16();
                        iFileOffset = i64CurPos + i;

                        if (m_bBytesDeleted && bytToCheck >= 12 && bytToCheck <= 8192)
                        {
                            const short blckTrailerSz = 12;
                            long lngId = 0;
                            BTreeIndexLeafNodeBase nodeToRet = null;
                            byte[] bytArrPgTrailer = null;
                            if ((objMemStm.Position + blckTrailerSz) < objMemStm.Length)
                            {
                                long lngTmp = objMemStm.Position;
                                objMemStm.Position -= 2;
                                bytArrPgTrailer = objBinRd.ReadBytes(blckTrailerSz);
                                objMemStm.Position = lngTmp;
                            }
                            else if ((iFileOffset + blckTrailerSz) < fileSize)
                            {
                                getBuffer(iFileOffset, blckTrailerSz, out bytArrPgTrailer);
                            }
                            if (getIndexLeafNodeFromPgTrailer(iFileOffset, bytArrPgTrailer, out lngId, out nodeToRet))
                            {
                                AddToIndexDict(lngId, nodeToRet);
                            }
                        }

                        switch (bytToCheck)
                        {
                            #region NBT Node
                            case (ushort)0x8181:
                                {
                                    // The 0x8181 handling matches ProcessChunk, with the file size
                                    // as the bound.
                                    if (iFileOffset < m_lFileSize)
                                    {
                                        if (i < 512 && iFileOffset > MAX_DESC_OFFSET)
                                        {
                                            // we've reached the end of buffered stream..now wat we have to do is make a stream of whole enty and move accordingly..!!
                                            if (getStreamOnBufBoundary(iFileOffset, MAX_DESC_OFFSET, out objMemLeafStm, out binLeafRd, out bytes))
                                            {
                                                validateNBTreePage(ref binLeafRd, iFileOffset);
                                                objMemLeafStm.Close();
                                                binLeafRd.Close();
                                                objMemLeafStm = null;
                                                binLeafRd = null;
                                                bytes = null;
                                            }
                                        }
                                        else
                                            validateNBTreePage(ref objBinRd, iFileOffset);
                                    }
                                    break;
                                }
                            #endregion
                            default:
                                {
                                    break;
                                }
                        }
                        // Unlike ProcessChunk, no length guard precedes these reads. Near the
                        // chunk's end they throw, and the exception is logged by the catch below.
                        objBinRd.BaseStream.Position = i + HEADER_OFFSET;
                        try
                        {
                            pLdInfo = null;
                            long posSave = objBinRd.BaseStream.Position;
                            objBinRd.BaseStream.Position = posSave + 4;
                            UInt16 bid0, maxSzPage;
                            
                            maxSzPage = objBinRd.ReadUInt16();
                            bid0 = objBinRd.ReadUInt16();
                            ibID = objBinRd.ReadInt32();
                            calSz = (uint)calAllocatedBlockSize(maxSzPage, 12, 64);//64 is the max offset value
                            // Unlike ProcessChunk, the signature is computed on the absolute
                            // candidate offset, without subtracting m_lngStart.
                            if (maxSzPage > 0 && maxSzPage <= 8180 &&
                                ComputeBlkSig(iFileOffset + 28 - calSz, ibID) == bid0)
                            {
                                pLdInfo = new BTreeIndexLeafNodeBase();
                                pLdInfo.Offset = iFileOffset + 28 - calSz;
                                pLdInfo.Size = maxSzPage;
                                // Locked because concurrent chunk workers share this table. The
                                // first entry for an id is kept.
                                lock (m_uniqueBBTList)
                                {
                                    if (!m_uniqueBBTList.ContainsKey(ibID))
                                        m_uniqueBBTList.Add(ibID, pLdInfo);
                                    else
                                    {
                                        BTreeIndexLeafNodeBase tmpData = null;
                                        if (m_uniqueBBTList.TryGetValue(ibID, out tmpData))
                                            if (tmpData == null)
                                                m_uniqueBBTList.Add(ibID, pLdInfo);
                                    }
                                }
                            }
                        }
                        catch (Exception exc1)
                        {
                            m_objLogFile.Error("Error while checking data blocks..!!");
                            m_objLogFile.Error(exc1.Message);
                            m_objLogFile.Error(exc1.StackTrace);
                        }
                    }
                    catch (Exception exc)
                    {
                        m_objLogFile.Error("Error in loop : ProcessChunk for index = " + i);
                        m_objLogFile.Error(exc.Message);
                        m_objLogFile.Error(exc.StackTrace);
                    }
                    i += iIncreament;
                }
                #endregion

            }
            catch (Exception exc)
            {
                m_objLogFile.Error(exc.Message);
                m_objLogFile.Error(exc.StackTrace);
            }
            finally
            {
                // Signals the producer before closing the streams, so the slot can be reused.
                if (null != pTParam.m_objDone)
                    pTParam.m_objDone.Set();
                if (null != objBinRd)
                {
                    objBinRd.Close();
                    objBinRd = null;
                }

                if (null != objMemStm)
                {
                    objMemStm.Close();
                    objMemStm = null;
                }
            }
        }


        /// <summary>
        /// read and collect the offsets of the index and descriptor markers
        /// </summary>
        /// <param name="param"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void findObjectsMarkerThread(object param)
        {
            UInt16 id = 0;
            Int16 progressBar = 0;
            Int16 prevProgressBar = 0;
            byte[] bytArTmp = null;
            Stream strm = null;
            BinaryReader binStrm = null;

            threadParam p = (threadParam)param;
            FileStream fStream = p.fstream;
            // The reader wraps p's stream and is not closed here, so the stream stays open for its
            // owner.
            BinaryReader binRd = new BinaryReader(fStream);
            try
            {
                // Scanning starts at p.startPos and continues while the position is at or below
                // p.endPos.
                fStream.Position = p.startPos;
                Int32 i = 0;
                Int64 j = 0;
                while (fStream.Position <= p.endPos)
                {
                    // Reads 256 KiB (262144 bytes) at a time. An empty read means the end of the
                    // file.
                    bytArTmp = binRd.ReadBytes(262144);
                    if (bytArTmp.Length <= 0)   //Reached end of file
                        break;

                    if (m_StopFlag)
                    {
                        // Sets doneEvent before returning so a waiting caller is released when a
                        // stop is requested.
                        p.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // intiate memory stream and binary stream
                        strm = new MemoryStream(bytArTmp);
                        binStrm = new BinaryReader(strm);

                        // Every byte offset is checked. The file offset of buffer index i is the
                        // stream position minus the buffer length plus i, and the loop stops
                        // before p.endPos - 2.
                        for (i = 0; i < bytArTmp.Length - 1 && fStream.Position - bytArTmp.Length + i < p.endPos - 2; i++)
                        {
                            strm.Position = i;
                            id = binStrm.ReadUInt16();
                            switch (id)
                            {
                                // 0x8080 offsets go to m_arrIndexMarkLst and 0x8181 offsets to
                                // m_arrDescMarkLst. Locking this serializes the adds because
                                // several scanning threads share the lists.
                                case (ushort)0x8080:
                                    lock (this)
                                    {
                                        j = fStream.Position - bytArTmp.Length + i;
                                        m_arrIndexMarkLst.Add(j);
                                    }
                                    break;
                                case (ushort)0x8181:
                                    lock (this)
                                    {
                                        j = fStream.Position - bytArTmp.Length + i;
                                        m_arrDescMarkLst.Add(j);
                                    }
                                    break;
                            }
                        }
                        // This thread's share of a 50-point progress range. Only the rise since
                        // its last report is added to the shared counter.
                        progressBar = (short)((fStream.Position - p.startPos) * (50 / m_iNoOfThreads) / (p.endPos - p.startPos));
                        if (progressBar > prevProgressBar)
                        {
                            lock (this)
                            {
                                m_iThreadProgressBar += (short)(progressBar - prevProgressBar);

                                if (null != Progress32Bit)
                                    Progress32Bit(m_iThreadProgressBar, 0);
                                updateReaderPercentage(m_iThreadProgressBar);
                            }

                            prevProgressBar = progressBar;
                        }

                        // Steps back one byte so a marker split across two reads is still found.
                        // The loop never reads a word starting at a buffer's last byte, and that
                        // byte becomes the first of the next read.
                        if ((p.endPos - (fStream.Position - 1)) > 2)
                            fStream.Position = fStream.Position - 1;
                    }
                    catch (Exception exc)
                    {
                        m_objLogFile.Fatal("findObjectsMarker: Exception at file offset : " + fStream.Position + "file size : " + fileSize + "; Exception 1: " + exc.Message);
                        // On error, while still before p.endPos, the position returns to j (the
                        // last marker offset recorded, or 0) and scanning resumes. Otherwise the
                        // loop ends.
                        if (fStream.Position < p.endPos)
                        {
                            fStream.Position = j;
                            continue;
                        }
                        break;
                    }
                }
                // On the normal path, doneEvent is set here. If an exception escapes to the outer
                // catch, it is set there.
                p.doneEvent.Set();
                m_objLogFile.Info("findObjectsMarker: File scanned successfully from " + p.startPos + " to " + p.endPos);

            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("findObjectsMarker: Exception scanning file; Exception 2: " + exc.Message);
                // Set on failure too, so threads waiting on doneEvent are not left blocked.
                if (null != p.doneEvent)
                    p.doneEvent.Set();
            }
        }

        /// <summary>
        /// Remove invalid characters from a string
        /// </summary>
        /// <param name="f_strTempValue">The string to be formatted</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void removeInvalidCharacters(ref string f_strTempValue)
        {
            try
            {
                // The platform newline is replaced first so "\r\n" becomes a single ';'. Example
                // on Windows: "a\r\nb" becomes "a;b", not "a ;b".
                if (f_strTempValue.Contains(Environment.NewLine))
                    f_strTempValue = f_strTempValue.Replace(Environment.NewLine, ";");
                if (f_strTempValue.Contains("\n"))
                    f_strTempValue = f_strTempValue.Replace("\n", ";");
                // A remaining lone carriage return becomes a space, while a lone line feed has
                // already become ';'.
                if (f_strTempValue.Contains("\r"))
                    f_strTempValue = f_strTempValue.Replace("\r", " ");
                // Double and single quotes both become a backtick, and commas become ';'. A null
                // string throws inside the try, the exception is swallowed, and the value stays
                // null.
                if (f_strTempValue.Contains("\""))
                    f_strTempValue = f_strTempValue.Replace("\"", "`");
                if (f_strTempValue.Contains("'"))
                    f_strTempValue = f_strTempValue.Replace("'", "`");
                if (f_strTempValue.Contains(","))
                    f_strTempValue = f_strTempValue.Replace(",", ";");
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Remove invalid characters from a Folder Name string
        /// </summary>
        /// <param name="f_strTempValue">The string to be formatted</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void removeInvalidCharactersFromName(ref string f_strTempValue)
        {
            try
            {
                // Null or empty names are returned unchanged.
                if (string.IsNullOrEmpty(f_strTempValue))
                    return;
                char sReplaceChar;
                // Each character the platform disallows in file names becomes '_'. On Windows this
                // already covers quotes, backslashes, carriage returns and line feeds, so the
                // replacements below find fewer matches there.
                char[] invalids = System.IO.Path.GetInvalidFileNameChars();

                for (int i = 0; i < invalids.Length; i++)
                {
                    sReplaceChar = invalids[i];
                    f_strTempValue = f_strTempValue.Replace(sReplaceChar, '_');
                }

                // The rest matches removeInvalidCharacters, and backslashes become backticks.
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

                // Names longer than 250 characters keep only their first 250. Example: a
                // 300-character name is cut to 250.
                if (f_strTempValue.Length > 250)
                {
                    f_strTempValue = f_strTempValue.Substring(0, 250);
                }
            }
            catch (Exception)
            {

            }

        }
    }
}
