using TORTEZA.Writer.SysWriterCommon;

namespace TORTEZA.Writer.IMailboxWriter
{
    public abstract class IMailboxWriterFactory
    {
        public abstract IMailboxWriter CreateInstance( CreateMailboxWriterParams p_objCreateParam );
    }
}
