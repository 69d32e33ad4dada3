/*
 * Plain data holder that pairs a quote number with the node ids, source and target languages,
 * user, status, notes and date it records. It has no logic.
 */
using System;
using System.Collections.Generic;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class AlteviaDictionaryModel
    {
        public List<int> NodeIds { get; set; }
        public int QuoteNo { get; set; }
        public DateTime date { get; set; }
        public string NodeName { get; set; }
        public string User { get; set; }
        public string Status { get; set; }
        public string Notes { get; set; }
        public string SourceLanguage { get; set; }
        public List<string> TargetLanguages { get; set; }
    }
}
