// Stand-in for the maker's mail helper library (TORTEZA.SysMessagingHelper), which is not in this
// repository: only GetMD5Value, which the mail mapper calls to give each mail an identifying hash.
using System;
using System.Security.Cryptography;
using System.Text;

namespace TORTEZA.SysMessagingHelper
{
    public class MailManipulator
    {
        /// <summary>
        /// MD5, as hex, over the fields that identify a mail: sender, recipients, subject, sent
        /// time and message id. The mail is taken as dynamic because this project cannot see the
        /// item classes.
        /// </summary>
        public string GetMD5Value(dynamic p_objMail)
        {
            string strKey = string.Join("\u0001", (string)p_objMail.SenderEmailAddress, (string)p_objMail.To,
                (string)p_objMail.CC, (string)p_objMail.Subject, ((DateTime)p_objMail.SentOn).ToString("o"),
                (string)p_objMail.InternetMessageID);
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strKey)));
        }
    }
}
