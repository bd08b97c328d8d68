using System;
using System.Collections.Generic;
using System.Linq;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxySectionCollection object for storing sections
    /// </summary>
    public class ProxySectionCollection : ProxyCollectionBase<ProxySection>
    {
        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxySectionCollection()
        {
        }

        /// <summary>
        /// Constructor that takes an IEnumerable
        /// </summary>
        public ProxySectionCollection(IEnumerable<ProxySection> entityList)
            : base(entityList)
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// returns nav tab's display name
        /// </summary>
        /// <param name="sectionId">section id</param>
        public string GetSectionName(string sectionId)
        {
            string displayName = string.Empty;
            try
            {
                // With a null id the item at index 1, the second entry, is the default. An id with
                // no match gives an empty name.
                var item = sectionId != null ? this.Where(p => p.Id == sectionId).FirstOrDefault()
                                             : this[1]; //my additional resources (default)
                // An out-of-range index throws, the empty catch swallows it, and the result is an
                // empty string.
                if (item != null)
                {
                    displayName = item.DisplayName;
                }
            }
            catch (Exception)
            {
            }
            return displayName;
        }

        #endregion
    }
    // end of class ProxySectionCollection
}
