/*
 * Eight publish choices with explicit integer values: none, all, or including or excluding blocks,
 * pages or catalogues.
 */
namespace SOLVOFEN.Client.Optimizely.Models
{
    public enum ALTEVIAPublishSetting
    {
        DoNotPublish = 0,
        PublishOnlyBlocks = 1,
        PublishOnlyPages = 2,
        DoNotPublishCatalogues = 3,
        PublishOnlyCatalogues = 4,
        DoNotPublishPages = 5,
        DoNotPublishBlocks = 6,
        PublishAll = 7
    }
}
