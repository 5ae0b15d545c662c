using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public class threadParam
    {
        public ManualResetEvent doneEvent;
        public long endPos;
        public FileStream fstream;
        public int iBufferSize;
        public long startPos;
    }

    [Serializable]
    public class ProcessChnkParams
    {
        public ProcessChnkParams(threadParam p, byte[] buf, int start, int increment, long offset, ManualResetEvent ev) { }
        public ProcessChnkParams(byte[] buf, int start, int increment, long offset, ManualResetEvent ev) { }
        public byte[] m_byTmpBuffer;
        public int m_iIncreament;
        public int m_iStart;
        public long m_lBufFileOff;
        public ManualResetEvent m_objDone;
        public threadParam m_thParamObj;
    }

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

    [Serializable]
    public class ScanParams
    {
        public bool m_bSkipSystemFolders;
    }
}
