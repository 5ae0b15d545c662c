/*
 * Builds PST reader objects for a source file in one of three ways: by a file-type string ("ANSI",
 * "UNICODE" or "UNICODE_2013"), by format detection in PSTReaderManager.CheckFileFormat, or by
 * restoring a reader from a deserialise file. Each public CreateInstance overload copies its
 * arguments into a GenerateInstanceParams object and passes it by ref to GenerateInstance.
 * GenerateInstance picks a branch according to which fields are non-empty. Restored readers come
 * back through the params object's m_objReader2 field, so some overloads read that field instead
 * of the return value. Exceptions caught here are logged as fatal through log4net, and the caller
 * gets a null reader instead of an exception.
 */
namespace PrinoVex.Recovery.Email
{
    using System;
    using System.Linq;
    using System.IO;
    using log4net;
    using log4net.Config;
    using TORTEZA.Reader;
    using TORTEZA.Reader.Reader2;
    using TORTEZA.MailExaminerCommon;

    /// <summary>
    /// Reader factory class
    /// </summary>
    public class OSTReaderFactory : IReaderFactory2
    {
        /// <summary>
        /// Log file
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger("OSTReaderFactory");

        /// <summary>
        /// Internal variable
        /// </summary>
        internal bool m_IsReadersInstance; 

        /// <summary>
        /// Create instance of Reader and return the sameas IReader
        /// </summary>
        /// <param name="p_strPath">Path of PST file</param>
        /// <param name="p_strFileType">PST file type ANSI or UNICODE</param>
        /// <param name="p_strDestFolderPath">Destination folder path for verifying reports</param>
        /// <param name="p_strkey">Product key</param>
        /// <returns>IReader</returns>
        public override IReader CreateInstance(string p_strPath, string p_strFileType, string p_strDestFolderPath, string p_strkey)
        {
            // Stays null if anything below throws, so the caller receives null and only the log
            // records the failure.
            IReader iReader = null;
            // Every entry point sets this flag to true before generating a reader, and
            // GenerateInstance passes it on to CheckFileFormat.
            m_IsReadersInstance = true;
            PSTReaderManager reader = null;
            GenerateInstanceParams objGenInsParams = null;
            try
            {
                // Fields not set here keep the constructor's empty strings. If p_strFileType is
                // null or empty, GenerateInstance skips the explicit type switch and detects the
                // format from the file instead.
                objGenInsParams = new GenerateInstanceParams();
                objGenInsParams.m_strSourcePath = p_strPath;
                objGenInsParams.m_strFileType = p_strFileType;
                objGenInsParams.m_DestFolderPath = p_strDestFolderPath;
                objGenInsParams.m_strkey = p_strkey;

                reader = GenerateInstance(ref objGenInsParams);
                iReader = reader;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. GenerateInstance catches its own errors as
                // well, so this block mainly sees failures while the parameters are being built.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            {
                // Clearing the locals drops only these references; iReader already holds the
                // reader, so the returned value is unaffected.
                reader = null;
                objGenInsParams = null;
            }
            return iReader;
        }

