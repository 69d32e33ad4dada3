// Stand-in for Optimizely Commerce: a catalog, kept by the CMS stand-in's store under the "CatalogContent" provider.
using EPiServer.Core;

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    public class CatalogContent : ContentData
    {
    }
}
