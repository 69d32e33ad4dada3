/*
 * Declares an empty model type that holds no data or behaviour.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class AlteviaApiModel
    {
    }
}
