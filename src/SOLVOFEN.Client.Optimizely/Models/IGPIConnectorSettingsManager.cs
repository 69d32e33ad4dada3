/*
 * Declares loading one settings record by Guid or all records, and deleting one by Guid or all.
 */
using System;
using System.Collections.Generic;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public interface IGPIConnectorSettingsManager
    {
        AlteviaSettings LoadSettings(Guid settingId);
        IEnumerable<AlteviaSettings> LoadSettings();
        void DeleteSettings(Guid settingId);
        void DeleteAllSettings();

    }
}