        /// <summary>
        /// Create instance of Reader and return the same as IReader
        /// If file type is not defined by framework will automatically detect it from input file inside
        /// GenerateInstance()
        /// </summary>
        /// <param name="p_strPath">Path of PST file</param>        
        /// <param name="p_strDestFolderPath">Destination folder path for verifying reports</param>
        /// <param name="p_strkey">Product key</param>
        /// <returns>IReader</returns>
        public override IReader CreateInstance(string p_strPath, string p_strDestFolderPath, string p_strkey)
        {
            IReader iReader = null;
            m_IsReadersInstance = true;
            PSTReaderManager reader = null;
            GenerateInstanceParams objGenInsParams = null;
            try
            {
                // No file type is set here, so m_strFileType stays empty. GenerateInstance then
                // takes its detection branch through PSTReaderManager.CheckFileFormat, provided
                // both paths are non-empty.
                objGenInsParams = new GenerateInstanceParams();
                objGenInsParams.m_strSourcePath = p_strPath;
                objGenInsParams.m_DestFolderPath = p_strDestFolderPath;
                objGenInsParams.m_strkey = p_strkey;

                reader = GenerateInstance(ref objGenInsParams);
                iReader = reader;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            {
                objGenInsParams = null;
                reader = null;
            }
            return iReader;
        }

        /// <summary>
        /// Create instance of Reader and return the sameas IReader        
        /// </summary>
        /// <param name="p_objDeSerialiseParams">Deserialise parameters</param>
        /// <param name="p_strkey">Product key</param>
        /// <returns>IReader</returns>
        public override IReader CreateInstance(DeSerialiseParams p_objDeSerialiseParams, string p_strkey)
        {
            IReader iReader = null;
            PSTReaderManager reader = null;
            GenerateInstanceParams objGenInsParams = null;
            m_IsReadersInstance = true;
            try
            {
                // Source path and file type stay empty, so GenerateInstance skips both path-based
                // branches and restores a reader from the deserialise parameters. A null
                // p_objDeSerialiseParams throws two lines below, and the exception is caught here,
                // giving null.
                objGenInsParams = new GenerateInstanceParams();
                objGenInsParams.m_objDeSerialiseParams = p_objDeSerialiseParams;
                objGenInsParams.m_DestFolderPath = p_objDeSerialiseParams.m_strDestinationPath;
                objGenInsParams.m_strkey = p_strkey;

                reader = GenerateInstance(ref objGenInsParams);
                // On the restore route GenerateInstance hands the reader back through m_objReader2
                // on the ref parameter, so that field is read here. When a reader is built, it
                // refers to the same object as the return value.
                iReader = objGenInsParams.m_objReader2;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            {
                reader = null;
                objGenInsParams = null;
            }
            return iReader;
        }

        /// <summary>
        /// Create instance of Reader and return the same as IReader     
        /// </summary>
        /// <param name="p_objCreateInstanceParams">Create module parameters</param>
        /// <param name="p_strkey">Product key</param>
        /// <returns>IReader2</returns>
        public override IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey)
        {
            IReader2 iReader2 = null;
            m_IsReadersInstance = true;
            GenerateInstanceParams objGenInsParams = null;
            PSTReaderManager reader = null;
            try
            {
                objGenInsParams = new GenerateInstanceParams();
                objGenInsParams.m_strkey = p_strkey;                
                // A deserialise file path in the create parameters selects the restore route.
                // Otherwise the create parameters are passed through so CheckFileFormat can
                // receive them when no file type is given.
                if (string.IsNullOrEmpty(p_objCreateInstanceParams.m_strDeSerialiseFilePath))
                {
                    objGenInsParams.m_objCreateParams = p_objCreateInstanceParams;
                    objGenInsParams.m_strSourcePath = p_objCreateInstanceParams.m_strSourcePath;
                    objGenInsParams.m_DestFolderPath = p_objCreateInstanceParams.m_strDestinationPath;
                    objGenInsParams.m_strFileType = p_objCreateInstanceParams.m_strFileType;
                    // On this route the reader is built by the path-based branches, which return
                    // it directly, so the return value is used.
                    reader = GenerateInstance(ref objGenInsParams);
                    iReader2 = reader;                    
                }
                else
                {
                    // Builds deserialise parameters from the create parameters. m_strSourcePath
                    // and m_DestFolderPath on objGenInsParams stay empty, so GenerateInstance
                    // takes its restore branch and the restored reader gets m_strDestinationPath
                    // as its destination.
                    DeSerialiseParams objDeSerialiseParams = new DeSerialiseParams();
                    objDeSerialiseParams.m_strSourcePath = p_objCreateInstanceParams.m_strSourcePath;
                    objDeSerialiseParams.m_strDestinationPath = p_objCreateInstanceParams.m_strDestinationPath;
                    objDeSerialiseParams.m_strType = p_objCreateInstanceParams.m_strFileType;
                    objDeSerialiseParams.m_strDeserialiseFilePath = p_objCreateInstanceParams.m_strDeSerialiseFilePath;
                    objGenInsParams.m_objDeSerialiseParams = objDeSerialiseParams;

                    reader = GenerateInstance(ref objGenInsParams);
                    iReader2 = objGenInsParams.m_objReader2;
                }                
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);               
            }
            finally
            {
                objGenInsParams = null;
                reader = null;
            }
            return iReader2;
        }

