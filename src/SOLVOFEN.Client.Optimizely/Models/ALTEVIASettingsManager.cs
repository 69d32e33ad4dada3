/*
 * Keeps Altevia connector settings in an Optimizely Dynamic Data Store bound to the
 * AlteviaSettings type, and lets callers save, load, list and delete them. Each call looks up the
 * store again through the Store property. Loading without an id returns the first stored record,
 * or saves and returns a new default record when there is none.
 */
using EPiServer.Data.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class ALTEVIASettingsManager : IGPIConnectorSettingsManager
    {
        private static ALTEVIASettingsManager _instance;

        public ALTEVIASettingsManager()
        {
        }

        public static ALTEVIASettingsManager Instance => _instance == null ? new ALTEVIASettingsManager() : _instance;

        /// <summary>
        /// Looks the store up on every access instead of caching it. The create branch runs only
        /// when no store exists for the type yet.
        /// </summary>
        private static DynamicDataStore Store
        {
            get
            {
                DynamicDataStore dynamicDataStore = typeof(AlteviaSettings).GetStore();
                if (dynamicDataStore == null) dynamicDataStore = typeof(AlteviaSettings).CreateStore();
                return dynamicDataStore;
            }
        }

        /// <summary>
        /// Reports failure through the return value: any exception from the store gives false and
        /// is not rethrown.
        /// </summary>
        public bool SaveSettings(AlteviaSettings settings)
        {
            try
            {
                Store.Save(settings);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public AlteviaSettings LoadSettings()
        {
            var settings = Store.Items<AlteviaSettings>().FirstOrDefault();

            if (settings == null)
            {
                settings = new AlteviaSettings();
                Store.Save(settings);
            }

            return settings;
        }

        public IEnumerable<AlteviaSettings> LoadAllSettings()
        {
            IEnumerable<AlteviaSettings> settings = Store.Items<AlteviaSettings>();
            if (settings == null)
            {
                var defaultSetting = new AlteviaSettings();
                Store.Save(defaultSetting);
                settings = (new List<AlteviaSettings> { defaultSetting });
            }
            return settings;
        }

        public void DeleteAllSettings()
        {
            Store.DeleteAll();
        }

        /// <summary>
        /// An empty Guid falls back to the first-or-default load above instead of a keyed lookup.
        /// </summary>
        public AlteviaSettings LoadSettings(Guid settingId)
        {
            if (settingId == Guid.Empty)
            {
                return LoadSettings();
            }
            return (AlteviaSettings)Store.Load(settingId);
        }

        /// <summary>
        /// Explicit interface version that returns every stored record, while the public
        /// parameterless overload returns just one.
        /// </summary>
        IEnumerable<AlteviaSettings> IGPIConnectorSettingsManager.LoadSettings()
        {
            return Store.LoadAll().Cast<AlteviaSettings>();
        }

        public void DeleteSettings(Guid settingId)
        {
            Store.Delete(settingId);
        }

    }
}
