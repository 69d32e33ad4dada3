/*
 * A translation quote as returned by GetQuotes and sent to CreateQuote; ID is nullable, so a quote
 * that has no ID yet can still be serialized.
 */
using System.Collections.Generic;

namespace SOLVOFEN.Client.API.Contracts
{
    public class Quote
    {
        public long? ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public string CreatedBy { get; set; }
        public string SourceLanguage { get; set; }
        public string SourceLanguageISOCode { get; set; }
        public List<string> TargetLanguages { get; set; }
        public int PackageCount { get; set; }
        public string Status { get; set; }
    }
}