        /// <summary>
        /// Return PSTReader object type of IReader using p_objParams object
        /// </summary>
        /// <param name="p_objParams">Instance paramater object</param>
        /// <returns>IReader</returns>
        public PSTReaderManager GenerateInstance(ref GenerateInstanceParams p_objParams)
        {
            PSTReaderManager reader = null;
            m_IsReadersInstance = true;
            IReader2 deSerialisReader = null;
            
            try
            {
                // This first branch needs the source path, file type and destination all
                // non-empty; for example, ANSI with both paths set builds a PSTReader32Bit. A type
                // string matching no case leaves reader null, and null is returned without
                // logging.
                if (
                    !string.IsNullOrEmpty(p_objParams.m_strSourcePath) &&
                    !string.IsNullOrEmpty(p_objParams.m_strFileType) &&
                    !string.IsNullOrEmpty(p_objParams.m_DestFolderPath)
                    )
                {
                    if (p_objParams.m_strFileType != null)
                    {
                        switch (p_objParams.m_strFileType)
                        {
                            case "ANSI":
                                reader = new PSTReader32Bit(true, p_objParams.m_DestFolderPath, p_objParams.m_strkey);
                                reader.m_StrFileName = p_objParams.m_strSourcePath;
                                // FileInfo.Length throws when the file does not exist; the catch
                                // below then logs the error and returns null.
                                reader.fileSize = new FileInfo(p_objParams.m_strSourcePath).Length;
                                break;
                            case "UNICODE":
                                reader = new PSTReader64Bit(true, p_objParams.m_DestFolderPath, p_objParams.m_strkey);
                                reader.m_StrFileName = p_objParams.m_strSourcePath;
                                reader.fileSize = new FileInfo(p_objParams.m_strSourcePath).Length;
                                break;
                            case "UNICODE_2013":
                                reader = new PSTReader2013(true, p_objParams.m_DestFolderPath, p_objParams.m_strkey);
                                reader.m_StrFileName = p_objParams.m_strSourcePath;
                                reader.fileSize = new FileInfo(p_objParams.m_strSourcePath).Length;
                                break;
                        }
                    }
                }
                else if (
                        !string.IsNullOrEmpty(p_objParams.m_strSourcePath) &&                        
                        !string.IsNullOrEmpty(p_objParams.m_DestFolderPath)
                        )
                {
                    // With a source and destination but no file type, CheckFileFormat inspects the
                    // file and supplies a reader through its out argument. The file name is set
                    // only when it reports success; on failure, reader holds whatever
                    // CheckFileFormat assigned.
                    if (PSTReaderManager.CheckFileFormat(p_objParams.m_strSourcePath, out reader, m_IsReadersInstance,
                        p_objParams.m_DestFolderPath, p_objParams.m_strkey, p_objParams.m_objCreateParams))
                    {
                        reader.m_StrFileName = p_objParams.m_strSourcePath;
                    }
                }
                else
                {
                    // Readers restored in this branch are built with true for this flag,
                    // independent of the field.
                    bool m_IsReadersInstance = true;
                    // This branch reads m_objDeSerialiseParams, which is null unless a caller set
                    // it. In that case the access throws and the catch returns null. With no
                    // deserialise file path, nothing is built and null is returned.
                    if (!string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strDeserialiseFilePath))
                    {
                        // When destination, source and type are all present, the reader is built
                        // with a destination folder and given the source file name before
                        // deserialising.
                        if (
                            !string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strDestinationPath) &&
                            !string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strSourcePath) &&
                            !string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strType)
                            )
                        {
                            string strType = p_objParams.m_objDeSerialiseParams.m_strType;
                            string destinationPath = p_objParams.m_objDeSerialiseParams.m_strDestinationPath;
                            if (null != strType)
                            {
                                switch (strType)
                                {
                                    case "ANSI":
                                        reader = new PSTReader32Bit(m_IsReadersInstance, destinationPath, p_objParams.m_strkey);
                                        reader.m_StrFileName = p_objParams.m_objDeSerialiseParams.m_strSourcePath;
                                        deSerialisReader = reader;
                                        break;
                                    case "UNICODE":
                                        reader = new PSTReader64Bit(m_IsReadersInstance, destinationPath, p_objParams.m_strkey);
                                        reader.m_StrFileName = p_objParams.m_objDeSerialiseParams.m_strSourcePath;
                                        deSerialisReader = reader;
                                        break;
                                    case "UNICODE_2013":
                                        reader = new PSTReader2013(m_IsReadersInstance, p_objParams.m_DestFolderPath, p_objParams.m_strkey);
                                        reader.m_StrFileName = p_objParams.m_objDeSerialiseParams.m_strSourcePath;
                                        deSerialisReader = reader;
                                        break;
                                }
                            }
                        }
                        else if (
                            !string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strDeserialiseFilePath) &&                            
                            !string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strType)
                            )
                        {
                            // Without destination or source, only the type is needed. The ANSI and
                            // UNICODE readers are built without a destination folder, which the
                            // steps below may fill in afterwards.
                            string strType = p_objParams.m_objDeSerialiseParams.m_strType;
                            if (null != strType)
                            {
                                switch (strType)
                                {
                                    case "ANSI":
                                        reader = new PSTReader32Bit(m_IsReadersInstance, p_objParams.m_strkey);
                                        deSerialisReader = reader;
                                        break;
                                    case "UNICODE":
                                        reader = new PSTReader64Bit(m_IsReadersInstance, p_objParams.m_strkey);
                                        deSerialisReader = reader;
                                        break;
                                    case "UNICODE_2013":
                                        reader = new PSTReader2013(m_IsReadersInstance, p_objParams.m_DestFolderPath, p_objParams.m_strkey);                                        
                                        deSerialisReader = reader;
                                        break;
                                }
                            }
                        }
                        
                        // DeSerialize runs only when the type string matched one of the three
                        // cases; it is given the deserialise file path.
                        if (null != deSerialisReader)
                        {
                            deSerialisReader.DeSerialize(p_objParams.m_objDeSerialiseParams.m_strDeserialiseFilePath);
                        }

                        // A destination on the outer parameters takes precedence over the
                        // deserialise destination. For the CreateParam overload's restore route
                        // the outer one is empty, so m_strDestinationPath is applied.
                        if (!string.IsNullOrEmpty(p_objParams.m_DestFolderPath))
                        {
                            deSerialisReader.m_strDestFolderPath = p_objParams.m_DestFolderPath;
                        }
                        else if (!string.IsNullOrEmpty(p_objParams.m_objDeSerialiseParams.m_strDestinationPath))
                        {
                            deSerialisReader.m_strDestFolderPath = p_objParams.m_objDeSerialiseParams.m_strDestinationPath;
                        }

                        // Storing the reader on the ref parameter lets callers retrieve it as an
                        // IReader2 alongside the PSTReaderManager-typed return value.
                        p_objParams.m_objReader2 = deSerialisReader;
                        deSerialisReader = null;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                // Any reader partly built before the failure is discarded, so callers receive
                // null.
                reader = null;
            }
            return reader;
        }
    }

    /// <summary>
    /// Generate instance parameters
    /// </summary>
    public class GenerateInstanceParams
    {
        #region Properties
        /// <summary>
        /// source file path
        /// </summary>
        internal string m_strSourcePath;

        /// <summary>
        /// Input file type
        /// </summary>
        internal string m_strFileType; 

        /// <summary>
        /// Destination folder path
        /// </summary>
        internal string m_DestFolderPath;

        /// <summary>
        /// Deserialise parameter to read from 
        /// ser file
        /// </summary>
        internal DeSerialiseParams m_objDeSerialiseParams;

        /// <summary>
        /// Create module parameters to go parser
        /// </summary>
        internal CreateParam m_objCreateParams;

        /// <summary>
        /// Reader object
        /// </summary>
        internal IReader2 m_objReader2;

        /// <summary>
        /// License key
        /// </summary>
        internal string m_strkey;
        #endregion
        
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        internal GenerateInstanceParams()
        {
            // Empty strings instead of null make each unset field read as absent to the
            // string.IsNullOrEmpty checks in GenerateInstance. m_objDeSerialiseParams is not
            // assigned here and stays null until a caller sets it.
            m_strSourcePath = string.Empty;
            m_strFileType = string.Empty;
            m_DestFolderPath = string.Empty;
            m_objCreateParams = null;
            m_objReader2 = null;
            m_strkey = string.Empty;
        }
        #endregion
    }
}
