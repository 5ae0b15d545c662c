using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Runtime.CompilerServices;
using log4net;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        ///  This will also validate generally and sort out the nodes in list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void validateDescNodeThread(object param)
        {
            // Holders for the eight header bytes of one candidate; they are reset for every
            // candidate before reading, so values from a rejected node never carry over to the
            // next one.
            short iNoOfItems = 0;
            short iPresetConst1 = 0;
            short iPresetConst2 = 0;
            short iWithNoOffset = 0;
            int iExtraNullValueBytesAfterData = 0;
            int iEntryCRC = 0;

            // The difference between these two counts is logged after the loop as the number of
            // rejected candidates.
            int iInitialCount = 0, iFinalCount = 0;
            // This loop reports progress in whole points out of 8; percentageOld holds the points
            // already added to the shared bar, so each update adds only the increase.
            short percentage = 0, percentageOld = 0;

            // The state object carries this worker's own FileStream and the event that
            // usingThreadValidateObjectMarker waits on.
            threadParam objThreadParam = (threadParam)param;
            FileStream objFileStream = objThreadParam.fstream;
            // The reader wraps this worker's private stream, so seeking here does not move
            // m_fileStream or the index worker's stream.
            BinaryReader threadBinaryReader = new BinaryReader(objFileStream);

            try
            {
                int i;

                iInitialCount = m_arrDescMarkLst.Count;
                // The list is walked from the end so RemoveAt(i) only shifts entries that have
                // already been visited; a forward walk would skip the entry after each removed
                // one.
                for (i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    // On cancellation the done event is set before returning, so the WaitAll in
                    // usingThreadValidateObjectMarker does not block forever.
                    if (m_StopFlag)
                    {
                        objThreadParam.doneEvent.Set();
                        return;
                    }
                    else
                    {
                        BtreeDescNode objBTreeDescNode;
                        try
                        {
                            // The node starts at marker - 496 (0x1F0) and its 512 bytes end at
                            // marker + 16, so both ends must fall inside the file; a marker at 400
                            // would give a start of -96 and is dropped.
                            if (m_arrDescMarkLst[i] - 0x1F0 < 0 ||
                                     m_arrDescMarkLst[i] + 16 > objFileStream.Length)
                            {
                                // This removal has no continue, so the progress update below still
                                // runs for an out-of-range marker.
                                m_arrDescMarkLst.RemoveAt(i); 
                            }
                            else
                            {
                                iNoOfItems = 0;
                                iPresetConst1 = 0;
                                iPresetConst2 = 0;
                                iWithNoOffset = -1;
                                iExtraNullValueBytesAfterData = 0;
                                iEntryCRC = 0;

                                // The header is read from marker - 8: item count, two fixed bytes,
                                // level, then four bytes that must be zero.
                                objFileStream.Position = (m_arrDescMarkLst[i] - 8);
                                // ReadByte returns 0 to 255, so only the upper limit of 15 can
                                // reject here, and a node with zero items passes.
                                iNoOfItems = threadBinaryReader.ReadByte();
                                if (iNoOfItems < 0 || iNoOfItems > 15)
                                {
                                    //don't dout valid items are less in number and invalid items are more
                                    // In Outlook 2002 .pst file format, desc nodes and pad files all have 15
                                    // rec, those invalid desc nodes should be removed, for that marker bytes validating is important and core
                                    m_arrDescMarkLst.RemoveAt(i);
                                }
                                else
                                {
                                    // The second header byte must be 15; a failing candidate is
                                    // removed, and continue skips the progress update for it.
                                    iPresetConst1 = threadBinaryReader.ReadByte();
                                    if (iPresetConst1 != 15)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // The third header byte must be 32 for a descriptor node.
                                    iPresetConst2 = threadBinaryReader.ReadByte();
                                    if (iPresetConst2 != 32)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // The fourth byte is stored as the node's level; only level 0
                                    // is accepted, so only these nodes reach
                                    // readDescLeafNode32Bit.
                                    iWithNoOffset = threadBinaryReader.ReadByte();
                                    if (iWithNoOffset != 0)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // The four bytes from marker - 4 up to the marker must all be
                                    // zero.
                                    iExtraNullValueBytesAfterData = threadBinaryReader.ReadInt32();
                                    if (iExtraNullValueBytesAfterData != 0)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }


                                    // The four bytes at marker + 4 are kept as NodeCRC; nothing
                                    // here compares them against the node data.
                                    objFileStream.Position = (m_arrDescMarkLst[i] + 0x0004 /*4 Bytes*/);
                                    iEntryCRC = threadBinaryReader.ReadInt32();

                                    objBTreeDescNode = new BtreeDescNode();

                                    // The node start is marker - 496 and is kept as FileOffset;
                                    // for example, a marker at 0x4A1F0 gives a node at 0x4A000.
                                    objFileStream.Position = (m_arrDescMarkLst[i] - 0x01F0 /*496 Bytes*/);
                                    objBTreeDescNode.FileOffset = objFileStream.Position;
                                    objBTreeDescNode.Level = iWithNoOffset;
                                    objBTreeDescNode.ItemCount = iNoOfItems;
                                    objBTreeDescNode.NodeCRC = iEntryCRC;
                                    objBTreeDescNode.Childs = new ArrayList();
                                    // Reading the full 512-byte node leaves the stream at marker +
                                    // 16.
                                    objBTreeDescNode.Data = threadBinaryReader.ReadBytes(0x200 /*512 Bytes*/);

                                    // The position is moved back to the node start because
                                    // ReadBytes above moved it to the node's end; the parse must
                                    // begin at the first entry.
                                    objFileStream.Position = (m_arrDescMarkLst[i] - 0x01F0 /*496 Bytes*/);
                                    // The node is parsed against m_uniqueDescDictList, which the
                                    // grouping pass after the loop then walks.
                                    readDescLeafNode32Bit(m_uniqueDescDictList, objBTreeDescNode, threadBinaryReader, objFileStream);
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            // Any read failure, such as reading past the end of the stream,
                            // removes only this candidate, and the pass goes on.
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        //update the progress:
                        percentage = (short)(((m_arrDescMarkLst.Count - i) * 8) / (m_arrDescMarkLst.Count));
                        if (percentage > percentageOld)
                        {
                            // The lock serialises changes to m_iThreadProgressBar, which the index
                            // worker updates at the same time.
                            lock (this)
                            {
                                // Only the gain since the last update is added, so the bar rises
                                // by at most 8 points during this loop.
                                m_iThreadProgressBar = (short)(m_iThreadProgressBar + (percentage - percentageOld));
                                if (Progress32Bit != null)
                                    Progress32Bit(m_iThreadProgressBar, 0);
                            }
                            percentageOld = percentage;
                        }
                    }
                }//end for i

                // The list now holds only the candidates that passed every check.
                iFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + iInitialCount +
                    " Final Count = " + iFinalCount + " Rejected Node = " + (iInitialCount - iFinalCount));

                // Both lists are created anew, so results from any earlier run are replaced rather
                // than extended.
                m_allFolderIDList = new List<long>();
                m_allMessageList = new List<long>();

                int ref_type = 0;
                // These dictionaries are used as sets, with key and value equal, to give fast
                // duplicate checks while the lists keep insertion order.
                Dictionary<long, long> objDictFolder = new Dictionary<long, long>();
                Dictionary<long, long> objDictMessage = new Dictionary<long, long>();
                Dictionary<long, long> objDictParentList = new Dictionary<long, long>();
                foreach (KeyValuePair<long, BTreeDescLeafNode> temp in m_uniqueDescDictList)
                {
                    // The low five bits of a key decide its kind: 2 is taken as a folder, 4 as a
                    // message, and anything else is skipped. For example, 0x8022 masks to 2 and
                    // 0x8024 masks to 4. The int cast keeps the low 32 bits, which is enough for
                    // the mask.
                    ref_type = ((int)(temp.Key) & 0x1F);
                    switch (ref_type)
                    {
                        case 2: //Folder
                            {
                                if (!objDictFolder.ContainsKey(temp.Key))
                                {
                                    m_allFolderIDList.Add(temp.Key);
                                    objDictFolder.Add(temp.Key, temp.Key);
                                    // A folder's parent in the range 290 to 2097187 is recorded
                                    // unless it is already a known folder, so that a parent seen
                                    // only as a reference can still be added as a folder below.
                                    if (temp.Value.ParentID >= 290 && temp.Value.ParentID < 2097188 && !objDictParentList.ContainsKey(temp.Value.ParentID) && !objDictFolder.ContainsKey(temp.Value.ParentID))
                                        objDictParentList.Add(temp.Value.ParentID, temp.Value.ParentID);
                                }
                            }
                            break;
                        case 4: //Message
                            {
                                if (!objDictMessage.ContainsKey(temp.Key))
                                {
                                    m_allMessageList.Add(temp.Key);
                                    objDictMessage.Add(temp.Key, temp.Key);
                                    // For a message, the parent is recorded without checking
                                    // objDictFolder; the loop below filters out parents that are
                                    // already folders.
                                    if (temp.Value.ParentID >= 290 && temp.Value.ParentID < 2097188 && !objDictParentList.ContainsKey(temp.Value.ParentID))
                                        objDictParentList.Add(temp.Value.ParentID, temp.Value.ParentID);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Parents that never appeared as folder keys are added after all real folders, so
                // each in-range parent appears in m_allFolderIDList exactly once.
                foreach (KeyValuePair<long, long> item in objDictParentList)
                {
                    if (!objDictFolder.ContainsKey(item.Key))
                    {
                        objDictFolder.Add(item.Key, item.Key);
                        m_allFolderIDList.Add(item.Key);
                    }
                }


                lock (this)
                {
                    // Adds the last 2 points, which takes the descriptor thread's share to 10 in
                    // all. Unlike the loop above, this call to Progress32Bit has no null check.
                    m_iThreadProgressBar += 2;
                    Progress32Bit(m_iThreadProgressBar, 0);
                }


                // Only the local sets are cleared; m_allFolderIDList and m_allMessageList keep
                // their contents.
                objDictFolder.Clear();
                objDictMessage.Clear();
                objDictParentList.Clear();

            }
            catch (Exception e2)
            {
                // A failure outside the per-candidate try, including one in the grouping pass, is
                // logged, and the done event is still set so the waiting thread is released.
                PSTReaderManager.m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + e2.Message);
                objThreadParam.doneEvent.Set();
                return;
            }
            // On normal completion the event is set once, after the folder and message lists are
            // ready.
            objThreadParam.doneEvent.Set();
        }


        /// <summary>
        ///  This will also validate generally and sort out the nodes in list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool validateDescNode()
        {
            // These are the same header fields as in the threaded pass, but here they are read
            // through the shared m_fileStream and m_BinaryReader.
            short iNoOfItems = 0;
            short iPresetConst1 = 0;
            short iPresetConst2 = 0;
            short iWithNoOffset = 0;
            int iExtraNullValueBytesAfterData = 0;
            int iEntryCRC = 0;

            int iInitialCount = 0, iFinalCount = 0;
            try
            {
                // The initial count is taken before any removal, so the log shows how many
                // candidates were rejected.
                iInitialCount = m_arrDescMarkLst.Count;
                // The list is walked backwards so that removing entry i never shifts an entry that
                // has not yet been checked.
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    // Stopping returns false at once, and the folder and message lists are not
                    // rebuilt.
                    if (m_StopFlag)
                    {
                        return false;
                    }
                    else
                    {
                        BtreeDescNode objBTreeDescNode;
                        try
                        {
                            // Bounds are checked against fileSize rather than a stream length; the
                            // node spans marker - 496 up to marker + 16.
                            if (m_arrDescMarkLst[i] - 0x1F0 < 0 ||
                                 m_arrDescMarkLst[i] + 16 > fileSize)
                            {
                                // Without a continue, the loop moves straight on, because this
                                // version has no progress step to skip.
                                m_arrDescMarkLst.RemoveAt(i);
                            }
                            else
                            {
                                iNoOfItems = 0;
                                iPresetConst1 = 0;
                                iPresetConst2 = 0;
                                iWithNoOffset = -1;
                                iExtraNullValueBytesAfterData = 0;
                                iEntryCRC = 0;

                                // The header starts 8 bytes before the marker.
                                m_fileStream.Position = (m_arrDescMarkLst[i] - 8);
                                iNoOfItems = m_BinaryReader.ReadByte();
                                // Counts from 0 to 15 are accepted; only values above 15 reject
                                // the candidate.
                                if (iNoOfItems < 0 || iNoOfItems > 15)
                                {
                                    //don't dout valid items are less in number and invalid items are more
                                    // In Outlook 2002 .pst file format, desc nodes and pad files all have 15
                                    // rec, those invalid desc nodes should be removed, for that marker bytes validating is important and core
                                    m_arrDescMarkLst.RemoveAt(i);
                                }
                                else
                                {
                                    // The second header byte must be 15.
                                    iPresetConst1 = m_BinaryReader.ReadByte();
                                    if (iPresetConst1 != 15)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // The third header byte must be 32.
                                    iPresetConst2 = m_BinaryReader.ReadByte();
                                    if (iPresetConst2 != 32)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // Only level 0 nodes are parsed.
                                    iWithNoOffset = m_BinaryReader.ReadByte();
                                    if (iWithNoOffset != 0)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }
                                    // The four bytes just before the marker must be zero.
                                    iExtraNullValueBytesAfterData = m_BinaryReader.ReadInt32();
                                    if (iExtraNullValueBytesAfterData != 0)
                                    {
                                        m_arrDescMarkLst.RemoveAt(i);
                                        continue;
                                    }


                                    // The value at marker + 4 is stored as the node's CRC without
                                    // being checked.
                                    m_fileStream.Position = (m_arrDescMarkLst[i] + 0x0004 /*4 Bytes*/);
                                    iEntryCRC = m_BinaryReader.ReadInt32();

                                    objBTreeDescNode = new BtreeDescNode();

                                    // The node begins 496 bytes before the marker; FileOffset
                                    // records that start.
                                    m_fileStream.Position = (m_arrDescMarkLst[i] - 0x01F0 /*496 Bytes*/);
                                    objBTreeDescNode.FileOffset = m_fileStream.Position;
                                    objBTreeDescNode.Level = iWithNoOffset;
                                    objBTreeDescNode.ItemCount = iNoOfItems;
                                    objBTreeDescNode.NodeCRC = iEntryCRC;
                                    objBTreeDescNode.Childs = new ArrayList();
                                    // The whole 512-byte node is read into Data, which moves the
                                    // position to marker + 16.
                                    objBTreeDescNode.Data = m_BinaryReader.ReadBytes(0x200/*512 Bytes*/);

                                    // The position is reset to the node start so the parser reads
                                    // from the first entry.
                                    m_fileStream.Position = (m_arrDescMarkLst[i] - 0x01F0) /*496 Bytes*/;
                                    // Parsed entries are merged into m_uniqueDescDictList, which
                                    // the grouping below reads.
                                    readDescLeafNode32Bit(m_uniqueDescDictList, objBTreeDescNode, m_BinaryReader, m_fileStream);
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            // A candidate whose reads throw is removed, and the loop continues
                            // with the next one.
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                    }
                }//end for i

                // Rejected = initial minus final count.
                iFinalCount = m_arrDescMarkLst.Count;
                PSTReaderManager.m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + iInitialCount +
                    " Final Count = " + iFinalCount + " Rejected Node = " + (iInitialCount - iFinalCount));

                // The lists are rebuilt from the descriptor dictionary in the same way as in
                // validateDescNodeThread.
                m_allFolderIDList = new List<long>();
                m_allMessageList = new List<long>();

                int ref_type = 0;
                Dictionary<long, long> objDictFolder = new Dictionary<long, long>();
                Dictionary<long, long> objDictMessage = new Dictionary<long, long>();
                Dictionary<long, long> objDictParentList = new Dictionary<long, long>();
                // Folders (low bits 2) and messages (low bits 4) are each listed once, in the
                // dictionary's enumeration order.
                foreach (KeyValuePair<long, BTreeDescLeafNode> temp in m_uniqueDescDictList)
                {
                    ref_type = ((int)(temp.Key) & 0x1F);
                    switch (ref_type)
                    {
                        case 2: //Folder
                            {
                                if (!objDictFolder.ContainsKey(temp.Key))
                                {
                                    m_allFolderIDList.Add(temp.Key);
                                    objDictFolder.Add(temp.Key, temp.Key);
                                    // A folder's in-range parent (290 to 2097187) is recorded
                                    // unless it is already listed.
                                    if (temp.Value.ParentID >= 290 && temp.Value.ParentID < 2097188 && !objDictParentList.ContainsKey(temp.Value.ParentID) && !objDictFolder.ContainsKey(temp.Value.ParentID))
                                        objDictParentList.Add(temp.Value.ParentID, temp.Value.ParentID);
                                }
                            }
                            break;
                        case 4: //Message
                            {
                                if (!objDictMessage.ContainsKey(temp.Key))
                                {
                                    m_allMessageList.Add(temp.Key);
                                    objDictMessage.Add(temp.Key, temp.Key);
                                    // A message's in-range parent is recorded without the folder
                                    // check; the next loop filters it.
                                    if (temp.Value.ParentID >= 290 && temp.Value.ParentID < 2097188 && !objDictParentList.ContainsKey(temp.Value.ParentID))
                                        objDictParentList.Add(temp.Value.ParentID, temp.Value.ParentID);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Each recorded parent that is not yet a folder is appended to m_allFolderIDList.
                foreach (KeyValuePair<long, long> item in objDictParentList)
                {
                    if (!objDictFolder.ContainsKey(item.Key))
                    {
                        objDictFolder.Add(item.Key, item.Key);
                        m_allFolderIDList.Add(item.Key);
                    }
                }

                // Clearing the local sets does not affect the field lists built from them.
                objDictFolder.Clear();
                objDictMessage.Clear();
                objDictParentList.Clear();
            }
            catch (Exception e2)
            {
                // Any outer failure is logged and reported as false.
                PSTReaderManager.m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + e2.Message);
                return false;
            }
            // True means the pass finished and both lists were rebuilt.
            return true;
        }


        /// <summary>
        /// Returns false when the value at offset 0x45F4 of p_byteBuffer is 0x8484. Otherwise it
        /// looks for a 0x8484 value whose offset minus 0x45F4 begins with four fixed bytes, first
        /// in p_byteBuffer and then across the file in chunks the size of the buffer, and stores
        /// that implied start in m_lngStart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsByteDeletionCase32bit(byte[] p_byteBuffer)
        {
            // 0x45F4 is where the 0x8484 signature (the first allocation map page's trailer) is
            // expected to sit in the buffer when the buffer starts at a known point in the file.
            long loc = 0x45F4;
            // After the signature check fails, this is true on every path except the aligned-step
            // early return and an exception.
            bool isDeletionCase = false;
            uint temp;

            Stream memstream = null;
            BinaryReader memreader = null;
            try
            {
                memstream = new MemoryStream(p_byteBuffer);
                memreader = new BinaryReader(memstream);
                memstream.Seek(loc, SeekOrigin.Begin);
                // The read at 0x45F4 needs at least 0x45F8 bytes; a shorter buffer throws, and the
                // catch turns that into false.
                temp = memreader.ReadUInt32();

                // In little-endian order this means the bytes 84 84 00 00 at 0x45F4.
                if (temp == 0x00008484)
                {
                    //Data Exists, So No NEED to check Deletion Case..
                    isDeletionCase = false;
                }
                else
                {
                    isDeletionCase = true;

                    ushort temp2 = 0;
                    byte[] byteRemainingBuffer = null;

                    long scanBufferStartIndex = p_byteBuffer.Length;

                    memstream.Seek(0, SeekOrigin.Begin);
                    // Two bytes are read and the position then steps back one, so every byte
                    // offset is tried as the start of a 16-bit value; the loop stops once Position
                    // exceeds Length - 3.
                    while (!(memstream.Position + 2 > p_byteBuffer.Length - 1))
                    {
                        if (m_StopFlag)
                        {
                            return isDeletionCase;
                        }

                        temp2 = memreader.ReadUInt16();

                        // Matches before 0x45F6 are ignored because the implied start, which is
                        // the match offset minus 0x45F4, would be negative.
                        if (temp2 == 0x8484 && memstream.Position >= loc + 2)
                        {
                            // This is the offset of the matching 0x8484 value within the buffer.
                            long actValue = memstream.Position - 2;

                            // Only 4-byte-aligned matches away from 0x45F4 are tested against the
                            // fixed step.
                            if ((loc != actValue) && ((actValue % 4) == 0))
                            {
                                bool bExitFromLoop = false;

                                // Repeatedly subtracting 496 * 512 = 253952 (0x3E000) tests
                                // whether the match lies a whole number of steps after 0x45F4. A
                                // match at 0x425F4 reaches 0x45F4 after one step, so the method
                                // returns false with m_lngStart set to 0.
                                while (actValue > 0)
                                {
                                    actValue -= (496 * 512);
                                    if (loc == actValue)
                                    {
                                        bExitFromLoop = true;
                                        break;
                                    }
                                }

                                if (bExitFromLoop)
                                {
                                    m_lngStart = 0;
                                    return false;
                                }
                            }


                            long currentPos = memstream.Position;
                            // The stream moves to the match offset minus 0x45F4, which is where
                            // the data would start if this match were the expected signature.
                            memstream.Position = memstream.Position - loc - 2;

                            byte[] tempArr = new byte[4];
                            tempArr = memreader.ReadBytes(4);

                            // The position is restored so that the scan resumes one byte after the
                            // match start.
                            memstream.Position = currentPos;
                            if (tempArr != null && tempArr.Length == 4)
                            {
                                // The four bytes at the implied start must equal these fixed
                                // values; otherwise the scan goes on.
                                if (tempArr[0] == 0x21 && tempArr[1] == 0x42 && tempArr[2] == 0x44 && tempArr[3] == 0x4E)
                                {
                                    // m_lngStart becomes the implied start; a match at 0x46F4
                                    // gives 0x100.
                                    m_lngStart = memstream.Position - 2 - loc;
                                    break;
                                }
                            }



                        }
                        // Stepping back one byte after each two-byte read makes the scan advance
                        // one byte per iteration.
                        memstream.Position -= 1;
                    }//end while

                    // If p_byteBuffer gave no start and m_lngStart is still 0, the whole file is
                    // searched chunk by chunk.
                    if (0x00 == m_lngStart)
                    {
                        PSTReaderManager.m_objLogFile.Error("Large Bytes Deletion detected, recovery may not be 100%...!!!");

                        // The buffer's stream and reader are closed here because new ones are
                        // created for each chunk.
                        memstream.Close();
                        memreader.Close();

                        bool bDeletedBytesFound = false;
                        scanBufferStartIndex = 0;
                        while (scanBufferStartIndex <= fileSize)
                        {
                            // Each chunk of p_byteBuffer.Length bytes starting at
                            // scanBufferStartIndex comes from getScanBuffer; a false return ends
                            // the search.
                            if (!getScanBuffer(null, scanBufferStartIndex, p_byteBuffer.Length, out byteRemainingBuffer))
                            {
                                break;
                            }
                            if (m_StopFlag)
                            {
                                return isDeletionCase;
                            }
                            memstream = new MemoryStream(byteRemainingBuffer);
                            memreader = new BinaryReader(memstream);

                            memstream.Seek(0, SeekOrigin.Begin);
                            while (!(memstream.Position + 2 > p_byteBuffer.Length - 1))
                            {
                                if (m_StopFlag)
                                {
                                    return isDeletionCase;
                                }

                                temp2 = memreader.ReadUInt16();

                                // The chunk search applies the same offset and marker-byte test
                                // but has no aligned-step shortcut.
                                if (temp2 == 0x8484 && memstream.Position >= loc + 2)
                                {
                                    long currentPos = memstream.Position;
                                    memstream.Position = memstream.Position - loc - 2;

                                    byte[] tempArr = new byte[4];
                                    tempArr = memreader.ReadBytes(4);

                                    memstream.Position = currentPos;
                                    if (tempArr != null && tempArr.Length == 4)
                                    {
                                        if (tempArr[0] == 0x21 && tempArr[1] == 0x42 && tempArr[2] == 0x44 && tempArr[3] == 0x4E)
                                        {
                                            // The chunk's file offset is added so that m_lngStart
                                            // is a file position; a match at 0x46F4 in the chunk
                                            // starting at 0x100000 gives 0x100100.
                                            m_lngStart = scanBufferStartIndex + memstream.Position - 2 - loc;
                                            bDeletedBytesFound = true;
                                            break;
                                        }
                                    }
                                }
                                memstream.Position -= 1;
                            }//end while
                            if (bDeletedBytesFound)
                            {
                                break;
                            }
                            // The next chunk starts right after this one, so chunks do not
                            // overlap.
                            scanBufferStartIndex = scanBufferStartIndex + p_byteBuffer.Length;
                        }//end while
                    }
                }//end else

            }//end try
            catch (Exception e1)
            {
                // Any exception is logged with its stack trace, and the result is false.
                PSTReaderManager.m_objLogFile.Fatal(e1.Message);
                PSTReaderManager.m_objLogFile.Fatal(e1.StackTrace);
                isDeletionCase = false;
            }
            finally
            {
                // Whichever reader and stream are current at exit are closed here.
                if (null != memreader)
                {
                    memreader.Close();
                    memreader = null;
                }
                if (null != memstream)
                {
                    memstream.Close();
                    memstream = null;
                }
            }
            return isDeletionCase;
        }


        /// <summary>
        /// Reads 24-byte entries (8-byte id, 8-byte offset, 2-byte size, 6 skipped bytes) from the
        /// reader's current position, which the callers set to the node start, and merges them into
        /// p_DictionaryList by id. Twenty entries take 480 bytes, which fits before the header at
        /// byte 488 of the node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readIndexLeafNode32Bit(Dictionary<long, BTreeIndexLeafNodeBase> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            // Item counts from 0 to 20 are accepted; a count of 0 passes and adds nothing.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 20)
            {
                PSTReaderManager.m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                long id = 0;
                for (int i = 0; i < 20; i++) //For each item in index node
                {
                    //Begin: Typical lenght containing item specific crap.
                    BTreeIndexLeafNodeBase objBTreeIndexLeafNode = new BTreeIndexLeafNodeBase();
                    // Reading stops at ItemCount even though the loop bound is 20.
                    if (!((i) < (p_INode.ItemCount)))
                    {
                        break;
                    }
                    id = p_binReader.ReadInt64();

                    objBTreeIndexLeafNode.Offset = p_binReader.ReadInt64();
                    objBTreeIndexLeafNode.Size = p_binReader.ReadUInt16();
                    // Skipping 6 bytes keeps the reader on 24-byte steps, including for entries
                    // that are rejected below.
                    p_binReader.BaseStream.Position += 6;
                    objBTreeIndexLeafNode.ChildNodes = null;
                    //End: Typical lenght containing item specific crap.

                    if ((objBTreeIndexLeafNode.Offset) >= fileSize)
                    {
                        // Entries whose offset is at or past the end of the file are skipped.
                        continue;
                    }

                    // An entry is kept only if its id is at least 4, its offset is at least 0x4800
                    // (18432), and its size is from 4 to 8192.
                    if (id >= 4 && objBTreeIndexLeafNode.Offset >= (0x48 * 0x100) &&
                        objBTreeIndexLeafNode.Size >= 4 && objBTreeIndexLeafNode.Size <= 8192)
                    {

                        BTreeIndexLeafNodeBase objBTreeIndexLeafNodeEx;
                        // An id that is already stored is compared with its first record and with
                        // every extra record.
                        if (p_DictionaryList.TryGetValue(id, out objBTreeIndexLeafNodeEx))
                        {
                            bool bFound = false;
                            // A match needs both offset and size to be equal.
                            if (objBTreeIndexLeafNodeEx.Offset == objBTreeIndexLeafNode.Offset && objBTreeIndexLeafNodeEx.Size == objBTreeIndexLeafNode.Size)
                            {
                                bFound = true;
                            }
                            if (!bFound) //Child List
                            {
                                if (objBTreeIndexLeafNodeEx.ChildNodes != null)
                                {
                                    foreach (BTreeIndexLeafNode temp in objBTreeIndexLeafNodeEx.ChildNodes)
                                    {
                                        if (temp.Offset == objBTreeIndexLeafNode.Offset && temp.Size == objBTreeIndexLeafNode.Size)
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // A new offset and size for a known id is kept as an extra record in
                            // ChildNodes, and the first record stays, so every distinct location
                            // seen for an id is retained.
                            if (!bFound)
                            {
                                if (objBTreeIndexLeafNodeEx.ChildNodes == null)
                                    objBTreeIndexLeafNodeEx.ChildNodes = new ArrayList();

                                objBTreeIndexLeafNodeEx.ChildNodes.Add(objBTreeIndexLeafNode);
                            }
                        }
                        else
                        {
                            // The first record for an id becomes the dictionary value.
                            p_DictionaryList.Add(id, objBTreeIndexLeafNode);
                        }
                    }
                }

                // True is returned even when no entry passed the filters.
                return true;
            }
            catch (Exception e1)
            {
                // On an exception, entries already merged stay in the dictionary and false is
                // returned.
                PSTReaderManager.m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + e1.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads 12-byte entries (4-byte id, 4-byte offset, 2-byte size, 2 skipped bytes) from the
        /// reader's current position and passes each accepted one to Add. The limit of 41 entries
        /// is 492 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool readIndexLeafNode(BTreeIndexNode p_INode, BinaryReader p_binReader)
        {
            // ItemCount must be between 0 and 41.
            if (p_binReader == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 41)
            {
                PSTReaderManager.m_objLogFile.Fatal("readIndexLeafNode32Bit : Some objects are uninitialized");
                return false;
            }
            try
            {
                long id = 0;
                for (int i = 0; i < p_INode.ItemCount; i++) //For each item in index node
                {
                    //Begin: Typical lenght containing item specific crap.
                    BTreeIndexLeafNodeBase objBTreeIndexLeafNode = new BTreeIndexLeafNodeBase();
                    // ReadInt32 is sign-extended into the long, so an id such as 0x80000004
                    // becomes negative and fails the id >= 4 test.
                    id = p_binReader.ReadInt32();

                    objBTreeIndexLeafNode.Offset = p_binReader.ReadInt32(); ;
                    objBTreeIndexLeafNode.Size = p_binReader.ReadUInt16();
                    // The 2 skipped bytes keep the reader on 12-byte steps, even for entries that
                    // are rejected.
                    p_binReader.BaseStream.Position += 2;
                    objBTreeIndexLeafNode.ChildNodes = null;
                    //End: Typical lenght containing item specific crap.

                    if ((objBTreeIndexLeafNode.Offset) >= fileSize)
                    {
                        // An entry pointing at or past the end of the file is skipped.
                        continue;
                    }

                    // These are the same filters as the 24-byte parser: id at least 4, offset at
                    // least 0x4800, and size from 4 to 8192.
                    if (id >= 4 && objBTreeIndexLeafNode.Offset >= (0x48 * 0x100) && objBTreeIndexLeafNode.Size >= 4 && objBTreeIndexLeafNode.Size <= 8192)
                    {
                        // Unlike readIndexLeafNode32Bit, this method does no duplicate check of
                        // its own before calling Add.
                        Add(id, objBTreeIndexLeafNode);
                    }
                }

                // True is returned once ItemCount entries have been read without an exception.
                return true;
            }
            catch (Exception e1)
            {
                PSTReaderManager.m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + e1.Message);
                return false;
            }
        }


        /// <summary>
        /// Checks a block against its entry: the allocated length comes from calAllocatedBlockSize,
        /// and the trailer 12 bytes before the block's end must repeat the entry's Size and the id
        /// p_lID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool validatePageTrailer(BTreeIndexLeafNodeBase nodeToValidate, long p_lID)
        {
            MemoryStream objSub = null;
            BinaryReader objBinaryReaderLocal = null;
            byte[] bByteBuffferToProcess = null;
            bool valid = false;
            // The trailer is 8 + 4 = 12 bytes long, and it sits at the end of the allocated block.
            long indexTrailerSIZE = 8 + 4;

            try
            {
                long count = calAllocatedBlockSize(nodeToValidate.Size, indexTrailerSIZE, 0x40);

                // A block that would run past the end of the file is invalid, and nothing is read
                // from it.
                if ((nodeToValidate.Offset + count) > fileSize)
                {
                    valid = false;
                }
                else
                {
                    // The trailer starts 12 bytes before the block's end; only its first 8 bytes
                    // are read.
                    long offset = (nodeToValidate.Offset + count) - indexTrailerSIZE;
                    getBuffer(offset, 8, out bByteBuffferToProcess);

                    objSub = new MemoryStream(bByteBuffferToProcess);
                    objBinaryReaderLocal = new BinaryReader(objSub);
                    // The first two trailer bytes must equal the entry's Size.
                    ushort sizeOfSomething = objBinaryReaderLocal.ReadUInt16();
                    objSub.Position += 2;
                    // The int is sign-extended to long and then masked with 0xFFFFFFFF, so the
                    // bytes FF FF FF FF give 4294967295 rather than -1 before the comparison with
                    // p_lID.
                    long sizeOfSomething2 = (objBinaryReaderLocal.ReadInt32() & 0xFFFFFFFF);

                    // The block is valid only when both the size and the id match.
                    if (sizeOfSomething != nodeToValidate.Size || sizeOfSomething2 != p_lID)
                    {
                        valid = false;
                    }
                    else if (sizeOfSomething == nodeToValidate.Size && sizeOfSomething2 == p_lID)
                    {
                        valid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure counts as invalid.
                PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            finally
            {
                // The reader and memory stream are closed on every path.
                bByteBuffferToProcess = null;
                if (null != objBinaryReaderLocal)
                {
                    objBinaryReaderLocal.Close();
                    objBinaryReaderLocal = null;
                }
                if (null != objSub)
                {
                    objSub.Close();
                    objSub = null;
                }
            }
            return valid;
        }

        /// <summary>
        ///  This will also validate generally and sort out the nodes in list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void validateIndexNodeThread(object param)
        {
            // These are the header fields for index candidates, reset for each candidate.
            short iNoOfItems = 0;
            short iPresetConst1 = 0;
            short iPresetConst2 = 0;
            short iWithNoOffset = 0;
            int iExtraNullValueBytesAfterData = 0;
            int iEntryCRC = 0;

            int iInitialCount = 0, iFinalCount = 0;
            // This worker adds up to 10 points, against 8 plus 2 from the descriptor worker.
            short percentage = 0, percentageOld = 0;

            threadParam objThreadParam = (threadParam)param;
            FileStream objFileStream = objThreadParam.fstream;
            // The private stream and reader let this worker seek without affecting the descriptor
            // worker.
            BinaryReader threadBinaryReader = new BinaryReader(objFileStream);

            try
            {
                int i;

                iInitialCount = m_arrIndexMarkLst.Count;

                // The list is walked backwards so RemoveAt only shifts entries already checked.
                for (i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    // The done event is set before returning on cancellation, so WaitAll is
                    // released.
                    if (m_StopFlag)
                    {
                        objThreadParam.doneEvent.Set();
                        return;
                    }
                    else
                    {
                        BTreeIndexNode objBTreeIndexNode;

                        try
                        {
                            // The whole 512-byte node, from marker - 496 to marker + 16, must lie
                            // inside the file. The continue here skips the progress update for
                            // this candidate.
                            if (m_arrIndexMarkLst[i] - 0x1F0 < 0 || m_arrIndexMarkLst[i] + 16 > objFileStream.Length)
                            {
                                m_arrIndexMarkLst.RemoveAt(i);
                                continue;
                            }
                            else
                            {
                                iNoOfItems = 0;
                                iPresetConst1 = 0;
                                iPresetConst2 = 0;
                                iWithNoOffset = -1;
                                iExtraNullValueBytesAfterData = 0;
                                iEntryCRC = 0;

                                // The index header is read from marker - 8.
                                objFileStream.Position = (m_arrIndexMarkLst[i] - 8);
                                iNoOfItems = threadBinaryReader.ReadByte();

                                // Index nodes must hold 1 to 20 entries; an empty node is rejected
                                // here, whereas the descriptor pass accepts 0.
                                if (iNoOfItems <= 0 || iNoOfItems > 20)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The second header byte must be 0x14.
                                iPresetConst1 = threadBinaryReader.ReadByte();
                                if (iPresetConst1 != 0x14)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The third header byte must be 24 for an index node.
                                iPresetConst2 = threadBinaryReader.ReadByte();
                                if (iPresetConst2 != 24)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }

                                // Only level 0 nodes are parsed.
                                iWithNoOffset = threadBinaryReader.ReadByte();
                                if (iWithNoOffset != 0)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The four bytes before the marker must be zero.
                                iExtraNullValueBytesAfterData = threadBinaryReader.ReadInt32();
                                if (iExtraNullValueBytesAfterData != 0)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }

                                // The value at marker + 4 is stored as NodeCRC without being
                                // checked.
                                objFileStream.Position = (m_arrIndexMarkLst[i] + 4);
                                iEntryCRC = threadBinaryReader.ReadInt32();

                                objBTreeIndexNode = new BTreeIndexNode();

                                // The node starts 496 bytes before the marker.
                                objFileStream.Position = (m_arrIndexMarkLst[i] - 0x1F0);
                                objBTreeIndexNode.FileOffset = objFileStream.Position;
                                objBTreeIndexNode.Level = iWithNoOffset;
                                objBTreeIndexNode.ItemCount = iNoOfItems;
                                objBTreeIndexNode.NodeCRC = iEntryCRC;
                                objBTreeIndexNode.Childs = new ArrayList();
                                // Reading the full 512 bytes moves the stream to the node's end.
                                objBTreeIndexNode.Data = threadBinaryReader.ReadBytes(0x200);


                                // The position is reset so that readIndexLeafNode32Bit starts at
                                // the first 24-byte entry.
                                objFileStream.Position = (m_arrIndexMarkLst[i] - 0x1F0);
                                // Its return value is not used; a false result still leaves the
                                // candidate in the list.
                                readIndexLeafNode32Bit(m_uniqueIndexDictList, objBTreeIndexNode, threadBinaryReader, objFileStream);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception removes only this candidate.
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        //update the progress:
                        percentage = (short)(((m_arrIndexMarkLst.Count - i) * 10) / (m_arrIndexMarkLst.Count));
                        if (percentage > percentageOld)
                        {
                            // The lock keeps this update and the descriptor worker's updates from
                            // overlapping.
                            lock (this)
                            {
                                m_iThreadProgressBar = (short)(m_iThreadProgressBar + (percentage - percentageOld));
                                if (Progress32Bit != null)
                                    Progress32Bit(m_iThreadProgressBar, 0);

                                // updateReaderPercentage gets the combined bar of both workers,
                                // not just this worker's share.
                                updateReaderPercentage((short)m_iThreadProgressBar);
                            }
                            percentageOld = percentage;
                        }
                    }
                }//end for i

                // The log reports how many index candidates were removed.
                iFinalCount = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = " + iInitialCount +
                    " Final Count = " + iFinalCount + " Rejected Node = " + (iInitialCount - iFinalCount));
            }//end try
            catch (Exception e2)
            {
                // An outer failure is logged, and the event is still set so the waiter is
                // released.
                PSTReaderManager.m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + e2.Message);
                objThreadParam.doneEvent.Set();
                return;
            }
            // The done event is set after a normal finish.
            objThreadParam.doneEvent.Set();
        }

        /// <summary>
        ///  This will also validate generally and sort out the nodes in list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool validateIndexNode()
        {
            // This is the same header check as validateIndexNodeThread, using m_fileStream and
            // m_BinaryReader.
            short iNoOfItems = 0;
            short iPresetConst1 = 0;
            short iPresetConst2 = 0;
            short iWithNoOffset = 0;
            int iExtraNullValueBytesAfterData = 0;
            int iEntryCRC = 0;

            int iInitialCount = 0, iFinalCount = 0;
            try
            {
                // The initial count is taken before any removal so the log can show the number
                // rejected.
                iInitialCount = m_arrIndexMarkLst.Count;

                // The list is walked backwards so that removals never shift an unchecked entry.
                for (int i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                    {
                        // Stopping returns false with the list partly filtered.
                        return false;
                    }
                    else
                    {
                        BTreeIndexNode objBTreeIndexNode;

                        try
                        {
                            // The node's 512 bytes must fit within fileSize, from marker - 496 to
                            // marker + 16.
                            if (m_arrIndexMarkLst[i] - 0x1F0 < 0 ||
                                 m_arrIndexMarkLst[i] + 16 > fileSize)
                            {
                                // An out-of-range candidate is removed; there is no progress step
                                // to skip.
                                m_arrIndexMarkLst.RemoveAt(i);
                            }
                            else
                            {
                                iNoOfItems = 0;
                                iPresetConst1 = 0;
                                iPresetConst2 = 0;
                                iWithNoOffset = -1;
                                iExtraNullValueBytesAfterData = 0;
                                iEntryCRC = 0;

                                // The header is read from 8 bytes before the marker.
                                m_fileStream.Position = (m_arrIndexMarkLst[i] - 8);
                                iNoOfItems = m_BinaryReader.ReadByte();
                                // Only counts from 1 to 20 are accepted.
                                if (iNoOfItems <= 0 || iNoOfItems > 20)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The second header byte must be 0x14.
                                iPresetConst1 = m_BinaryReader.ReadByte();
                                if (iPresetConst1 != 0x14)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The third header byte must be 24.
                                iPresetConst2 = m_BinaryReader.ReadByte();
                                if (iPresetConst2 != 24)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }

                                // The level must be 0.
                                iWithNoOffset = m_BinaryReader.ReadByte();
                                if (iWithNoOffset != 0)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }
                                // The four bytes before the marker must be zero.
                                iExtraNullValueBytesAfterData = m_BinaryReader.ReadInt32();
                                if (iExtraNullValueBytesAfterData != 0)
                                {
                                    m_arrIndexMarkLst.RemoveAt(i);
                                    continue;
                                }

                                // The value at marker + 4 becomes NodeCRC.
                                m_fileStream.Position = (m_arrIndexMarkLst[i] + 4);
                                iEntryCRC = m_BinaryReader.ReadInt32();

                                objBTreeIndexNode = new BTreeIndexNode();

                                // FileOffset is the node start at marker - 496.
                                m_fileStream.Position = (m_arrIndexMarkLst[i] - 0x1F0);
                                objBTreeIndexNode.FileOffset = m_fileStream.Position;
                                objBTreeIndexNode.Level = iWithNoOffset;
                                objBTreeIndexNode.ItemCount = iNoOfItems;
                                objBTreeIndexNode.NodeCRC = iEntryCRC;
                                objBTreeIndexNode.Childs = new ArrayList();
                                // The whole node is read, and the position is then reset below for
                                // parsing.
                                objBTreeIndexNode.Data = m_BinaryReader.ReadBytes(0x200);

                                m_fileStream.Position = (m_arrIndexMarkLst[i] - 0x1F0);
                                // Entries go into m_uniqueIndexDictList; the return value is not
                                // checked.
                                readIndexLeafNode32Bit(m_uniqueIndexDictList, objBTreeIndexNode, m_BinaryReader, m_fileStream);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A candidate whose reads throw is removed.
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                    }
                }//end for i

                // The final count after filtering is logged.
                iFinalCount = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = " + iInitialCount +
                    " Final Count = " + iFinalCount + " Rejected Node = " + (iInitialCount - iFinalCount));
            }
            catch (System.Exception ex)
            {
                // An outer failure is reported as false.
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }
            // True means every candidate was checked.
            return true;
        }


        /// <summary>
        /// Runs validateIndexNodeThread and validateDescNodeThread at the same time on the thread
        /// pool, each with its own read-only FileStream on m_StrFileName, waits for both done
        /// events, and then closes the streams.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool usingThreadValidateObjectMarker()
        {
            FileStream[] objFileStream;
            ManualResetEvent[] myThreadSignal;

            try
            {
                // One worker is used per marker list: index and descriptor.
                m_iNoOfThreads = 2;

                objFileStream = new FileStream[(int)m_iNoOfThreads];
                myThreadSignal = new ManualResetEvent[(int)m_iNoOfThreads];

                //create no of threads needed to parse whole file. 
                try
                {
                    threadParam thread1 = new threadParam();
                    myThreadSignal[0] = new ManualResetEvent(false);
                    // Each worker gets a separate FileStream so that their Position changes are
                    // independent; FileShare.Read lets the second open succeed while the first is
                    // open.
                    objFileStream[0] = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    thread1.fstream = objFileStream[0];
                    thread1.doneEvent = myThreadSignal[0];
                    // Both workers receive the range 0 to fileSize.
                    thread1.startPos = 0;
                    thread1.endPos = fileSize;

                    // The index pass runs on a pool thread and signals myThreadSignal[0] when it
                    // finishes.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(validateIndexNodeThread), thread1);
                }
                catch (Exception ex)
                {
                    // If opening the stream or queuing fails, the event is set so WaitAll does
                    // not hang.
                    myThreadSignal[0].Set();
                }

                try
                {
                    threadParam thread2 = new threadParam();
                    myThreadSignal[1] = new ManualResetEvent(false);
                    // This is a separate stream for the descriptor worker.
                    objFileStream[1] = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    thread2.fstream = objFileStream[1];
                    thread2.doneEvent = myThreadSignal[1];
                    thread2.startPos = 0;
                    thread2.endPos = fileSize;

                    // The descriptor pass signals myThreadSignal[1] when it finishes, including
                    // after it builds the folder and message lists.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(validateDescNodeThread), thread2);
                }
                catch (Exception ex)
                {
                    myThreadSignal[1].Set();
                }

                ////////////
                //wait until all threads are done:
                WaitHandle.WaitAll(myThreadSignal);
                ////////////

                ////////////////Close all input files:
                for (int i = 0; i < m_iNoOfThreads; i++)
                {
                    // The streams are closed only after both workers have signalled, so no worker
                    // is still reading from them.
                    try
                    {
                        if (objFileStream[i] != null)
                            objFileStream[i].Close();
                    }
                    catch (System.Exception objError)
                    {
                    }
                }

                // This message is logged whenever both events are set, whether or not each worker
                // finished its list.
                PSTReaderManager.m_objLogFile.Info("validateObjectMarker: Maker Object validated successfully");

                // True is returned even when a worker stopped early or failed, because workers
                // report only through their events.
                return true;
            }
            catch (Exception ex)
            {
                // Failures while setting up the workers or waiting are logged, and false is
                // returned.
                PSTReaderManager.m_objLogFile.Fatal("validateObjectMarker: Exception validating file objects; Exception : " + ex.Message);
                return false;
            }
        }

    }

}
