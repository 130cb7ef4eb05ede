/*
 * Describes a resource from a resource list and derives display titles that keep duplicate titles
 * apart.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Entities
{
    public class AvailableResource
    {
        #region Methods

        public string ID { get; set; }
        public string ICAAddress { get; set; }
        public string Title { get; set; }
        public string StorewebTitle { get; set; }
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Title ?? "<no title>";
        }

        public static void SetStorewebTitles(List<AvailableResource> resources)
        {
            foreach (var resource in resources)
            {
                // Each resource is compared with every other, so the pass grows quadratically with
                // list size; null titles match each other.
                var duplicatedTitles = resources.Where(x => x.Title == resource.Title).ToList();
                if (duplicatedTitles.Count < 2)
                {
                    resource.StorewebTitle = resource.Title;
                    continue;
                }

                // This is the resource's position among same-titled resources, counted from 1 in
                // list order: three resources titled A become A (1), A (2) and A (3).
                var duplicatedTitleIndex = duplicatedTitles.IndexOf(resource) + 1;
                resource.StorewebTitle = $"{resource.Title} ({duplicatedTitleIndex})";
            }
        }

        #endregion
    }
}
