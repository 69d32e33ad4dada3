/*
 * Builds cached navigation trees of CMS pages, global blocks and, when both commerce assemblies
 * sit in the application folder, catalogs, and marks which nodes a translation package already
 * selects. LoadItems rebuilds the three static dictionaries, keyed by parent content id with "0"
 * for the root level, through BindContent. GetChildren fills deeper levels on demand under the
 * same lock. Selection comes from the API client's document tree: selected ids are gathered
 * recursively, and their ancestors are flagged "Partially". ListPackageFiles splices the cached
 * root levels into that tree and sanitizes it, while static helpers publish items, expand
 * selections into content ids, read the log and send notifications.
 */
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.Notification;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Newtonsoft.Json.Linq;
using SOLVOFEN.Client.API;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.Optimizely.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class ConnectorModels
    {
        /// <summary>
        /// Pane identifiers accepted by GetChildren; ListPackageFiles also matches them against the
        /// ids of the API tree's top-level nodes to decide which cached root level to splice in.
        /// </summary>
        private const string CONTENT_TYPE_PAGES = "Pages";
        private const string CONTENT_TYPE_BLOCKS = "Blocks";
        private const string CONTENT_TYPE_CATALOGUES = "Catalogues";


        /// <summary>
        /// Holds the source language passed to the last LoadItems call that bound a page or block
        /// tree.
        /// </summary>
        private static string treesSourceLanguage = "en";




        /// <summary>
        /// Page type name of the recycle bin; BindContent treats pages of this type as invalid so
        /// the bin never becomes a page node.
        /// </summary>
        private const string PAGE_TYPE_RecycleBin = "SysRecycleBin";
        /// <summary>
        /// Both files must exist in the application base directory for the constructor to turn on
        /// catalog loading.
        /// </summary>
        private const string commerceAssembly = "EPiServer.Business.Commerce.dll";
        private const string mediachaseAssembly = "Mediachase.Commerce.dll";

        // Dictionary<folder_id , treecontent>
        private static Dictionary<string, List<TreeNode>> _tree = new Dictionary<string, List<TreeNode>>();

        // Dictionary<folder_id , treecontent>
        private static Dictionary<string, List<TreeNode>> _blockTree = new Dictionary<string, List<TreeNode>>();

        /// <summary>
        /// Catalog counterpart of the page and block trees: same key scheme, filled only when
        /// hasCommerce is true.
        /// </summary>
        private static Dictionary<string, List<TreeNode>> _catalogTree = new Dictionary<string, List<TreeNode>>();
        /// <summary>
        /// Shared by every instance; LoadItems and GetChildren both hold it while they read or
        /// rebuild the static trees, because the dictionaries and their lists are reused across
        /// requests.
        /// </summary>
        private static readonly object treesLock = new object();
        /// <summary>
        /// Set only by the constructor that takes a client; GetChildren with a non-zero package id
        /// and ListPackageFiles call it, so the parameterless constructor suits only the other
        /// members.
        /// </summary>
        private AlteviaApiClient ApiClient;
        /// <summary>
        /// Root-level content last loaded by LoadItems, kept statically alongside the trees it was
        /// bound into.
        /// </summary>
        private static IEnumerable<IContent> rootPages;
        private static IEnumerable<IContent> globalBlocksFolder;
        private static IEnumerable<IContent> catalogContent;
        /// <summary>
        /// Decided once per instance by the constructor and read by LoadItems to decide whether the
        /// catalog tree is rebuilt.
        /// </summary>
        private bool hasCommerce = false;

        protected IGPIConnectorSettingsManager configurationManager { get; private set; }


        public ConnectorModels()
        {
            try
            {

                // Any exception while probing the file system is swallowed, which leaves catalog
                // support off.
                hasCommerce = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, commerceAssembly)) && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, mediachaseAssembly));
            }
            catch (Exception)
            {
            }
        }

        public ConnectorModels(AlteviaApiClient apiClient) : this()
        {
            ApiClient = apiClient;
        }

        /// <summary>
        /// Publishes each id with the publish setting, reloading the settings on every pass, and
        /// returns a List&lt;string&gt; with one "ID 42 - &lt;result&gt;" line per item that
        /// published without throwing; failing items are skipped silently, so the list may be
        /// shorter than the input.
        /// </summary>
        internal static object Publish(string[] contentIds)
        {
            List<string> publishResults = new List<string>();

            try
            {
                foreach (var id in contentIds)
                {
                    try
                    {
                        using (ALTEVIATranslatableItem translatableItem = new ALTEVIATranslatableItem(id))
                        {
                            var alteviaSettings = ALTEVIASettingsManager.Instance.LoadSettings();
                            string result = translatableItem.Publish(alteviaSettings.PublishSetting);
                            publishResults.Add(string.Format("ID {0} - {1}", id, result));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return publishResults;
        }
        /// <summary>
        /// Binds the content.
        /// </summary>
        /// <param name="destinationTree">The destination tree.</param>
        /// <param name="childContent">Content of the child.</param>
        /// <param name="key">The key.</param>
        private List<TreeNode> BindContent(Dictionary<string, List<TreeNode>> destinationTree, IEnumerable<IContent> childContent, string key, List<string> selectedItems = null)
        {
            // Turns each content item into a node and appends the batch to destinationTree under
            // key, then returns the batch. A node is valid when published and not deleted, and
            // then either comes from a provider whose name contains "Catalog", is a page whose
            // StartPublish is set and in the past and is not the recycle bin, or is a block other
            // than the global block folder itself.
            var destinationNodes = new List<TreeNode>();
            IContentLoader contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            foreach (var content in childContent)
            {

                var nodeBody = new TreeNode();
                nodeBody.ID = content.ContentLink.ToString();

                nodeBody.Selected = selectedItems != null ? selectedItems.Contains(nodeBody.ID) : false;

                // Children are fetched per item only to know whether the node can expand; that
                // decides folder versus leaf below.
                var children = contentLoader.GetChildren<IContent>(content.ContentLink);
                bool hasChildren = children.Count() > 0;

                bool isValid;
                if (IsContentPublished(content) && !content.IsDeleted)
                {
                    // A null provider name means the item comes from the default content provider;
                    // any provider name containing "Catalog" skips the page and block checks
                    // entirely.
                    if (content.ContentLink.ProviderName == null || !content.ContentLink.ProviderName.Contains("Catalog"))
                    {
                        if (content is PageData || content.GetType().IsSubclassOf(typeof(PageData)))
                        {
                            if (((PageData)content).StartPublish.HasValue && ((PageData)content).StartPublish.GetValueOrDefault() < DateTime.Now && ((PageData)content).PageTypeName != PAGE_TYPE_RecycleBin)
                            {
                                isValid = true;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            // Content that is neither page nor block, such as a content folder,
                            // lands here as invalid and is handled by the folder branch further
                            // down.
                            isValid = ((content is BlockData) || (content.GetType().IsSubclassOf(typeof(BlockData)))) && !(ContentReference.GlobalBlockFolder.ID == content.ContentLink.ID);
                        }


                    }
                    else
                        isValid = true;
                }
                else
                    isValid = false;

                if (isValid)
                {
                    // The name carries the content link's string form before the item name, so a
                    // page with link "12" called "About" shows as "Id: 12 About".
                    nodeBody.Name = "Id: " + content.ContentLink?.ToString() + " " + content.Name;
                    if (content is PageData || content.GetType().IsSubclassOf(typeof(PageData)) || content is BlockData || content.GetType().IsSubclassOf(typeof(BlockData)))
                    {
                        ContentAssetFolder assetsFolder = ServiceLocator.Current.GetInstance<ContentAssetHelper>().GetAssetFolder(content.ContentLink);
                        // At the root level, where key is "0", the asset folder is not probed, so
                        // a root page with only local blocks and no children stays a leaf.
                        if ((assetsFolder != null) && key != "0")
                        {
                            hasChildren |= contentLoader.GetChildren<BlockData>(assetsFolder.ContentLink).Count() > 0;
                        }

                    }
                    // Four outcomes: expandable block gives BlockContainer, expandable non-block
                    // gives Folder, leaf block gives Block, any other leaf gives File.
                    nodeBody.ContentType = hasChildren ? ((content is BlockData || content.GetType().IsSubclassOf(typeof(BlockData))) ? TreeContentType.BlockContainer : TreeContentType.Folder) : ((content is BlockData || content.GetType().IsSubclassOf(typeof(BlockData))) ? TreeContentType.Block : TreeContentType.File);
                }
                else if (content is ContentFolder)
                {
                    nodeBody.Name = content.Name;
                    nodeBody.ContentType = TreeContentType.FolderBase;

                }
                else
                {
                    nodeBody.ContentType = TreeContentType.Other;
                }


                // Other nodes are dropped, and the published and not-deleted test is repeated so
                // invalid folders are dropped too.
                if (nodeBody.ContentType != TreeContentType.Other)
                {
                    if (IsContentPublished(content) && !content.IsDeleted)
                        destinationNodes.Add(nodeBody);

                }
    
            }  

            // Existing lists are extended rather than replaced; GetChildren relies on this when it
            // binds asset-folder blocks under the same key as the regular children.
            if (destinationTree.ContainsKey(key))
            {
                destinationTree[key].AddRange(destinationNodes);
            }
            else
            {
                destinationTree.Add(key, destinationNodes);
            }

            return destinationNodes;
        }

        /// <summary>
        /// Finds every list in the tree that holds a node whose ID equals key and appends treeNodes
        /// to that node's Children, using the first match in each list. Only when the tree is empty
        /// are the nodes stored as a new entry under key. For example, with {"0": [node "5"]} and
        /// key "5", the nodes become children of node "5".
        /// </summary>
        private static void AddNodesToTree(ref Dictionary<string, List<TreeNode>> tree, string key, List<TreeNode> treeNodes)
        {
            var keys = tree.Where(t => t.Value.Where(d => d.ID == key).Count() > 0).Select(f => f.Key);

            foreach (string itemKey in keys)
            {
                tree[itemKey].Where(i => i.ID == key).First().Children.AddRange(treeNodes);
            }

            if (tree.Count == 0 && treeNodes.Count > 0)
            {
                tree.Add(key, treeNodes);
            }

        }

        /// <summary>
        /// Returns the cached children of parentNodeID for the chosen pane, loading and caching
        /// them on a miss, and sets each node's Status from the package's selection. A miss for "0"
        /// returns null, since root levels are only built by LoadItems.
        /// </summary>
        public IEnumerable<TreeNode> GetChildren(ulong projectId, string parentNodeID, string sourceLanguage, string paneID, ulong packageID = 0)
        {
            // The language is parsed before the try block, so an unknown culture name is thrown to
            // the caller as is.
            CultureInfo lang = new CultureInfo(sourceLanguage);
            LoaderOptions lo = new LoaderOptions() { LanguageLoaderOption.Specific(lang) };
            List<string> selectedNodes = new List<string>();
            List<string> partiallySelectedNodes = new List<string>();

            // Package id 0 means no package: nothing is selected and no node is flagged as
            // partial. Otherwise the call blocks on the API task.
            if (packageID != 0)
            {
                var filesTree = ApiClient.GetDocuments((long)packageID).Result.Select(d => d.ToTreeNode());
                selectedNodes = GetAllSelectedNodes(filesTree);
            }

            if (selectedNodes.Count > 0)
            {
                partiallySelectedNodes = GetPartiallySelected(selectedNodes);
            }

            try
            {

                Dictionary<string, List<TreeNode>> selectedTree = null;

                switch (paneID)
                {
                    case CONTENT_TYPE_PAGES:
                        selectedTree = _tree;
                        break;
                    case CONTENT_TYPE_BLOCKS:
                        selectedTree = _blockTree;
                        break;

                    case CONTENT_TYPE_CATALOGUES:
                        selectedTree = _catalogTree;
                        break;
                }
                List<TreeNode> resTreeNodes;
                lock (treesLock)
                {
                    // A cache hit returns the stored list as it is; the same node objects are
                    // shared with every later caller.
                    selectedTree.TryGetValue(parentNodeID, out resTreeNodes);
                    if (resTreeNodes == null && parentNodeID != "0")
                    {

                        ContentReference contentRef = new ContentReference(parentNodeID);

                        IContent content = ServiceLocator.Current.GetInstance<IContentLoader>().Get<IContent>(contentRef, lo);
                        var childrenNodes = ServiceLocator.Current.GetInstance<IContentLoader>().GetChildren<IContent>(contentRef, lo);
                        // On a miss the key is absent, so BindContent stores its new list under
                        // parentNodeID and returns that very list; the asset-folder call below
                        // appends into it, which is how local blocks reach resTreeNodes.
                        resTreeNodes = BindContent(selectedTree, childrenNodes, parentNodeID, selectedNodes);


                        if (content is PageData || content.GetType().IsSubclassOf(typeof(PageData)) || content is BlockData || content.GetType().IsSubclassOf(typeof(BlockData)))
                        {
                            ContentAssetFolder assetsFolder = ServiceLocator.Current.GetInstance<ContentAssetHelper>().GetAssetFolder(contentRef);
                            if (assetsFolder != null)
                            {
                                // Only blocks from the parent's asset folder are added; other
                                // asset types stay out of the tree.
                                childrenNodes = ServiceLocator.Current.GetInstance<IContentLoader>().GetChildren<IContent>(assetsFolder.ContentLink, lo).Where(c => (c.GetType().IsSubclassOf(typeof(BlockData)) || c is BlockData));
                                if (childrenNodes.Count() > 0)
                                    BindContent(selectedTree, childrenNodes, parentNodeID, selectedNodes);
                            }

                        }
                    }


                    if (resTreeNodes != null)
                    {
                        foreach (var node in resTreeNodes)
                        {
                            // Selected nodes get no status; an unselected node whose id is an
                            // ancestor of some selected node gets "Partially". So if "7" is
                            // selected and "3" is its parent, node "3" shows "Partially" while
                            // node "7" shows none.
                            node.Status = node.Selected || !partiallySelectedNodes.Contains(node.ID) ? null : "Partially";
                        }
                    }
                }
                return resTreeNodes;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception with the original message and the original's
                // inner exception, not the original exception itself.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        /// <summary>
        /// Collects ids of selected nodes depth-first, each parent before its descendants;
        /// duplicates are kept and every node's Children must be non-null.
        /// </summary>
        public List<string> GetAllSelectedNodes(IEnumerable<TreeNode> treeNodes)
        {
            List<string> resultList = new List<string>();
            foreach (var treeNode in treeNodes)
            {
                List<string> itemRes = new List<string>();
                if (treeNode.Selected)
                {
                    resultList.Add(treeNode.ID);
                }
                if (treeNode.Children.Count > 0)
                {
                    itemRes = GetAllSelectedNodes(treeNode.Children);
                }
                if (itemRes.Count > 0)
                {
                    resultList.AddRange(itemRes);
                }
            }
            return resultList;

        }
        /// <summary>
        /// Rebuilds all trees in the quote's source language, then returns the quote's document
        /// tree with cached root levels spliced in and selection reapplied from the API's selected
        /// ids.
        /// </summary>
        public IEnumerable<TreeNode> ListPackageFiles(ulong quoteId, bool doOverride = true)
        {
            var quote = ApiClient.GetQuotes().Result.Where(q => q.ID.Value == (long)quoteId).FirstOrDefault();

            LoadItems(quote.SourceLanguageISOCode);

            var filesTree = ApiClient.GetDocuments((long)quoteId).Result.Select(d => d.ToTreeNode()).ToList();

            List<string> selectedNodes = new List<string>();

            List<string> partiallySelectedNodes = new List<string>();

            // A quote id of 0 leaves the selection empty, so no node is selected or partial.
            if (quoteId != 0)
            {
                selectedNodes = GetAllSelectedNodes(filesTree);
            }

            if (selectedNodes.Count > 0)
            {
                partiallySelectedNodes = GetPartiallySelected(selectedNodes);
            }

            if (doOverride)
            {
                foreach (var f in filesTree)
                {
                    // The cached "0" list replaces the API node's children only when that tree has
                    // any entry; LoadItems always stores "0" when it binds, so the lookup finds
                    // it.
                    if (f.ID == CONTENT_TYPE_PAGES && _tree.Count > 0)
                    {
                        f.Children = _tree["0"];
                    }
                    else if (f.ID == CONTENT_TYPE_BLOCKS && _blockTree.Count > 0)
                        f.Children = _blockTree["0"];

                    else if (f.ID == CONTENT_TYPE_CATALOGUES && _catalogTree.Count > 0)
                        f.Children = _catalogTree["0"];

                    // Partial status is set only on the first level under each top-level node;
                    // deeper cached nodes keep whatever status GetChildren last gave them.
                    foreach (var fold in f.Children)
                    {
                        fold.Status = fold.Selected || !partiallySelectedNodes.Contains(fold.ID) ? null : "Partially";
                    }
                }
            }



            // Because cached lists were spliced in, this pass also rewrites names and Selected
            // flags on the shared static nodes.
            SanitizeTreeNodes(filesTree, selectedNodes);
            return filesTree;
        }

        /// <summary>
        /// Gathers the ancestor ids of every selected id; items that throw are skipped, and an id
        /// shared by several selections appears once per selection.
        /// </summary>
        private List<string> GetPartiallySelected(IEnumerable<string> selectedNodes)
        {

            List<string> result = new List<string>();
            try
            {
                foreach (var nodeID in selectedNodes)
                {
                    try
                    {
                        using (ALTEVIATranslatableItem translatableItem = new ALTEVIATranslatableItem(nodeID))
                        {
                            result.AddRange(translatableItem.GetParentsIds());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Walks the children of treeRoot and, for each selected node whose item exists and is not
        /// deleted, adds its id followed by the ids of content it uses. Folder and FolderBase nodes
        /// are always descended into, so selections deep inside unselected folders still count;
        /// BlockContainer nodes are not. Nodes that throw are skipped, and the result is
        /// de-duplicated.
        /// </summary>
        protected static ICollection<string> ConvertTreeNodesToIds(TreeNode treeRoot, string sourceLanguage = "", bool withName = false)
        {
            List<string> result = new List<string>();
            IContentLoader contLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
            try
            {
                foreach (var fileContent in treeRoot.Children)
                {
                    try
                    {
                        // The source language is passed for both language arguments of the item.
                        using (ALTEVIATranslatableItem translatableItem = new ALTEVIATranslatableItem(fileContent.ID, sourceLanguage, sourceLanguage))
                        {
                            if (fileContent.Selected)
                            {
                                if (translatableItem.Exists() && !translatableItem.IsDeleted())
                                {
                                    result.Add(fileContent.ID);

                                    try
                                    {
                                        string resultExceptions = string.Empty;
                                        // Used-content ids are added right after the item's own
                                        // id, so dependencies such as referenced blocks travel
                                        // with the selection.
                                        result.AddRange(translatableItem.GetUsedContentIds(out resultExceptions, withName, null));
                                        if (!string.IsNullOrEmpty(resultExceptions))
                                        {

                                        }

                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                            if ((fileContent.ContentType == TreeContentType.FolderBase || fileContent.ContentType == TreeContentType.Folder))
                            {
                                result.AddRange(ConvertTreeNodesToIds(fileContent, sourceLanguage, withName));

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Wraps each distinct id from ConvertTreeNodesToIds in a ContentInfo, without resolving
        /// names.
        /// </summary>
        public static ICollection<IContentInfo> ConvertTreeNodesToContentInfo(TreeNode treeRoot, string sourceLanguage = "")
        {
            List<IContentInfo> result = new List<IContentInfo>();
            try
            {
                var ids = ConvertTreeNodesToIds(treeRoot, sourceLanguage);
                foreach (var id in ids)
                {
                    result.Add(new ContentInfo(id));
                }
            }
            catch (Exception)
            {

                throw;
            }
            return result.Distinct().ToList();
        }
        /// <summary>
        /// Rebuilds the root levels of every tree under the shared lock. An empty or null language
        /// uses default loader options; otherwise loading is pinned to that culture. Clearing the
        /// dictionaries drops all lazily loaded deeper levels too, so GetChildren reloads them from
        /// the CMS afterwards.
        /// </summary>
        public void LoadItems(string sourceLanguageStr)
        {
            CultureInfo lang;
            LoaderOptions lo;
            IContentLoader contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();



            lock (treesLock)
            {
                lo = new LoaderOptions();
                if (string.IsNullOrEmpty(sourceLanguageStr))
                {
                    rootPages = contentLoader.GetChildren<IContent>(ContentReference.RootPage).Where(p => p is PageData || p.GetType().IsSubclassOf(typeof(PageData)));
                    globalBlocksFolder = contentLoader.GetChildren<IContent>(ContentReference.GlobalBlockFolder);
                }
                else
                {
                    lang = new CultureInfo(sourceLanguageStr);
                    lo = new LoaderOptions { LanguageLoaderOption.Specific(lang) };
                }

                // Only page-typed children of the root page form the page tree's root level; the
                // global block folder's children are taken whatever their type and filtered in
                // BindContent.
                rootPages = contentLoader.GetChildren<IContent>(ContentReference.RootPage, lo).Where(p => p is PageData || p.GetType().IsSubclassOf(typeof(PageData)));
                globalBlocksFolder = contentLoader.GetChildren<IContent>(ContentReference.GlobalBlockFolder, lo);
                _tree.Clear();
                _blockTree.Clear();


                if (globalBlocksFolder != null)
                {
                    treesSourceLanguage = sourceLanguageStr;
                    BindContent(_blockTree, globalBlocksFolder, "0");
                }
                if (rootPages != null)
                {
                    treesSourceLanguage = sourceLanguageStr;
                    BindContent(_tree, rootPages, "0");

                }

                // The catalog tree is cleared and rebuilt only with commerce present; otherwise it
                // keeps whatever it held.
                if (hasCommerce)
                {
                    catalogContent = GetCatalogContent(contentLoader, lo);
                    _catalogTree.Clear();
                    if (catalogContent != null)
                    {
                        BindContent(_catalogTree, catalogContent, "0");

                    }
                }
            }
        }

        /// <summary>
        /// Returns the catalogs directly under the commerce catalog root, loaded with the given
        /// options.
        /// </summary>
        public static IEnumerable<IContent> GetCatalogContent(IContentLoader loader, LoaderOptions lo)
        {
            return loader.GetChildren<CatalogContent>(ServiceLocator.Current.GetInstance<ReferenceConverter>().GetRootLink(), lo);
        }

        #region HELPER FUNCTIONS

        /// <summary>
        /// True when the publishing state assessor reports the item as published with the Published
        /// status.
        /// </summary>
        public static bool IsContentPublished(IContent content)
        {
            IPublishedStateAssessor publishedAssessor = ServiceLocator.Current.GetInstance<IPublishedStateAssessor>();
            return publishedAssessor.IsPublished(content, PagePublishedStatus.Published);
        }

        /// <summary>
        /// Returns log lines grouped by timestamp, oldest group first. With the default -1 the time
        /// limit stays at DateTime.MinValue and the log is read ungrouped, so every line comes
        /// back. With 7, only lines whose timestamp is later than now minus seven days remain. A
        /// negative value other than -1 reads by date without a time limit.
        /// </summary>
        public static IEnumerable<string> GetLogEntries(int daysBack = -1)
        {
            var timeBack = new DateTime();
            List<string> logLines = new List<string>();

            if (daysBack >= 0)
            {
                timeBack = DateTime.Now.AddDays(-1 * daysBack);
            }

            var logGroups = GetLog(daysBack != -1)?.OrderBy(l => l.Key);

            if (logGroups != null)
            {
                logLines = logGroups.Where(l => l.Key > timeBack).SelectMany(d => d.ToList()).ToList();
            }

            return logLines;
        }

        /// <summary>
        /// Returns the ids, with names requested, of content used by the item IdContent; problems
        /// found while collecting them come back in exceptions.
        /// </summary>
        public static IEnumerable<string> GetRelatedContent(out string exceptions, string IdContent)
        {
            List<string> relatedContent = new List<string>();
            string bridgeException = string.Empty;

            using (ALTEVIATranslatableItem translatableItem = new ALTEVIATranslatableItem(IdContent, "", ""))
            {
                relatedContent = translatableItem.GetUsedContentIds(out exceptions, true, null).ToList();
            }
            if (!string.IsNullOrEmpty(bridgeException))
            {
                exceptions = string.Format("{0}{1}{2}", exceptions, bridgeException, Environment.NewLine);
            }

            return relatedContent;
        }

        /// <summary>
        /// Same lookup as GetRelatedContent for the given id, but any reported problems are
        /// discarded.
        /// </summary>
        public static IEnumerable<string> GetContentList(string IdProject)
        {
            string exceptions = string.Empty;
            List<string> fileList = new List<string>();
            string bridgeException = string.Empty;

            using (ALTEVIATranslatableItem translatableItem = new ALTEVIATranslatableItem(IdProject, "", ""))
            {
                fileList = translatableItem.GetUsedContentIds(out exceptions, true, null).ToList();
            }
            if (!string.IsNullOrEmpty(bridgeException))
            {
                exceptions = string.Format("{0}{1}{2}", exceptions, bridgeException, Environment.NewLine);
            }

            return fileList;
        }

        /// <summary>
        /// Reads the helper log from a path relative to the current working directory. With byDate,
        /// only lines containing " -- " are kept and grouped by the date parsed from the text
        /// before it; otherwise all lines form one group keyed by the current time. Returns null
        /// when the file is missing or reading fails.
        /// </summary>
        public static IEnumerable<IGrouping<DateTime, string>> GetLog(bool byDate = true)
        {
            string logPath = Path.Combine(".", "modules", "ALTEVIATranslationServicesConnector", "App_Data", "EPiServerHelper_Log.txt");
            try
            {
                if (File.Exists(logPath))
                {
                    if (byDate)
                    {
                        return File.ReadAllLines(logPath)
                        .Where(d => d.IndexOf(" -- ") >= 0)
                        .GroupBy(l => DateTime.Parse(l.Substring(0, l.IndexOf(" -- "))));
                    }
                    else
                    {
                        return File.ReadAllLines(logPath)
                       .GroupBy(l => DateTime.Now);
                    }
                }

            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion

        public sealed class NameIDPair
        {
            private NameIDPair()
            {
            }

            public NameIDPair(string pID, string pName)
            {
                ID = pID;
                Name = pName;
            }

            public string ID { get; set; }

            public string Name { get; set; }
        }


        /// <summary>
        /// Posts a notification on a fixed channel with the current user as sender. "current", in
        /// any case, sends to that user only; otherwise the comma-separated names are trimmed and
        /// each name is added once.
        /// </summary>
        public void SendNotification(string subject, string content, string notificationUsers)
        {
            var notifier = ServiceLocator.Current.GetInstance<INotifier>();
            List<INotificationUser> recipients = new List<INotificationUser>();
            var currentUser =  new NotificationUser(PrincipalInfo.CurrentPrincipal.Identity.Name);
            if (notificationUsers.ToLower() == "current")
            {
                recipients.Add(currentUser);
            }
            else
            {
                var users = notificationUsers.Split(',');
                foreach (var user in users)
                {
                    if (recipients.Where(r => r.UserName == user.Trim()).Count() == 0)
                        recipients.Add(new NotificationUser(user.Trim()));
                }
            }

            // The post is started but not awaited, so this method returns before delivery and does
            // not see a failure of the task.
            notifier.PostNotificationAsync(
              new NotificationMessage
              {
                  ChannelName = "altevia.translation",
                  Content = content,
                  Subject = subject,
                  Recipients = recipients,
                  Sender = currentUser,
                  TypeName = "PageChanged"
              }
          ).ConfigureAwait(false);
        }


        enum enumRecType
        {
            isFirst = 1,
            IsFolder = 2,
            IsBlock = 3
        }


        /// <summary>
        /// Function to deep clean the tree of invalid UTF-8 values provided by optimizely via
        /// the ALTEVIATreeNode objects. 
        /// </summary>
        /// <param name="files"></param>
        protected void SanitizeTreeNodes(IEnumerable<TreeNode> files, List<string> selectedNodes = null)
        {
            // Recurses through the whole tree; a null list at any level ends that branch.
            if (files == null) return;
            foreach (var alteviaTreeNode in files)
            {
                // trim and encode names
                alteviaTreeNode.Name = AlteviaOptimizelyExtensions.HtmlEncode(AlteviaOptimizelyExtensions.SanitizeXmlString(alteviaTreeNode.Name));
                // With a list given, Selected is overwritten from it, so a node whose id is absent
                // becomes unselected even if it was selected before.
                if (selectedNodes != null)
                {
                    alteviaTreeNode.Selected = selectedNodes.Contains(alteviaTreeNode.ID);
                }
                SanitizeTreeNodes(alteviaTreeNode.Children, selectedNodes);
            }
        }
    }
}
