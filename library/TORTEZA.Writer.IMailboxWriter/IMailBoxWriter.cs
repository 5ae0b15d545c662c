using System;
using TORTEZA.Writer.IWriter;

namespace TORTEZA.Writer.IMailboxWriter
{
    public delegate void UserAuthentication( CreateParams p_objCreateParam, Boolean result );
    public delegate void ExportCompleted();

    public interface IMailboxWriter : IWriter.IWriter
    {
        event UserAuthentication eve_UserAuthentication;        
    }

    public interface ImailBoxWriter2 : IMailboxWriter, IWriter.IWriter
    {
        event ExportCompleted OnExportCompleted;
        bool Resume();
        bool StopMailboxWriter();
        object GetSkippedMailList();
    }
}
