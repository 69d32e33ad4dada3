/*
 * Declares operations on an item handled through XLIFF: build a Document, apply a translated one,
 * check existence or deletion, list related content ids, and publish.
 */
using System.Collections.Generic;
using SOLVOFEN.Client.API.Contracts;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public interface IGPITranslatable
    {
        Document CreateXliffFile(out string log);
        bool IsDeleted();
        bool Exists();
        IEnumerable<string> GetUsedContentIds(out string exceptions, bool withName = false, List<string> itemsStack = null);
        bool Translate(Document xliffFile);
        string Publish(ALTEVIAPublishSetting publishSetting);
        void SetPublishSetting(ALTEVIAPublishSetting publishSetting);
        IEnumerable<string> GetParentsIds();
    }
}
