using System.Collections.Generic;

namespace TordeRel.InAppStore
{
    public class InAppStoreProduct
    {
        public string productID;
        public bool consumable;
        public bool purchased;
        public InAppStoreProductInfo info;
        /// <summary>
        /// An implementation's ID (such as "Amazon") to that store's SKU.
        /// </summary>
        public Dictionary<string, string> implementationID = new Dictionary<string, string>();
    }
}
