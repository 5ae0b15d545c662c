using System;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Kinds of item, with the item type numbers the readers and Folder use.
    /// </summary>
    [Serializable]
    public enum DataSets
    {
        Mail = 4,
        Calendar = 2,
        Contact = 1,
        Journal = 13,
        Note = 5,
        Task = 6,
        Distlist = 3,
    }

    /// <summary>
    /// Property types of table context columns ([MS-PST] 2.3.4.2, [MS-OXCDATA] 2.11.1).
    /// </summary>
    [Serializable]
    public enum TABLECONTEXTCOLUMNTYPE
    {
        PtypBinary = 258,
        PtypString = 31,
        PtypString8 = 30,
        PtypGuid = 72,
        PtypMvInteger32 = 4099,
        PtypObject = 13,
        PtypMvCurrency = 4102,
        PtypMvString8 = 4126,
        PtypMvBinary = 4354,
        PtypInteger16 = 2,
        PtypInteger32 = 3,
        PtypFloating32 = 4,
        PtypFloating64 = 5,
        PtypCurrency = 6,
        PtypFloatingTime = 7,
        PtypErrorCode = 10,
        PtypBoolean = 11,
        PtypInteger64 = 20,
        PtypTime = 64,
    }

    [Serializable]
    public enum FileFormat
    {
        _2013BitFormat,
        _32BitFormat,
        _64BitFormat,
    }

    /// <summary>
    /// Property types.
    /// </summary>
    [Serializable]
    public enum ItemTypes
    {
        PT_UNICODE = 31,
        PT_TSTRING = 30,
        PT_BOOLEAN = 11,
        PT_LONG = 3,
    }

    /// <summary>
    /// Kinds of item, with the item type numbers the readers and Folder use.
    /// </summary>
    [Serializable]
    public enum AssociatedMessageType
    {
        EMAIL = 4,
        APPOINTMENT = 2,
        CONTACT = 1,
        JOURNAL = 13,
        NOTE = 5,
        TASK = 6,
        DISTRIBUTIONLIST = 3,
    }

    /// <summary>
    /// Block kinds as getEncryptionType tells them: an XBLOCK, whose data blocks are listed in
    /// it.
    /// </summary>
    [Serializable]
    public enum ENCRYPTED_DATA_BUF_TYPE
    {
        INTERNAL_ENCRYPTED = 3,
    }

    /// <summary>
    /// Encodings of a block as getEncryptionType_Buffer tells them: 0, 1, 2 for a heap block
    /// (EC BC) not encoded, permuted or cyclic; 8, 9, 10 for a table context heap (EC 7C).
    /// </summary>
    [Serializable]
    public enum mEncryptionType
    {
        CompressibleBlock = 1,
        StrongEncryption = 2,
        None = 0,
        SearayStreamBaseEncrypion = 9,
        SearayStreamBaseEncrypionStrong = 10,
        Altware32Bit = 8,
    }

    /// <summary>
    /// Block encodings as getEncryptionType_Buffer tells them (NDB_CRYPT_NONE, _PERMUTE, _CYCLIC
    /// of [MS-PST] 2.2.2.6 for a heap block, and the same plus 8 for a table context heap), and
    /// the largest block data size.
    /// </summary>
    public static class EmailConstants
    {
        public const int MAX_PAGE_SIZE = 8192;
        public const int NDB_CRYPT_CYCLIC = 2;
        public const int NDB_CRYPT_CYCLIC_XBLOCK = 10;
        public const int NDB_CRYPT_NONE = 0;
        public const int NDB_CRYPT_NONE_XBLOCK = 8;
        public const int NDB_CRYPT_PERMUTE = 1;
        public const int NDB_CRYPT_PERMUTE_XBLOCK = 9;
    }
}
