/*
 * Lets users in the two virtual roles manage translation quotes held by a remote service: browse
 * content trees, create or extend a quote with selected items, submit, import translations, close
 * or delete it, and maintain the settings records behind it. Almost every action first loads a
 * settings record by id from ALTEVIASettingsManager.Instance and stores it through the
 * alteviaSettings property. It then builds a fresh AlteviaApiClient from that record's keys and
 * API URL before calling the service. Content trees and notifications go through ConnectorModels.
 * Each selected item becomes a document through ALTEVIATranslatableItem, which also reports the
 * content ids the item uses so those are sent as well. The itemsSent set keeps an id from being
 * sent twice by one controller instance.
 */
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SOLVOFEN.Client.API;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.API.Requests;
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely.Controllers
{
    /// <summary>
    /// Every action needs one of the two roles; Settings, SaveSettings and DeleteSettings add their
    /// own attribute for the admin role alone, which ASP.NET Core combines with this one, so only
    /// admins reach them.
    /// </summary>
    [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
    public class AlteviaApiController : Controller
    {
        /// <summary>
        /// Replaced by nearly every action with a client built from the settings just loaded. It
        /// stays null if the constructor finds no settings.
        /// </summary>
        private AlteviaApiClient ApiClient;
        private IAlteviaApiService alteviaApiService;
        /// <summary>
        /// Ids already sent as documents by this controller instance; shared across all recursion
        /// levels of AddItemForTranslation.
        /// </summary>
        private HashSet<string> itemsSent = new HashSet<string>();
        /// <summary>
        /// Has no backing field: each get and set goes to alteviaApiService, so the service must be
        /// assigned before this property is first touched.
        /// </summary>
        public AlteviaSettings alteviaSettings
        {
            get
            {
                return alteviaApiService.GetCurrentSettings();
            }
            set
            {
                alteviaApiService.SetCurrentSettings(value);
            }
        }

        /// <summary>
        /// A null argument falls back to a new AlteviaApiService, so the property below always has
        /// a service to call.
        /// </summary>
        public AlteviaApiController(IAlteviaApiService _alteviaService)
        {
            if (_alteviaService == null)
            {
                alteviaApiService = new AlteviaApiService();
            }
            else
            {
                alteviaApiService = _alteviaService;
            }
            // GetSettings with no id keeps settings the service already holds, or else takes the
            // first saved record. If none exist this is null and ApiClient is left unset.
            alteviaSettings = GetSettings();
            // This overload is given no ApiUrl, unlike the clients the actions build.
            if (alteviaSettings != null)
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey);
        }

        // GET: AlteviaApi
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        [HttpGet]
        public async Task<IActionResult> Dashboard(string settingsId=null)
        {
            // A null, empty or empty-Guid id keeps the current settings; any other id must parse
            // as a Guid or Guid.Parse throws.
            LoadSettingsOrDefault(settingsId);
            if (alteviaSettings != null)
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey);

            return View(new AlteviaApiModel());
        }
        // GET: AlteviaApi/NewQuote
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        [HttpGet]
        public async Task<IActionResult> NewQuote(string settingsId=null)
        {
            LoadSettingsOrDefault(settingsId);
            if(alteviaSettings!=null)
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey);

            return View(new AlteviaApiModel());
        }
        //Get: AlteviaApi/Settings
        [Authorize(Roles = "ALTEVIAAdminVirtualRole")]
        [HttpGet]
        public async Task<IActionResult> Settings()
        {
            return View(new AlteviaApiModel());
        }
        //Get: AlteviaApi/RelatedContent
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        [HttpGet]
        public async Task<IActionResult> RelatedContent(int id)
        {
            return View(new AlteviaApiModel());
        }

        // GET: AlteviaApi/GetRelatedContent/{id}
        [HttpGet]
        public IEnumerable<TreeNode> GetRelatedContent([FromQuery] Guid settingsId, [FromQuery] int id)
        {
            // The settings and client built here are rebuilt again inside GetContentList from the
            // same id.
            alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
            ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
            // The int is cast to ulong unchecked, so a negative id such as -1 becomes
            // 18446744073709551615.
            var relatedContent = GetContentList((ulong)id, settingsId.ToString()).ToList();
            return relatedContent;
        }

        /// <summary>
        /// Chooses the settings record for the page views and GetSettings; an explicit id wins over
        /// whatever the service currently holds.
        /// </summary>
        private void LoadSettingsOrDefault(string settingsId)
        {
            // The empty Guid's string form is treated like a missing id and falls through to the
            // default branch.
            if (!string.IsNullOrEmpty(settingsId) && (Guid.Empty.ToString() != settingsId))
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(Guid.Parse(settingsId));
            }
            else
            {
                // Existing settings are kept; only when none are held is the first saved record
                // used. With no saved records, alteviaSettings stays null.
                if (alteviaSettings == null)
                {
                    var allSettings = ALTEVIASettingsManager.Instance.LoadAllSettings();
                    if (allSettings.Count() > 0)
                    {
                        alteviaSettings = allSettings.First();
                    }
                }
            }
        }

        [HttpPost]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        // POST: AlteviaApi/CreatePackage
        public async Task<Quote> CreatePackage(Guid settingsId, [FromBody] AlteviaQuoteModel _quote)
        {
            // Any exception, including a settings id with no record, ends in the catch and the
            // caller receives null.
            try
            {
                alteviaSettings =  ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var log = string.Empty;
                // PackageCount sums the selected page and block ids only. It is computed before
                // the lists below are merged, so the merging does not change it.
                Quote newquote = await ApiClient.CreateQuote(new Quote
                {
                    Name = _quote.Name,
                    Notes = _quote.Notes,
                    CreatedBy = User.Identity.Name,
                    SourceLanguage = _quote.SourceLanguage,
                    TargetLanguages = _quote.TargetLanguages,
                    PackageCount = _quote.SelectedBlockIds.Count + _quote.SelectedPageIds.Count
                });

                // This is the model's own page list, not a copy. The AddRange calls grow
                // _quote.SelectedPageIds itself, so pages come first, then blocks, then catalog
                // ids.
                List<string> allSelectedItems = _quote.SelectedPageIds;
                allSelectedItems.AddRange(_quote.SelectedBlockIds);
                allSelectedItems.AddRange(_quote.SelectedCatalogIds);
                // Sends each selected item and, recursively, the content it uses, before the tree
                // structure is saved.
                log = await AddItemForTranslation(_quote, log, newquote, allSelectedItems);

                //Save package structure
                await ApiClient.SavePackages(newquote.ID.Value, new SavePackageFilesRequest { UserName = User.Identity.Name, Packages = _quote.TreeNodes.ToArray() });
                // The quote returned by the service, with its ID, goes back to the caller.
                return newquote;
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks item ids depth first: each new id gets one document saved to the quote, then the
        /// ids that item uses are walked the same way. The shared itemsSent set stops repeats and
        /// loops. For example, if page 5 uses block 12 and block 12 uses page 5, then 5 is sent, 12
        /// is sent by the recursive call, and 5 is skipped there.
        /// </summary>
        private async Task<string> AddItemForTranslation(AlteviaQuoteModel _quote, string log, Quote newquote, List<string> allSelectedItems)
        {
            foreach (var itemId in allSelectedItems)
            {
                // HashSet.Add returns false for an id already present, so duplicates in the list
                // and ids reached through several paths are skipped.
                if (!itemsSent.Add(itemId))
                    continue;
                var requests = new List<SaveDocumentsRequest>();

                // The break at the end of this loop stops it after its first pass. Each item
                // therefore gets one document, for the first target language. An empty
                // TargetLanguages sends nothing for the item and does not follow its used content.
                foreach (var targetLanguage in _quote.TargetLanguages)
                {
                    var translatableItem = new ALTEVIATranslatableItem(itemId, _quote.SourceLanguage, targetLanguage);
                    // The log out value is overwritten for every item. The returned log is the one
                    // from the last document built at this level.
                    var documentsForLanguage = new SaveDocumentsRequest { Documents = new List<Document> { translatableItem.CreateXliffFile(out log) }, UserName = _quote.User };
                    requests.Add(documentsForLanguage);
                    // Saving happens before recursing, so an item's document reaches the quote
                    // ahead of the content it uses.
                    await ApiClient.SaveDocuments(newquote.ID.Value, requests);
                    var exceptions = string.Empty;
                    // The log returned by the recursive call is not kept.
                    await AddItemForTranslation(_quote, log, newquote, translatableItem.GetUsedContentIds(out exceptions).ToList());
                    break;
                }
            }

            return log;
        }

        // GET: AlteviaApiController/GetQuotes/{settingsId}
        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public async Task<List<Quote>> GetQuotes(string settingsId = "")
        {
            try
            {
                // Settings are reloaded only when none are held or the held id differs, and only
                // if a non-empty id was given. An empty id keeps the current settings.
                if ((alteviaSettings == null) || ((alteviaSettings != null) && (alteviaSettings.Id.ToString() != settingsId)))
                {
                    if (!string.IsNullOrEmpty(settingsId))
                    {
                        alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(Guid.Parse(settingsId));
                    }
                }

                // If no settings are held, the client from the constructor or an earlier call is
                // used unchanged.
                if (alteviaSettings != null)
                    ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);

                return await ApiClient.GetQuotes();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // POST AlteviaApiController/ImportTranslations/{id}
        [HttpPost]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public async Task<string> ImportTranslations(Guid settingsId, [FromBody] int idQuote)
        {
            // An idQuote of 0 returns the empty string without contacting the service.
            string res = string.Empty;
            if (idQuote != 0)
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                // The quote is found in the full quote list only to read its source language ISO
                // code for each document.
                var quote = (await ApiClient.GetQuotes()).Where(q => q.ID == idQuote).FirstOrDefault();

                var documents = await ApiClient.GetDocuments(idQuote);

                foreach (var doc in documents)
                {
                    // The document's ID and Language identify which content item and which
                    // translation to write.
                    var translatableItem = new ALTEVIATranslatableItem(doc.ID, quote.SourceLanguageISOCode, doc.Language);
                    // The publish setting is applied before Translate so the import follows the
                    // selected settings record.
                    translatableItem.SetPublishSetting(alteviaSettings.PublishSetting);
                    translatableItem.Translate(doc);
                }
                // For example, three returned documents give "3 items imported in total.", which
                // also becomes the notification body.
                res = $"{documents.Count} items imported in total.";
                if (alteviaSettings.SendNotifications)
                {
                    ConnectorModels connector = new ConnectorModels(ApiClient);
                    connector.SendNotification("Translated items imported", res, alteviaSettings.NotificationUsers);
                }
            }
            return res;
        }

        [HttpPost]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public async Task<bool> SaveQuote(Guid settingsId, [FromBody] AlteviaQuoteModel _quote)
        {
            // Adds more items to an existing quote; any failure, including a quote id not found in
            // the list, is caught and reported as false.
            try
            {
                string log = string.Empty;
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);

                //Save item
                var quote = ApiClient.GetQuotes().Result.Where(q => q.ID.Value == _quote.Id).FirstOrDefault();

                // As in CreatePackage, the model's page list is extended in place with block and
                // catalog ids.
                var allSelectedItems = _quote.SelectedPageIds;
                allSelectedItems.AddRange(_quote.SelectedBlockIds);
                allSelectedItems.AddRange(_quote.SelectedCatalogIds);

                log = await AddItemForTranslation(_quote, log, quote, allSelectedItems);
                // The tree sent by the client is saved as the quote's package structure after the
                // items are added.
                await ApiClient.SavePackages(quote.ID.Value, new SavePackageFilesRequest { UserName = User.Identity.Name, Packages = _quote.TreeNodes.ToArray() });
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks on SubmitQuote with Wait. A failure surfaces as an AggregateException, is caught,
        /// and returns false with no notification sent.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public bool SendQuote(Guid settingsId, [FromBody] int idQuote)
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var task = ApiClient.SubmitQuote(new SubmitQuoteRequest { QuoteID = idQuote, UserName = User.Identity.Name });
                task.Wait();
                if (alteviaSettings.SendNotifications)
                {
                    ConnectorModels connector = new ConnectorModels(ApiClient);
                    connector.SendNotification("Translation quote sent", $"Quote has been sent for translation by {User.Identity.Name}.", alteviaSettings.NotificationUsers);
                }
                // After Wait returns without throwing, this is true.
                return task.IsCompletedSuccessfully;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        [HttpPut]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public bool CloseProject(Guid settingsId, [FromBody] int idQuote)
        {
            try
            {
                // Same blocking pattern as SendQuote: the notification goes out only after
                // CloseQuote finishes without error.
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var task = ApiClient.CloseQuote(idQuote);
                task.Wait();
                if (alteviaSettings.SendNotifications)
                {
                    ConnectorModels connector = new ConnectorModels(ApiClient);
                    connector.SendNotification("Translation project closed", $"The project has been closed by {User.Identity.Name}.", alteviaSettings.NotificationUsers);
                }
                return task.IsCompletedSuccessfully;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        [HttpPost]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole")]
        public bool SaveSettings([FromBody] AlteviaSettings _settings)
        {
            try
            {
                // Returns the manager's own result; an exception becomes false.
                return ALTEVIASettingsManager.Instance.SaveSettings(_settings);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        [Authorize(Roles = "ALTEVIAAdminVirtualRole")]
        [HttpDelete]
        public bool DeleteSettings([FromBody] Guid settingsId)
        {
            try
            {
                // Reports true whenever the manager call does not throw.
                ALTEVIASettingsManager.Instance.DeleteSettings(settingsId);
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        [HttpDelete]
        public bool DeletePackage(Guid settingsId, [FromBody] int idQuote)
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                ApiClient.DeleteQuote(idQuote);
                // The notification is sent when the record's SendNotifications flag is set.
                if (alteviaSettings.SendNotifications)
                {
                    ConnectorModels connector = new ConnectorModels(ApiClient);
                    connector.SendNotification("Package deleted", $"A translation package has been deleted by {User.Identity.Name}.", alteviaSettings.NotificationUsers);
                }
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        // GET: AlteviaApiController/GetSettings/{settingsId}
        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public AlteviaSettings GetSettings(string settingsId = null)
        {
            // Also called by the constructor with a null id, which picks the held or first saved
            // settings.
            LoadSettingsOrDefault(settingsId: settingsId);
            return alteviaSettings;
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public AlteviaQuoteModel GetQuote(Guid settingsId,int idQuote)
        {
            alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
            ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
            // Both calls block on .Result. A quote id not in the list leaves quote null, and
            // reading its fields throws.
            var quote = ApiClient.GetQuotes().Result.Where(q => q.ID.Value == idQuote).FirstOrDefault();
            var files = ApiClient.GetPackages(idQuote).Result;
            return new AlteviaQuoteModel
            {
                Id = idQuote,
                Name = quote.Name,
                Notes = quote.Notes,
                User = quote.CreatedBy,
                SourceLanguage = quote.SourceLanguage,
                TargetLanguages = quote.TargetLanguages,
                TreeNodes = (files != null) ? files.ToList() : new List<TreeNode>()
            };
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public async Task<IEnumerable<AlteviaSettings>> GetAllSettings()
        {
            // Returns every saved settings record; nothing here is awaited.
            return ALTEVIASettingsManager.Instance.LoadAllSettings();
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<AlteviaLanguageModel> GetAllLanguages()
        {
            // Offers only enabled language branches. Each culture gives its Name as the id, for
            // example "en-GB", and its EnglishName as the label.
            var languages = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled().Select(l => l.Culture);

            return languages.Select(l => new AlteviaLanguageModel { Id = l.Name, Name = l.EnglishName });
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<TreeNode> GetAvailablePages(Guid settingsId, string sourceLanguageStr = "en", string parent = "0")
        {
            try
            {
                // The three GetAvailable actions differ only in the category string passed to
                // GetChildren. LoadItems must run first for the chosen source language, and parent
                // "0" asks for the top of the tree.
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                ConnectorModels connector = new ConnectorModels(ApiClient);
                connector.LoadItems(sourceLanguageStr);
                return connector.GetChildren(0, parent, sourceLanguageStr, "Pages", 0);
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }
        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<TreeNode> GetAvailableCatalogues(Guid settingsId, string sourceLanguageStr = "en", string parent = "0")
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                ConnectorModels connector = new ConnectorModels(ApiClient);
                connector.LoadItems(sourceLanguageStr);
                return connector.GetChildren(0, parent, sourceLanguageStr, "Catalogues", 0);
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<TreeNode> GetAvailableBlocks(Guid settingsId, string sourceLanguageStr = "en", string parent = "0")
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                ConnectorModels connector = new ConnectorModels(ApiClient);
                connector.LoadItems(sourceLanguageStr);
                return connector.GetChildren(0, parent, sourceLanguageStr, "Blocks", 0);
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<string> getSelectedPages(Guid settingsId, int idQuote)
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var docs = ApiClient.GetDocuments(idQuote).Result;
                // Keeps the quote's documents whose DocumentType is "Page" and returns their
                // content ids. Any failure returns null instead of an empty list.
                return docs.Where(doc => doc.DocumentType == "Page").Select(doc => doc.ID).ToList();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<string> getSelectedBlocks(Guid settingsId, int idQuote)
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var docs = ApiClient.GetDocuments(idQuote).Result;
                // Same as getSelectedPages with DocumentType "Block".
                return docs.Where(doc => doc.DocumentType == "Block").Select(doc => doc.ID).ToList();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        [HttpGet]
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<string> getSelectedCatalogues(Guid settingsId, int idQuote)
        {
            try
            {
                alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(settingsId);
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var docs = ApiClient.GetDocuments(idQuote).Result;
                // Same as getSelectedPages with DocumentType "Catalog"; the tree action above uses
                // "Catalogues" as its category string.
                return docs.Where(doc => doc.DocumentType == "Catalog").Select(doc => doc.ID).ToList();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists a quote's package files through ConnectorModels. An empty settingsId uses the
        /// parameterless LoadSettings overload, and a non-empty one must parse as a Guid.
        /// </summary>
        [Authorize(Roles = "ALTEVIAAdminVirtualRole,ALTEVIATranslatorVirtualRole")]
        public IEnumerable<TreeNode> GetContentList(ulong quoteId, string settingsId = "")
        {
            try
            {
                if (string.IsNullOrEmpty(settingsId))
                {
                    alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings();
                }
                else
                {
                    alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings(Guid.Parse(settingsId));
                }
                ApiClient = new AlteviaApiClient(alteviaSettings.ApiKey, alteviaSettings.SecretKey, alteviaSettings.ApiUrl);
                var connector = new ConnectorModels(ApiClient);
                return connector.ListPackageFiles(quoteId, true);
            }
            catch (Exception exc)
            {
                // Only the message is kept; the new exception carries neither the original type
                // nor the inner exception.
                throw new Exception(exc.Message);
            }
        }
    }
}
