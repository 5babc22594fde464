/*
 * Collects the map search filters through add, remove and set calls, and turns them into a
 * query-string tail with getUrlString. Categories and types are kept in lists without duplicates,
 * relying on the Equals of Category (id) and PoiOrEventType (id and kind). The copy constructor
 * makes new lists with the same elements, so adding to or removing from one filter set leaves the
 * other unchanged. After clear, getUrlString returns "".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalteZa.Models
{
    /// <summary>
    /// The filters of the map search: categories, types of places and of events, a span of dates
    /// and, for the search around a point, a radius in km.
    /// </summary>
    public class CalteZaFilters
    {
        /// <summary>
        /// Contains and Remove use the element's Equals, so a freshly loaded Category with the same
        /// id counts as already present.
        /// </summary>
        private List<Category> categories = new List<Category>();
        private List<PoiOrEventType> types = new List<PoiOrEventType>();
        private DateTime? startDate;
        private DateTime? endDate;
        /// <summary>
        /// 0 means no radius; getUrlString writes it only when above 0, so negative values are left
        /// out too.
        /// </summary>
        private int distance;

        public CalteZaFilters()
        {
        }

        public CalteZaFilters(CalteZaFilters filters)
        {
            // The lists are copied but their Category and type objects are shared between both
            // filter sets.
            categories = new List<Category>(filters.categories);
            types = new List<PoiOrEventType>(filters.types);
            startDate = filters.startDate;
            endDate = filters.endDate;
            distance = filters.distance;
        }

        public void addCategory(Category c)
        {
            // Skipping duplicates keeps an id from repeating in the URL list.
            if (!categories.Contains(c))
                categories.Add(c);
        }

        public void removeCategory(Category c)
        {
            // Removing a category that is not present does nothing.
            categories.Remove(c);
        }

        public void swapCategory(Category c)
        {
            // Toggles: if category 5 is present it is removed, otherwise it is added.
            if (contains(c))
                removeCategory(c);
            else
                addCategory(c);
        }

        public void addType(PoiOrEventType t)
        {
            if (!types.Contains(t))
                types.Add(t);
        }

        public void removeType(PoiOrEventType t)
        {
            types.Remove(t);
        }

        public bool contains(Category c)
        {
            return categories.Contains(c);
        }

        public bool contains(PoiOrEventType t)
        {
            return types.Contains(t);
        }

        public void clear()
        {
            categories.Clear();
            types.Clear();
            startDate = null;
            endDate = null;
            distance = 0;
        }

        public void setStartDate(DateTime date)
        {
            startDate = date;
        }

        public void setEndDate(DateTime date)
        {
            endDate = date;
        }

        public void setDistance(int km)
        {
            distance = km;
        }

        /// <summary>
        /// The filters as query parameters, each starting with "&amp;" so they follow the area's
        /// parameters; "" when nothing is set. Example: "&amp;categories=2,5&amp;date_start=2024-05-01".
        /// </summary>
        public string getUrlString()
        {
            string url = "";
            url += idList("categories", categories.Select(c => c.id));
            // Types are split by kind: a POI type with id 3 and an EVENT type with id 3 are
            // distinct and go to poi_types and event_types respectively.
            url += idList("poi_types", types.Where(t => t.type == CaltezaType.POI).Select(t => t.id));
            url += idList("event_types", types.Where(t => t.type == CaltezaType.EVENT).Select(t => t.id));
            // The invariant culture keeps the digits in a fixed form whatever the phone's
            // language; the time of day is dropped.
            if (startDate.HasValue)
                url += "&date_start=" + startDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (endDate.HasValue)
                url += "&date_end=" + endDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (distance > 0)
                url += "&distance=" + distance;
            return url;
        }

        /// <summary>
        /// For "categories" with ids {2, 5} this gives "&amp;categories=2,5"; with no ids it gives
        /// "", so no empty parameter is sent.
        /// </summary>
        private static string idList(string name, IEnumerable<int> ids)
        {
            return ids.Any() ? "&" + name + "=" + string.Join(",", ids) : "";
        }
    }
}
