/*
 * Holds shared constant values in nested classes: operation labels, two autodiscover endpoints, a
 * timeout, a certificate thumbprint, registry key and value names, integer error codes, a
 * directory search base and a property name. The fields are public static but not readonly, so an
 * assignment anywhere changes the value for every later reader.
 */
using System;

namespace TORTEZA.ExchangeEwsWriter
{
    internal static class Constants
    {
        public class General
        {
            public static string ExchangeImport = "Exchange-Import";
            public static string ExchangeExport = "Exchange-Export";

            public static string ArchiveAutodiscoverUrl = "https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc";
            public static string ArchiveAutodiscoverTestUrl = "https://testexo.protection.outlook.com/autodiscover/autodiscover.svc";
            /// <summary>
            /// 180000 milliseconds is 180 seconds, or three minutes.
            /// </summary>
            public static int TimeoutMilliseconds = 180000;

            public static string ExchangeOnlineCertificateThumbprint = "FCC38045CF8CD2836ED61E47D3DA0098E8B3E287";

            //Code to handle RCP Configuration Items
            //Registry constants
            public static string RCPConfigurationRegistry = @"SYSTEM\RCPExchangeConfiguration";
            /// <summary>
            /// These are value names looked up under the registry key path above, not the settings
            /// themselves.
            /// </summary>
            public static string RCPFilterFilesInChats = "FilterFilesInChats";
            public static string RCPFilterVoiceMessages = "FilterVoiceMessages";
            public static string RCPFilterVideoCalls = "FilterVideoCalls";
            public static string RCPFilterCallEvents = "FilterCallEvents";
        }

        /// <summary>
        /// Derives from Exception, yet its only members are static integer codes.
        /// </summary>
        public class ExchangeExceptions : Exception
        {
            public static int FolderNotFoundError = -2147221233;
            public static int RecepientRightsNotFound = -2147221232;
        }

        public class LDAP
        {
            /// <summary>
            /// An LDAP distinguished name, ordered from the most specific unit up to the root
            /// domain components.
            /// </summary>
            public static string GALBaseSearch = "OU=Microsoft Exchange Hosted Organizations,DC=PROD,DC=OUTLOOK,DC=COM";
        }

        public class UserProperties
        {
            public static string BackupDestinationSize = "BackupDestinationSize";
        }
    }
}
