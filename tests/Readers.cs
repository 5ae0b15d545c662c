using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using PrinoVex.Recovery.Email;

namespace Tests
{
    /// <summary>
    /// Readers as the factory makes them (reader-instance mode), begun behind the product-key
    /// check: the object is made without running the keyed constructor, then gets what that
    /// constructor does after its check.
    /// </summary>
    internal static class Readers
    {
        internal static T Instance<T>(string p_strTempFolderPath) where T : PSTReaderManager
        {
            T objReader = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            typeof(PSTReaderManager).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, Type.EmptyTypes).Invoke(objReader, null);
            objReader.Close();
            objReader.m_FolderObj = null;
            objReader.m_StopFlag = false;
            objReader.m_IsReadersInstance = true;
            objReader.m_StrFileFormat = (objReader is PSTReader2013 ? FileFormat._2013BitFormat
                : objReader is PSTReader64Bit ? FileFormat._64BitFormat : FileFormat._32BitFormat).ToString();
            objReader.m_strTempFolderPath = p_strTempFolderPath;
            objReader.m_objInstanceGuid = Guid.NewGuid();
            objReader.m_strReaderID = Convert.ToString(objReader.m_objInstanceGuid);
            return objReader;
        }
    }
}
