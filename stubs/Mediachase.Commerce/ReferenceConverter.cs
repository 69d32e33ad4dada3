// Stand-in for Optimizely Commerce's reference converter: knows the link of the catalog root that the host created.
using EPiServer.Core;

namespace Mediachase.Commerce.Catalog
{
    public class ReferenceConverter
    {
        private readonly ContentReference rootLink;

        public ReferenceConverter(ContentReference rootLink)
        {
            this.rootLink = rootLink;
        }

        public ContentReference GetRootLink()
        {
            return rootLink;
        }
    }
}
