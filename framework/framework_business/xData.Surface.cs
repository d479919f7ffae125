using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// Surface data. Each record of a surface app is a row of pal_SurfaceItem (oSurfaceItem); its values are rows of
    /// pal_SurfaceItemValue (itemId, fieldId, value). A read pivots them: itemID, surfaceId, isActive and one column per
    /// data field named by its surfaceFieldName. An unpublished surface is pivoted on each read; publishing stores that
    /// pivot as the view pal_SurfaceData_{surfaceId} (the published store), which the published reads use.
    /// </summary>
    public static partial class xData
    {
        /// <summary>The active fields of a surface that hold data (tabs, groups and wizard steps hold none).</summary>
        internal static List<oSurfaceField> SurfaceDataFields(int surfaceId)
        {
            int[] layout = { (int)pNums.FieldType.Tab, (int)pNums.FieldType.Group, (int)pNums.FieldType.Wizard };
            return GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surfaceId + ",1", "sequence,recId", "pal_", false)
                .Cast<oSurfaceField>().Where(f => !layout.Contains(f.surfaceFieldTypeId)).ToList();
        }

        internal static string PublishedSurfaceStore(int surfaceId)
        {
            return "pal_SurfaceData_" + surfaceId;
        }

        /// <summary>SELECT of the pivoted data of a surface (ids are ints, names pass Ident).</summary>
        static string SurfacePivot(int surfaceId)
        {
            string sql = "SELECT i.recId AS itemID, i.surfaceId, i.isActive";
            foreach (oSurfaceField f in SurfaceDataFields(surfaceId))
                sql += ", (SELECT v.value FROM pal_SurfaceItemValue v WHERE v.itemId = i.recId AND v.fieldId = " + f.recId + ") AS " + Ident(f.surfaceFieldName);
            return sql + " FROM pal_SurfaceItem i WHERE i.surfaceId = " + surfaceId;
        }

        /// <summary>(Re)creates the published store of a surface from its current fields.</summary>
        internal static void CreatePublishedSurfaceStore(int surfaceId)
        {
            using (MySqlConnection con = Open(false))
            using (MySqlCommand cmd = Command(con, "CREATE OR REPLACE VIEW " + Ident(PublishedSurfaceStore(surfaceId)) + " AS " + SurfacePivot(surfaceId)))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Adds an item to a surface with the given values (by field id) and returns its id.</summary>
        internal static int AddSurfaceItem(int surfaceId, IDictionary<int, string> values)
        {
            int itemId = SaveTyped("recId", typeof(oSurfaceItem), new oSurfaceItem { surfaceId = surfaceId, isActive = true }, "pal_", false);
            if (itemId <= 0) return 0;
            using (MySqlConnection con = Open(false))
                foreach (KeyValuePair<int, string> v in values)
                    using (MySqlCommand cmd = Command(con, "INSERT INTO pal_SurfaceItemValue (itemId, fieldId, value) VALUES (@i, @f, @v)"))
                    {
                        cmd.Parameters.AddWithValue("@i", itemId);
                        cmd.Parameters.AddWithValue("@f", v.Key);
                        cmd.Parameters.AddWithValue("@v", v.Value ?? "");
                        cmd.ExecuteNonQuery();
                    }
            return itemId;
        }

        /// <summary>
        /// Runs "SELECT what FROM source" with the conditions: activeOnly, the item's ParentSurfaceItemId (when above 0)
        /// and filter (a raw WHERE fragment, used as given). The search text of the public reads is not applied: every
        /// caller passes "".
        /// </summary>
        static DataTable ReadSurfaceData(string what, string source, bool activeOnly, int parentItemId, string filter, string tail, bool central)
        {
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Command(con, ""))
            {
                List<string> where = new List<string>();
                if (activeOnly) where.Add("isActive = 1");
                if (parentItemId > 0) where.Add("ParentSurfaceItemId = " + AddParam(cmd, parentItemId.ToString()));
                if (!string.IsNullOrWhiteSpace(filter)) where.Add("(" + filter + ")");
                cmd.CommandText = "SELECT " + what + " FROM " + source + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "") + tail;
                DataTable dt = new DataTable();
                using (MySqlDataReader r = cmd.ExecuteReader())
                    dt.Load(r);
                dt.PrimaryKey = new DataColumn[0];
                foreach (DataColumn c in dt.Columns) { c.AllowDBNull = true; c.ReadOnly = false; c.Unique = false; c.AutoIncrement = false; }
                return dt;
            }
        }

        static string Paging(string sort, int pageIndex, int pageSize)
        {
            return OrderBy(sort) + (pageSize > 0 ? " LIMIT " + pageSize + " OFFSET " + Math.Max(0, pageIndex) * pageSize : "");
        }

        /// <summary>All items of a surface (only the active ones when activeOnly): itemID, surfaceId, isActive and a column per field.</summary>
        public static DataTable GetSurfaceDataAll(int surfaceId, bool activeOnly, bool central)
        {
            return ReadSurfaceData("*", "(" + SurfacePivot(surfaceId) + ") d", activeOnly, 0, "", OrderBy("itemID"), central);
        }

        /// <summary>Number of items of an unpublished surface matching parentItemId and the raw filter.</summary>
        public static int GetSurfaceQueryDataCount(int surfaceId, int parentItemId, string search, string filter, bool central)
        {
            DataTable dt = ReadSurfaceData("COUNT(*)", "(" + SurfacePivot(surfaceId) + ") d", false, parentItemId, filter, "", central);
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>A page of the items of an unpublished surface (userId: the reader; items have no owner here).</summary>
        public static DataTable GetSurfaceQueryDataPaged(int surfaceId, int pageIndex, int pageSize, string sort, string search, int userId, int parentItemId, string filter, bool activeOnly, bool central)
        {
            return ReadSurfaceData("*", "(" + SurfacePivot(surfaceId) + ") d", activeOnly, parentItemId, filter, Paging(sort, pageIndex, pageSize), central);
        }

        /// <summary>Number of items in the published store of a surface matching parentItemId and the raw filter.</summary>
        public static int GetPublishedSurfaceDataCount(int surfaceId, int parentItemId, string search, string filter, bool central)
        {
            DataTable dt = ReadSurfaceData("COUNT(*)", Ident(PublishedSurfaceStore(surfaceId)), false, parentItemId, filter, "", central);
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>A page of the items in the published store of a surface.</summary>
        public static DataTable GetPublishedSurfaceDataPaged(int surfaceId, int pageIndex, int pageSize, string sort, string search, int userId, int parentItemId, string filter, bool activeOnly, bool central)
        {
            return ReadSurfaceData("*", Ident(PublishedSurfaceStore(surfaceId)), activeOnly, parentItemId, filter, Paging(sort, pageIndex, pageSize), central);
        }
    }
}
