/*
 * Keeps one AlteviaSettings object in memory: GetCurrentSettings returns whatever
 * SetCurrentSettings or the public setter last stored, or null before either has run.
 */
using EPiServer.Security;
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely
{
    public class AlteviaApiService : IAlteviaApiService
    {
        public AlteviaSettings CurrentSettings { get; set; }

        public bool IsInitialized
        {
            get;
        }

        public AlteviaApiService()
        {                    
            // IsInitialized is only set here, so it is true for every instance.
            IsInitialized = true;
        }

        public AlteviaSettings GetCurrentSettings()
        {
            return CurrentSettings;
        }
        public void SetCurrentSettings(AlteviaSettings alteviaSettings)
        {
            CurrentSettings = alteviaSettings;
        }
    }
}
