/*
 * Declares a contract to read and replace the current AlteviaSettings.
 */
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely
{
    public interface IAlteviaApiService
    {
        AlteviaSettings GetCurrentSettings();
        void SetCurrentSettings(AlteviaSettings alteviaSettings);
    }
}
