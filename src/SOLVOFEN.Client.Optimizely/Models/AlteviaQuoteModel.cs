/*
 * Describes a quote request for serialization: a name, notes, source and target languages, the
 * chosen page, block and catalog ids, and tree nodes. Each property carries matching names for
 * both Newtonsoft.Json and System.Text.Json, so either serializer reads and writes the same
 * camelCase keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SOLVOFEN.Client.API.Contracts;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class AlteviaQuoteModel
    {
        [JsonProperty(PropertyName = "id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "notes")]
        [JsonPropertyName("notes")]
        public string Notes { get; set; }
        [JsonProperty(PropertyName = "sourceLanguage")]
        [JsonPropertyName("sourceLanguage")]
        public string SourceLanguage { get; set; }
        [JsonProperty(PropertyName = "targetLanguages")]
        [JsonPropertyName("targetLanguages")]
        public List<string> TargetLanguages { get; set; }
        /// <summary>
        /// Selected ids are kept as strings, with one list per content kind.
        /// </summary>
        [JsonProperty(PropertyName = "selectedPageIds")]
        [JsonPropertyName("selectedPageIds")]
        public List<string> SelectedPageIds { get; set; }
        [JsonProperty(PropertyName = "selectedBlockIds")]
        [JsonPropertyName("selectedBlockIds")]
        public List<string> SelectedBlockIds { get; set; }
        [JsonProperty(PropertyName = "selectedCatalogIds")]
        [JsonPropertyName("selectedCatalogIds")]
        public List<string> SelectedCatalogIds { get; set; }
        [JsonProperty(PropertyName = "treeNodes")]
        [JsonPropertyName("treeNodes")]
        public List<TreeNode> TreeNodes { get; set; }
        /// <summary>
        /// The internal setter lets only code in this assembly assign the user. Other callers can
        /// only read it.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        [JsonPropertyName("user")]
        public string User { get; internal set; }
    }
}
