/*
 * Holds one named set of connector settings: API credentials, endpoint, notification choices and
 * publish setting. The settings manager stores it in the Dynamic Data Store, and it is written as
 * camelCase JSON under either serializer. A new instance starts as "Default" with the client's
 * default API URL, notifications off and notification users set to "current". This is the record
 * the manager saves when the store is empty.
 */
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Text.Json.Serialization;
using SOLVOFEN.Client.API;

namespace SOLVOFEN.Client.Optimizely.Models
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class AlteviaSettings
    {
        [JsonProperty(PropertyName = "id")]
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
        [JsonProperty(PropertyName = "apiKey")]
        [JsonPropertyName("apiKey")]
        public string ApiKey { get; set; }
        [JsonProperty(PropertyName = "secretKey")]
        [JsonPropertyName("secretKey")]
        public string SecretKey { get; set; }
        [JsonProperty(PropertyName = "name")]
        [JsonPropertyName("name")]
        public string Name { get; set; } = "Default";

        /// <summary>
        /// Keeps the API client's default URL until a saved value replaces it.
        /// </summary>
        [JsonProperty(PropertyName = "apiUrl")]
        [JsonPropertyName("apiUrl")]
        public string ApiUrl { get; set; } = AlteviaApiClient.DefaultApiUrl;
        [JsonProperty(PropertyName = "sendNotifications")]
        [JsonPropertyName("sendNotifications")]
        public bool SendNotifications { get; set; } = false;
        [JsonProperty(PropertyName = "notificationUsers")]
        [JsonPropertyName("notificationUsers")]
        public string NotificationUsers { get; set; } = "current";

        [JsonProperty(PropertyName = "publishSetting")]
        [JsonPropertyName("publishSetting")]
        public ALTEVIAPublishSetting PublishSetting { get; set; }
    }
}
