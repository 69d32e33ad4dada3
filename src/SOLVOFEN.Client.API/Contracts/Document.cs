/*
 * One document of a quote as the translation service exchanges it: GetDocuments returns these, and
 * SaveDocumentsRequest carries them back.
 */
using System;

namespace SOLVOFEN.Client.API.Contracts
{
    public class Document
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public DateTime AddedOn { get; set; }
        public string DocumentType { get; set; }
        // The XLIFF document, base64-encoded UTF-8
        public string Contents { get; set; }
        public string Language { get; set; }
        public DateTime LastModified { get; set; }
    }
}
