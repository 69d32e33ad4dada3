/*
 * Wraps one content item from the EPiServer content repository so it can be exported to and
 * imported from XLIFF 1.0. The constructors load the source content into ContentInfo and classify
 * it as Page, Catalog or Block. ToXliff walks the source properties and writes the
 * language-specific, non-ignored ones as trans-units, and CreateXliffFile packs that XML into a
 * base64 Document. Translate decodes such a Document, creates the target language branch, fills it
 * through SetTranslations and saves it with a SaveAction chosen from PublishSetting.
 * GetUsedContentIds and GetParentsIds recurse by building new instances, and Dispose nulls
 * ContentInfo, so no other member may be called after disposal.
 */
using ect.Xliff.XliffUtilities;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Localization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SOLVOFEN.Client.API;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.Optimizely.Extensions;
using static SOLVOFEN.Client.Optimizely.Extensions.AlteviaOptimizelyExtensions;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class ALTEVIATranslatableItem : IGPITranslatable, IDisposable
    {
        /// <summary>
        /// Source-language content that every reading method works from; set by the constructors
        /// and cleared only by Dispose.
        /// </summary>
        private IContent ContentInfo;
        private IContent fragment;
        private bool _disposed = false;
        /// <summary>
        /// Stays empty unless the three-argument constructor falls back to a non-published version;
        /// it then holds the loaded language in brackets, e.g. "[en]", and CreateXliffFile appends
        /// it to the document title.
        /// </summary>
        private string differentSource = "";

        /// <summary>
        /// An id containing both "_" and "-" loads the source from the text before the first "_"
        /// and takes TranslatedContent from a writable clone of the full id. Any other id, e.g.
        /// "42", serves as both source and clone.
        /// </summary>
        public ALTEVIATranslatableItem(string idContent)
        {
            ContentID = idContent;
            
            var loader = ServiceLocator.Current.GetInstance<IContentLoader>();
            if (ContentID.IndexOf("_") > -1 && ContentID.IndexOf("-") > -1)
            {
                ContentInfo = loader.Get<IContent>(new ContentReference(ContentID.Split('_')[0]));
                TranslatedContent = (IContent)loader.Get<ContentData>(new ContentReference(ContentID)).CreateWritableClone();
            }
            else
            {
                ContentInfo = loader.Get<IContent>(new ContentReference(ContentID));
                TranslatedContent = (IContent)((ContentData)ContentInfo).CreateWritableClone();
            }

            // Both languages come from the loaded items, not from a parameter, so in the plain-id
            // branch they are always equal.
            SourceLanguage = ContentInfo.Property.LanguageBranch;
            TargetLanguage = TranslatedContent.Property.LanguageBranch;

            // PageData or any subclass gives "Page"; otherwise a content link whose provider name
            // contains "Catalog" gives "Catalog"; everything else gives "Block". GetSaveAction and
            // Translate compare against these exact strings.
            ContentType = (ContentInfo.GetType().IsSubclassOf(typeof(PageData)) || ContentInfo.GetType() == typeof(PageData))
                                          ? "Page"
                                          : (ContentInfo.ContentLink.ProviderName != null && ContentInfo.ContentLink.ProviderName.Contains("Catalog"))
                                          ? "Catalog"
                                          : "Block";
        }

        /// <summary>
        /// Tries to load the version published in sourceLanguage. This constructor never sets
        /// TranslatedContent, so Translate must run before Publish on such an instance.
        /// </summary>
        public ALTEVIATranslatableItem(string idContent, string sourceLanguage, string targetLanguage)
        {
            ContentID = idContent;
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;

            //Get Published version of a Page
            LoaderOptions specific = new LoaderOptions
            {
                LanguageLoaderOption.Specific(new CultureInfo(sourceLanguage))
            };

            IContentLoader contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            ContentVersion publishedInformation = ServiceLocator.Current.GetInstance<IContentVersionRepository>().LoadPublished(new ContentReference(ContentID), sourceLanguage);
            if (publishedInformation == null)
            {
                // With no published version in the requested language, the item loads without a
                // language option. Its own language then becomes SourceLanguage and is marked in
                // the title. E.g. a request for "de" that loads an "en" version gives
                // SourceLanguage "en" and differentSource "[en]".
                ContentInfo = contentLoader.Get<IContent>(ContentReference.Parse(ContentID));
                if (ContentInfo == null)
                {
                    throw new Exception(string.Format("ContentInfo for {0} is NULL.", idContent));
                }

                differentSource = string.Format("[{0}]", ContentInfo.Property.LanguageBranch);
                SourceLanguage = ContentInfo.Property.LanguageBranch;

                // When the caller asked for equal source and target languages, the target follows
                // the fallback language so the two stay equal.
                if (sourceLanguage == targetLanguage)
                {
                    TargetLanguage = ContentInfo.Property.LanguageBranch;
                }
            }
            else
            {
                // The Specific option ties the load of the published link to the requested source
                // culture.
                ContentInfo = contentLoader.Get<IContent>(publishedInformation.ContentLink, specific);
            }

            ContentType = (ContentInfo.GetType().IsSubclassOf(typeof(PageData)) || ContentInfo.GetType() == typeof(PageData))
                                          ? "Page"
                                          : (ContentInfo.ContentLink.ProviderName != null && ContentInfo.ContentLink.ProviderName.Contains("Catalog"))
                                          ? "Catalog"
                                          : "Block";
        }


        public string ContentID { get; private set; }

        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }
        public string ContentType { get; set; }
        
        /// <summary>
        /// Property names that ToXliff never exports and that Translate never copies as defaults
        /// into a new branch; matching is exact and case-sensitive through List.Contains.
        /// </summary>
        private List<string> ignoredPropertiesList = new List<string>{
            "PagePendingPublish",
            "PageWorkStatus",
            "PageSaved",
            "PageChanged",
            "PageChangedOnPublish",
            "PageStartPublish",
            "PageStopPublish",
            "PageCreated",
            "PageShortcutType",
            "PageShortcutLink",
            "PageTargetFrame",
            "CreatedBy",
            "PageLinkID",
            "PageChangedBy",
            "PageURLSegment",
            "PageLanguageID",
            "PageCreatedBy",
            "PageLinkURL",
            "PageLanguageBranch",
            "BlockPendingPublish",
            "BlockWorkStatus",
            "BlockSaved",
            "BlockChanged",
            "BlockChangedOnPublish",
            "BlockStartPublish",
            "BlockStopPublish",
            "BlockCreated",
            "BlockShortcutType",
            "BlockShortcutLink",
            "BlockTargetFrame",
            "CreatedBy",
            "BlockLinkID",
            "BlockChangedBy",
            "BlockURLSegment",
            "BlockLanguageID",
            "BlockCreatedBy",
            "BlockLinkURL",
            "BlockLanguageBranch"
        };

        public List<string> IgnoredPropertiesList { get => ignoredPropertiesList; set => ignoredPropertiesList = value; }
        /// <summary>
        /// Filled by Translate with the units decoded from the incoming document.
        /// </summary>
        public List<XliffTransUnit> Translations { get; set; }
        /// <summary>
        /// Holds the writable clone from the one-argument constructor, and is replaced in Translate
        /// by the new language branch; Publish saves whatever it holds.
        /// </summary>
        public IContent TranslatedContent { get; private set; }
        public PageData TranslatedPage { get; set; }
        public BlockData TranslatedBlock { get; set; }
        /// <summary>
        /// Read only by GetSaveAction; Publish and SetPublishSetting assign it.
        /// </summary>
        public ALTEVIAPublishSetting PublishSetting { get; set; }

        #region general information
        /// <summary>
        /// Builds the export Document. The title is the content name with every character invalid
        /// in file names replaced by "_", plus differentSource. E.g. name "A/B" with fallback
        /// "[en]" on page 42 gives title "A_B[en]" and file name "Page-42-A_B[en].xml".
        /// </summary>
        public Document CreateXliffFile(out string log)
        {
            var xliff = ToXliff(out log);
            string invalid = new string(Path.GetInvalidFileNameChars());
            Regex r = new Regex(string.Format("[{0}]", Regex.Escape(invalid)));

            var docTitle = string.Format("{0}{1}", r.Replace(ContentInfo.Name, "_"), differentSource);

            // The XML is encoded as UTF-8 and then as base64 into Contents; ConvertFromXliff
            // reverses exactly these two steps.
            var xliffBytes = Encoding.UTF8.GetBytes(xliff);

            var xliffBase64 = Convert.ToBase64String(xliffBytes);
            // Language carries the target language, and Translate accepts a document only when
            // this value equals its own TargetLanguage.
            return new Document()
            {
                ID = ContentID,
                Title = docTitle,
                FileName = string.Format("{0}-{1}-{2}.xml", ContentType, ContentID, docTitle),
                AddedOn = DateTime.UtcNow,
                DocumentType = ContentType,
                Contents = xliffBase64,
                Language = this.TargetLanguage,
                LastModified = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Writes an xliff root holding one file element with an empty header and a body of
        /// trans-units. propertyErrors receives the running per-property log both on success and
        /// when an exception escapes.
        /// </summary>
        public string ToXliff(out string propertyErrors)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.Encoding = Encoding.UTF8;

            StringBuilder stringBuilder = new StringBuilder();
            string xliff = string.Empty;

            string log = string.Empty;
            StringWriterWithEncoding stringWriter = null;
            try
            {
                stringWriter = new StringWriterWithEncoding(stringBuilder, Encoding.UTF8);

                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, writerSettings))
                {
                    // Passing true writes standalone="yes" in the XML declaration.
                    xmlWriter.WriteStartDocument(true);
                    xmlWriter.WriteStartElement("xliff");
                    xmlWriter.WriteAttributeString("version", "1.0");
                    xmlWriter.WriteStartElement("file");

                    // Pages use their LinkURL as the original attribute; every other type uses the
                    // content link's string form.
                    if (ContentInfo.GetType().IsSubclassOf(typeof(PageData)) || ContentInfo.GetType() == typeof(PageData))
                        xmlWriter.WriteAttributeString("original", ((PageData)ContentInfo).LinkURL);
                    else
                        xmlWriter.WriteAttributeString("original", ContentInfo.ContentLink.ToString());

                    xmlWriter.WriteAttributeString("source-language", SourceLanguage);
                    xmlWriter.WriteAttributeString("target-language", TargetLanguage);
                    xmlWriter.WriteAttributeString("datatype", "plaintext");
                    xmlWriter.WriteAttributeString("item-path", string.Format("{0}-{1}", ContentInfo.Name, ContentID));
                    xmlWriter.WriteAttributeString("tool", "ALTEVIA-TranslationServicesConnector-Episerver");
                    xmlWriter.WriteAttributeString("SOLVOFEN-version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    xmlWriter.WriteAttributeString("CMS-version", EPiServer.Shell.Paths.ToClientResource("CMS", ""));
                   
                    xmlWriter.WriteStartElement("header");
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("body");

                    // lastKey holds context about the property being processed so that the outer
                    // catch can name where the failure happened.
                    string lastKey = string.Empty;
                    string logPropValue = string.Empty; 
                    // Log entries are separated by " ### ", and newlines inside exception text are
                    // replaced by " # " so each entry stays on one line.
                    string logPropValueSeparator = " # ";
                    string logExceptionSeparator = " ### ";
                    try
                    {
                        // Per key: a missing property is logged as KEY NOT FOUND; an ignored,
                        // dynamic or non-language-specific one is logged as DO NOT TRANSLATE;
                        // otherwise it is converted. A conversion failure is logged and the loop
                        // moves on to the next key.
                        foreach (var propKey in GetPropertiesKeys())
                        {
                            var prop = GetProperty(propKey);
                            if (prop != null)
                            {
                                lastKey = string.Format("Key Type: {0} - Key Name: {1}", ContentType, propKey);

                                if (!IgnoredPropertiesList.Contains(propKey) && (!prop.IsDynamicProperty && prop.IsLanguageSpecific))
                                {
                                    try
                                    {
                                        lastKey += string.Format(" - Prop Name: {0}", prop.Name);
                                        XliffTransUnit transUnit = prop.ToTransUnit();
                                        // The unit is serialized to JSON into lastKey before it is
                                        // written, so a failure while writing logs the unit's
                                        // content.
                                        lastKey += string.Format(" - TransUnit: {0}", JsonSerializer.Serialize(transUnit)); 
                                        transUnit.ToXliff(xmlWriter);

                                        log += string.Format("OK - ContentID {0}: - {1}{2}", ContentID, lastKey, logExceptionSeparator);
                                    }
                                    catch (Exception ex)
                                    {
                                        var exMessage = string.Format(" - EXCEPTION: [{0}] {1}", ex.Message, ex.StackTrace ?? "");

                                        if (ex.InnerException != null)
                                        {
                                            exMessage += string.Format(" - INNER EXCEPTION: [{0}] {1}", ex.InnerException.Message, ex.InnerException.StackTrace ?? "");
                                        }

                                        log += string.Format("ERROR - ContentID {0}: {1} - Exception Message: [{2}] {3}", ContentID, lastKey, exMessage.Replace(Environment.NewLine, logPropValueSeparator), logExceptionSeparator);
                                    }
                                }
                                else
                                {
                                    log += string.Format("DO NOT TRANSLATE KEY - {0} - Ignored: {1}, is dinamyc: {2}, is Language specific: {3}", lastKey, IgnoredPropertiesList.Contains(propKey), prop.IsDynamicProperty, prop.IsLanguageSpecific);
                                    log += logExceptionSeparator;
                                }
                            }
                            else
                            {
                                log += string.Format("KEY NOT FOUND - ContentID {0}: - {1}{2}", ContentID, lastKey, logExceptionSeparator);
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        propertyErrors = log;
                        throw new Exception($"{lastKey} | Exception: {(ex.InnerException ?? ex).ToString()}");

                    }

                    // Closes body, then file, then the xliff root, in the order they were opened.
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();

                    // Read after Flush so all buffered output has reached the StringBuilder.
                    xliff = stringWriter.ToString();

                }
            }
            finally
            {
                // Runs on every path, so the out parameter is assigned even when an exception
                // propagates.
                if (stringWriter != null)
                    stringWriter.Dispose();
                propertyErrors = log;
            }

            return xliff;
        }

        /// <summary>
        /// Returns whatever the property collection gives for the key; callers in this class check
        /// for null before use.
        /// </summary>
        private PropertyData GetProperty(string key)
        {
            return ContentInfo.Property[key];
        }

        /// <summary>
        /// Replaces the named property with a writable clone carrying the new value by removing and
        /// re-adding it; returns true when the replacement happened.
        /// </summary>
        private bool SetProperty(string key, object value)
        {
            var res = false;
            var prop = GetProperty(key).CreateWritableClone();

            if (prop != null)
            {
                prop.Value = value;
                ContentInfo.Property.Remove(prop.Name);
                ContentInfo.Property.Add(prop);
                res = true;
            }

            return res;
        }

        private IEnumerable<string> GetPropertiesKeys()
        {
            return ContentInfo.Property.Keys;
        }

        public bool IsDeleted()
        {
            return ContentInfo.IsDeleted;
        }

        public bool Exists()
        {
            return ContentInfo != null;
        }

        /// <summary>
        /// First collects the ids that each property references, then loads each id not yet seen as
        /// a new item in the same languages and recurses. itemsStack is shared across the recursion
        /// so every id is expanded at most once and cycles end. Errors are appended to exceptions
        /// one per line instead of being thrown, and duplicates are removed from the result.
        /// </summary>
        public IEnumerable<string> GetUsedContentIds(out string exceptions, bool withName = false, List<string> itemsStack = null)
        {          
            exceptions = string.Empty;
            List<string> usedContent = new List<string>();
            List<string> internalReferences = new List<string>();

            // The top-level call seeds the stack with its own id so that self-references are not
            // followed.
            if (itemsStack == null)
            {
                itemsStack = new List<string>();
                itemsStack.Add(ContentID);
            }

            try
            {
                foreach (var key in GetPropertiesKeys())
                {
                    try
                    {
                        var exceptionsAux = string.Empty;
                        var prop = GetProperty(key);
                        // Each property's GetUsedContentIds receives SourceLanguage and the shared
                        // stack; its own error text is collected in exceptionsAux.
                        usedContent.AddRange(prop.GetUsedContentIds(out exceptionsAux, SourceLanguage, withName, itemsStack));

                        if (!string.IsNullOrEmpty(exceptionsAux))
                        {
                            exceptions = string.Format("{0}{1}{2}", exceptions, exceptionsAux, Environment.NewLine);
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions = string.Format("{0}{1}{2}", exceptions, ex.ToString(), Environment.NewLine);
                    }
                }

                foreach (var id in usedContent)
                {
                    try
                    {
                        // An id of "0" is neither compared nor loaded.
                        if (id != "0")
                        {
                            var idCompare = id;

                            if (withName)
                            {
                                // With withName the entries read "id - name", and the text before
                                // the first " - " is the id: "57 - Footer" gives "57". An entry
                                // without " - " makes Substring throw, and that error is added to
                                // exceptions.
                                idCompare = id.Substring(0, id.IndexOf(" - "));
                            }

                            if (!itemsStack.Contains(idCompare))
                            {
                                // The id is pushed before recursing, so for A referencing B
                                // referencing A the walk stops at B.
                                itemsStack.Add(idCompare);

                                var exceptionsAux = string.Empty;

                                using (var usedItem = new ALTEVIATranslatableItem(idCompare, SourceLanguage, TargetLanguage))
                                {
                                    internalReferences.AddRange(usedItem.GetUsedContentIds(out exceptionsAux, withName, itemsStack));
                                }

                                if (!string.IsNullOrEmpty(exceptionsAux))
                                {
                                    exceptions = string.Format("{0}{1}{2}", exceptions, exceptionsAux, Environment.NewLine);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions = string.Format("{0}{1}{2}", exceptions, ex.ToString(), Environment.NewLine);
                    }
                }

                // Nested references follow the direct ones, and Distinct keeps the first
                // occurrence of each.
                usedContent.AddRange(internalReferences);
            }
            catch (Exception)
            {
                throw;
            }
            
            return usedContent.Distinct();
        }
        #endregion

        /// <summary>
        /// Acts only when the document's Language equals TargetLanguage and the source is
        /// ILocalizable; otherwise it returns false and saves nothing. On success it creates the
        /// target branch, fills it, saves it, sets the common draft and evicts the cache.
        /// </summary>
        public bool Translate(Document xliffFile)
        {
            try
            {
                if (xliffFile.Language == TargetLanguage)
                {
                    LoaderOptions specific = new LoaderOptions
                    {
                        LanguageLoaderOption.Specific(new CultureInfo(SourceLanguage))
                    };

                    var contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
                    var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

                    var targetLanguage = new LanguageSelector(TargetLanguage);

                    // Decoding happens before the language branch is created, so a malformed
                    // document throws before anything is saved.
                    Translations = ConvertFromXliff(xliffFile);

                    if (ContentInfo is ILocalizable)
                    {
                        // The new branch starts from the source content link in the target
                        // language and replaces any earlier TranslatedContent.
                        TranslatedContent = contentRepository.CreateLanguageBranch<IContent>(this.ContentInfo.ContentLink, targetLanguage);

                        //Fix default tab properties
                        foreach (var defProperty in TranslatedContent.Property.Where(p => p.Value == null && ContentInfo.Property[p.Name].Value != null && !IgnoredPropertiesList.Contains(p.Name)).ToList())
                        {
                            // Each property left null in the branch but set in the source, and not
                            // in the ignore list, takes the source value. A failed assignment is
                            // swallowed so that one property cannot stop the translation.
                            try
                            {
                                defProperty.Value = ContentInfo.Property[defProperty.Name].Value;
                            }
                            catch (Exception ex)
                            { }
                        }

                        // Translations run after the default copy, so translated values overwrite
                        // the copied source values.
                        SetTranslations(Translations, (ContentData)TranslatedContent);

                        // A name left empty by the translation falls back to the source name.
                        if (string.IsNullOrEmpty(TranslatedContent.Name) && !string.IsNullOrEmpty(ContentInfo.Name))
                        {
                            TranslatedContent.Name = ContentInfo.Name;
                        }

                        // Pages keep the source URL segment in the target branch.
                        if (ContentType == "Page")
                        {
                            ((PageData)TranslatedContent).URLSegment = ((PageData)ContentInfo).URLSegment;
                        }

                        // Saving with AccessLevel.FullAccess bypasses the current user's rights;
                        // GetSaveAction decides whether the branch is published or only saved.
                        contentRepository.Save(TranslatedContent, GetSaveAction(), AccessLevel.FullAccess);

                        //Set Common Draft
                        ServiceLocator.Current.GetInstance<IContentVersionRepository>().SetCommonDraft(TranslatedContent.ContentLink);
                        // Evicting the cache makes later loads read the version that was just
                        // saved.
                        ServiceLocator.Current.GetInstance<IContentCacheRemover>().Remove(TranslatedContent.ContentLink);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each unit's id names a property on translatedItem. Content-area units are first applied
        /// recursively to the property's value when that value is BlockData. A unit with a target
        /// is converted through TargetToPropertyData on a clone, and the result is written in one
        /// of several ways. Any exception is rethrown and stops the remaining units.
        /// </summary>
        private void SetTranslations(IEnumerable<XliffTransUnit> translations, ContentData translatedItem)
        {
            foreach (XliffTransUnit trans in translations)
            {
                try
                {
                    if (trans.ContentAreaItems != null && trans.ContentAreaItems.Count > 0)
                    {
                        //Recursive Content Areas
                        foreach (var item in trans.ContentAreaItems)
                        {
                            // Applies only when the property value is BlockData or a subclass; the
                            // same block then receives that content-area item's units.
                            if (translatedItem.Property[trans.id].Value.GetType().IsSubclassOf(typeof(BlockData)) || translatedItem.Property[trans.id].Value.GetType() == typeof(BlockData))
                                SetTranslations(item.transUnits, (BlockData)translatedItem.Property[trans.id].Value);
                        }
                    }

                    if (trans.target != null && translatedItem.Property[trans.id] != null)
                    {
                        var prop = translatedItem.Property[trans.id].CreateWritableClone(); //Create a clone to avoid issue while modifying property
                        var translation = trans.TargetToPropertyData(prop);

                        // A value of exactly BlockData is replaced by removing the property and
                        // re-adding the clone with the translated value.
                        if (prop.Value != null && prop.Value.GetType() == typeof(BlockData))
                        {
                            prop.Value = translation.Value;
                            translatedItem.Property.Remove(prop.Name);
                            translatedItem.Property.Add(prop);
                        }
                        else if (translation != null && translation.Value != null)
                        {
                            // For string-array properties the first element is split on "|":
                            // ["red|green"] becomes ["red","green"]. An empty array is stored
                            // unchanged.
                            if (translatedItem.Property[trans.id].PropertyValueType == typeof(string[]))
                            {
                                if(((string[])translation.Value).Count() > 0)
                                {
                                    translatedItem.Property[trans.id].Value = ((string[])translation.Value)[0].Split('|');
                                }
                                else
                                {
                                    translatedItem.Property[trans.id].Value = (string[])translation.Value;
                                }
                            }
                            else
                            {
                                translatedItem.Property[trans.id].Value = translation.Value;
                            }
                        }
                        else if (translation != null && translation.Value == null && (translation.GetType() == typeof(string) || translation.GetType() == typeof(PropertyXhtmlString)))
                        {
                            translatedItem.Property[trans.id].Value = " "; 
                        }
                        else if(translation != null && translation.Value == null && ContentInfo.Property[trans.id] != null && ContentInfo.Property[trans.id].Value != null)
                        {
                            translatedItem.Property[trans.id].Value = ContentInfo.Property[trans.id].Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Base64-decodes Contents as UTF-8 XML and turns every direct child element of any body
        /// element into an XliffTransUnit. Children whose constructor throws are dropped silently,
        /// while base64 or XML parse errors propagate.
        /// </summary>
        private List<XliffTransUnit> ConvertFromXliff(Document xliffFile)
        {
            List<XliffTransUnit> result = new List<XliffTransUnit>();
            try
            {
                var xmlFile = Encoding.UTF8.GetString(Convert.FromBase64String(xliffFile.Contents));
                var nodes = XDocument.Parse(xmlFile).Descendants("body");

                foreach (var value in nodes.Elements().ToList())
                {
                    try
                    {
                        result.Add(new XliffTransUnit(value));
                    }
                    catch (Exception)
                    {
                    }
                }             
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Maps PublishSetting and ContentType to Publish or Default. E.g. DoNotPublishPages gives
        /// Default for a "Page" and Publish for a "Block"; an unlisted setting gives Default.
        /// </summary>
        private SaveAction GetSaveAction()
        {
            SaveAction saveAction = SaveAction.Default;
            switch (PublishSetting)
            {
                case ALTEVIAPublishSetting.DoNotPublish:
                    saveAction = SaveAction.Default;
                    break;
                case ALTEVIAPublishSetting.PublishOnlyBlocks:
                    saveAction = (ContentType == "Block") ? SaveAction.Publish : SaveAction.Default;
                    break;
                case ALTEVIAPublishSetting.PublishOnlyPages:
                    saveAction = (ContentType == "Page") ? SaveAction.Publish : SaveAction.Default;
                    break;
                case ALTEVIAPublishSetting.DoNotPublishCatalogues:
                    saveAction = (ContentType == "Catalog") ? SaveAction.Default : SaveAction.Publish;
                    break;
                case ALTEVIAPublishSetting.PublishOnlyCatalogues:
                    saveAction = (ContentType == "Catalog") ? SaveAction.Publish : SaveAction.Default;
                    break;
                case ALTEVIAPublishSetting.DoNotPublishPages:
                    saveAction = (ContentType == "Page") ? SaveAction.Default : SaveAction.Publish;
                    break;
                case ALTEVIAPublishSetting.DoNotPublishBlocks:
                    saveAction = (ContentType == "Block") ? SaveAction.Default : SaveAction.Publish;
                    break;
                case ALTEVIAPublishSetting.PublishAll:
                    saveAction = SaveAction.Publish;
                    break;
                default:
                    saveAction = SaveAction.Default;
                    break;
            }

            return saveAction;
        }

        /// <summary>
        /// Stores the setting, then repeats Translate's save, common-draft and cache steps on
        /// TranslatedContent. It returns a message naming the saved language and the setting.
        /// </summary>
        public string Publish(ALTEVIAPublishSetting publishSetting = ALTEVIAPublishSetting.DoNotPublish)
        {
            var result = "Error trying to publish.";
            

            try
            {
                var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
                PublishSetting = publishSetting;
                contentRepository.Save(TranslatedContent, GetSaveAction(), AccessLevel.FullAccess);

                //Set Common Draft
                ServiceLocator.Current.GetInstance<IContentVersionRepository>().SetCommonDraft(TranslatedContent.ContentLink);
                ServiceLocator.Current.GetInstance<IContentCacheRemover>().Remove(TranslatedContent.ContentLink);

                
                result = string.Format("Published {0} version with configuration: {1}", TranslatedContent.Property.LanguageBranch, publishSetting);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Affects the SaveAction chosen by the next Translate or Publish.
        /// </summary>
        public void SetPublishSetting(ALTEVIAPublishSetting publishSetting)
        {
            PublishSetting = publishSetting;
        }

        /// <summary>
        /// Adds the parent's ID and then, recursively, that parent's ancestors; the walk stops at a
        /// null parent link or parent ID 0. For an asset it also adds the owner's ID, the owner's
        /// parent ID and that parent's ancestors. E.g. 30 under 20 under 1, where 1's parent ID is
        /// 0, gives "20","1".
        /// </summary>
        public IEnumerable<string> GetParentsIds()
        {
            List<string> res = new List<string>();

            try
            {
                if (ContentInfo.ParentLink != null && ContentInfo.ParentLink.ID != 0)
                {
                    res.Add(ContentInfo.ParentLink.ID.ToString());

                    // Only the numeric ID is passed on, so the parent loads through the
                    // one-argument constructor's plain-id branch.
                    using (var item = new ALTEVIATranslatableItem(ContentInfo.ParentLink.ID.ToString()))
                    {
                        res.AddRange(item.GetParentsIds());
                    }

                    // The owner lookup runs only for items that have a non-zero parent.
                    var owner = ServiceLocator.Current.GetInstance<ContentAssetHelper>().GetAssetOwner(ContentInfo.ContentLink);
                    if (owner != null)
                    {
                        res.Add(owner.ContentLink.ID.ToString());
                        
                        using (var item = new ALTEVIATranslatableItem(owner.ParentLink.ID.ToString()))
                        {
                            res.Add(item.ContentID);
                            res.AddRange(item.GetParentsIds());
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return res.Distinct();
        }

        /// <summary>
        /// Dropping ContentInfo is the only cleanup; a call from the finalizer just marks the
        /// instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (ContentInfo != null)
                    {
                        ContentInfo = null;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped once Dispose has run.
            GC.SuppressFinalize(this);
        }

        ~ALTEVIATranslatableItem()
        {
            Dispose(false);
        }
    }
}
