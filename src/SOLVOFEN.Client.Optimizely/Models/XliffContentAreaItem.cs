/*
 * Plain data for one content-area entry of a trans-unit; SetTranslations reads only transUnits,
 * applying them to a nested block.
 */
using System.Collections.Generic;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class XliffContentAreaItem
    {
        public string name { get; set; }
        public string id { get; set; }
        public string TypeId { get; set; }
        public string TypeName { get; set; }
        public string propertiesCount { get; set; }
        public List<XliffTransUnit> transUnits { get; set; }
    }
}
