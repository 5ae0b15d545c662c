using System;
using System.IO;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// What one scanning thread is given: its own stream on the file, the range it scans, the
    /// size of the chunks it reads, and the event it sets when it is done.
    /// </summary>
    [Serializable]
    public class threadParam
    {
        public ManualResetEvent doneEvent;
        public long endPos;
        public FileStream fstream;
        public int iBufferSize;
        public long startPos;
    }

    /// <summary>
    /// One chunk of the file handed to a thread-pool worker: the bytes, where the scan starts in
    /// them and its step, the chunk's file offset, and the event the worker sets when done.
    /// </summary>
    [Serializable]
    public class ProcessChnkParams
    {
        public ProcessChnkParams(threadParam p_thParamObj, byte[] p_byTmpBuffer, int p_iStart, int p_iIncreament, long p_lBufFileOff, ManualResetEvent p_objDone)
            : this(p_byTmpBuffer, p_iStart, p_iIncreament, p_lBufFileOff, p_objDone)
        {
            m_thParamObj = p_thParamObj;
        }
        public ProcessChnkParams(byte[] p_byTmpBuffer, int p_iStart, int p_iIncreament, long p_lBufFileOff, ManualResetEvent p_objDone)
        {
            m_byTmpBuffer = p_byTmpBuffer;
            m_iStart = p_iStart;
            m_iIncreament = p_iIncreament;
            m_lBufFileOff = p_lBufFileOff;
            m_objDone = p_objDone;
        }
        public byte[] m_byTmpBuffer;
        public int m_iIncreament;
        public int m_iStart;
        public long m_lBufFileOff;
        public ManualResetEvent m_objDone;
        public threadParam m_thParamObj;
    }

    /// <summary>
    /// Which kinds of item a scan hands over to the host.
    /// </summary>
    [Serializable]
    public class ScanItemFilter
    {
        public bool m_bCalendar;
        public bool m_bContact;
        public bool m_bDistList;
        public bool m_bJournal;
        public bool m_bMail;
        public bool m_bNote;
        public bool m_bTask;
    }

    /// <summary>
    /// How a scan builds the folder tree.
    /// </summary>
    [Serializable]
    public class ScanParams
    {
        public bool m_bSkipSystemFolders;
    }
}
