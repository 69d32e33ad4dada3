/*
 * Models for listing content with its language versions and the service's languages. An item
 * described by IContentInfo holds one ContentInfoLanguageBranch per version, giving that version's
 * link, language, name, status, and who saved it and when. AlteviaLanguageModel gives a language
 * as an id and a name.
 */
using System;
using System.Collections.Generic;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public interface IContentInfo
    {
        string ID { get; set; }
        string Name { get; set; }
        string ContentType { get; set; }
        List<ContentInfoLanguageBranch> Versions { get; set; }
    }

    public class ContentInfoLanguageBranch
    {
        public int ID { get; set; }
        public string Link { get; set; }
        public string Language { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string SavedBy { get; set; }
        public DateTime SavedOn { get; set; }
    }

    public class AlteviaLanguageModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
