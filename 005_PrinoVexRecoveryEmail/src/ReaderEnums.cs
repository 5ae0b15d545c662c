using System;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public enum DataSets
    {
        Mail,
        Calendar,
        Contact,
        Journal,
        Note,
        Task,
        Distlist,
    }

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

    [Serializable]
    public enum ItemTypes
    {
        PT_UNICODE = 31,
        PT_TSTRING = 30,
        PT_BOOLEAN = 11,
        PT_LONG = 3,
    }

    [Serializable]
    public enum AssociatedMessageType
    {
        EMAIL,
        APPOINTMENT,
        CONTACT,
        JOURNAL,
        NOTE,
        TASK,
        DISTRIBUTIONLIST,
    }

    [Serializable]
    public enum ENCRYPTED_DATA_BUF_TYPE
    {
        INTERNAL_ENCRYPTED,
    }

    [Serializable]
    public enum mEncryptionType
    {
        CompressibleBlock,
        StrongEncryption,
        None,
        SearayStreamBaseEncrypion,
        SearayStreamBaseEncrypionStrong,
        Altware32Bit,
    }

    public static class EmailConstants
    {
        public static int MAX_PAGE_SIZE;
        public static int NDB_CRYPT_CYCLIC;
        public static int NDB_CRYPT_CYCLIC_XBLOCK;
        public static int NDB_CRYPT_NONE;
        public static int NDB_CRYPT_NONE_XBLOCK;
        public static int NDB_CRYPT_PERMUTE;
        public static int NDB_CRYPT_PERMUTE_XBLOCK;
    }
}
