/*
 * Extension for web list controls that yields, lazily and in collection order, the ListItem
 * entries whose Selected flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace framework_library
{
    public static class Extensions
    {
        /// <summary>The selected items of a list control.</summary>
        public static IEnumerable<ListItem> GetSelectedItems(this ListItemCollection items)
        {
            return items.Cast<ListItem>().Where(i => i.Selected);
        }
    }
}
