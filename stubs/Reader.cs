// Stand-in for the host program's reader contract (TORTEZA.Reader, TORTEZA.Reader.Reader2), which is
// not in this repository: the host loads a reader through these types. Only the members that this
// code uses or overrides.
using System;

namespace TORTEZA.Reader
{
    /// <summary>A mailbox reader as the host sees it.</summary>
    [Serializable]
    public abstract class IReader
    {
        public abstract bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems);
        public abstract bool QuickOpen(string p_StrFilePath, bool bThoroughScan, bool bRecoverDeletedItems);
        public abstract bool Close();
        public abstract bool isItemDeletedPermanently(long p_lOffset, int p_iSize);
    }

    /// <summary>What the host hands over to restore a saved reading session.</summary>
    public class DeSerialiseParams
    {
        public string m_strSourcePath = string.Empty;
        public string m_strDestinationPath = string.Empty;
        public string m_strType = string.Empty;
        public string m_strDeserialiseFilePath = string.Empty;
    }
}

namespace TORTEZA.Reader.Reader2
{
    /// <summary>A reader whose session can be restored.</summary>
    [Serializable]
    public abstract class IReader2 : IReader
    {
        /// <summary>Folder where the reader writes what it produces for the host.</summary>
        public string m_strDestFolderPath;

        /// <summary>Restores a reading session saved in the file at the given path.</summary>
        public abstract void DeSerialize(string p_strFilePath);
    }

    /// <summary>What the host hands over to create a reader.</summary>
    public class CreateParam
    {
        public string m_strSourcePath = string.Empty;
        public string m_strDestinationPath = string.Empty;
        public string m_strFileType = string.Empty;
        public string m_strDeSerialiseFilePath = string.Empty;
    }

    /// <summary>The factory through which the host creates a reader.</summary>
    public abstract class IReaderFactory2
    {
        public abstract IReader CreateInstance(string p_strPath, string p_strFileType, string p_strDestFolderPath, string p_strkey);
        public abstract IReader CreateInstance(string p_strPath, string p_strDestFolderPath, string p_strkey);
        public abstract IReader CreateInstance(DeSerialiseParams p_objDeSerialiseParams, string p_strkey);
        public abstract IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey);
    }
}
