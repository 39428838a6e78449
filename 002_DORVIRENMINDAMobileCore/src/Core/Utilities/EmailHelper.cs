/*
 * Declares an overridable database zip directory that returns null unless a subclass overrides it.
 */
using System.IO.Compression;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public class EmailHelper
    {
        public virtual string DatabaseZipDirectoryOverride => null;
    }
}
