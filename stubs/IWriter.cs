// Stand-in for the host's writer contract (TORTEZA.Writer.IWriter and SysWriterCommon), which is not
// in this repository: only the names that the writer interfaces of TORTEZA.Writer.IMailboxWriter use.
namespace TORTEZA.Writer.IWriter
{
    /// <summary>Base of every mailbox writer.</summary>
    public interface IWriter
    {
    }

    /// <summary>Parameters a writer was created with.</summary>
    public class CreateParams
    {
    }
}

namespace TORTEZA.Writer.SysWriterCommon
{
    /// <summary>Parameters for creating a mailbox writer.</summary>
    public class CreateMailboxWriterParams
    {
    }
}
