using EPiServer.Security;
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely
{
    public class AlteviaApiService : IAlteviaApiService
    {
        public AlteviaSettings _alteviaSettings { get; set; }

        public bool IsInitialized
        {
            get;
        }

        public AlteviaApiService()
        {                    
            IsInitialized = true;
        }

        public AlteviaSettings GetCurrentSettings()
        {
            return _alteviaSettings;
        }
        public void SetCurrentSettings(AlteviaSettings alteviaSettings)
        {
            _alteviaSettings = alteviaSettings;
        }
    }
}
