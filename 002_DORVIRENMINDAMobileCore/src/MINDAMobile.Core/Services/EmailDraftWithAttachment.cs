/*
 * Holds an email draft's recipients, subject and body, and the path and name of one attachment.
 */
namespace DORVIREN.MINDAMobile.Core.Services
{
    public class EmailDraftWithAttachment
    {
        public string[] Recipients { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string AttachmentPath { get; set; }

        public string AttachmentName { get; set; }
    }
}
