using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>An email to hand to the phone's mail app: plain and HTML bodies, and files to attach (name, path).</summary>
    public class HtmlEmailWithAttachmentsDraft
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public string HtmlBody { get; set; }

        public Dictionary<string, string> FileAttachments { get; set; }
    }
}
