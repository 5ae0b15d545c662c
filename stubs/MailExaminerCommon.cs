// Stand-in for the host's common option types (TORTEZA.MailExaminerCommon), which are not in this
// repository: only the members that the readers read.
using System;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>Which attachments the host wants left out of the items it is given.</summary>
    [Serializable]
    public class AttachFilterOptions
    {
        /// <summary>Leave out every attachment.</summary>
        public bool ExcludeAll;
        /// <summary>Leave out the attachments whose extension is named in ExtToExclude.</summary>
        public bool ExcludeSpecific;
        /// <summary>The extensions to leave out, as the host lists them.</summary>
        public string ExtToExclude;
    }

    /// <summary>Options for getting an item.</summary>
    [Serializable]
    public class GetParams
    {
        /// <summary>A filter that the item's row must pass.</summary>
        public object ObjectFilter;
    }
}
