/*
 * Builds parameterized SQL from type names and comma-separated criteria, runs it on a fresh
 * connection per call and maps rows to objects or DataTables by matching column names to public
 * read-write properties. Reads go through Select, which combines TableName, Where and OrderBy on
 * one command so the criteria parameters land on the command that runs; rows then pass through
 * ConvertTo. Writes ask the live table for its columns on every call, so properties without a
 * column are skipped, and DbValue normalizes what is sent. The write methods catch, log and report
 * failure as 0 or false, while the reads let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// Typed data access over MariaDB. Class oX maps to table prefix+X (ovX to the view prefix+vX), columns carry the
    /// property names, the key is recId. The last bool picks the central connection (true) or the installation's (false).
    /// Criteria: comma lists of fields and values matched by position (DESIGN.md "xData criteria").
    /// </summary>
    public static partial class xData
    {
        /// <summary>
        /// Stands for "no date": ConvertTo returns it for a NULL DateTime column, and DbValue sends
        /// it in place of any earlier date, so dates below it never reach the database.
        /// </summary>
        static readonly DateTime NoDate = new DateTime(1900, 1, 1);

        #region helpers (internal: xData.Surface.cs uses them)
        /// <summary>Opens the central or installation connection, in MSSQL mode so the given T-SQL runs.</summary>
        internal static MySqlConnection Open(bool central)
        {
            MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings[central ? "central" : "installation"].ConnectionString);
            con.Open();
            // The mode is a session setting, so it is set again on every new connection; the
            // connection is returned open and the caller must dispose it.
            using (MySqlCommand cmd = new MySqlCommand("SET SESSION sql_mode='MSSQL'", con)) cmd.ExecuteNonQuery();
            return con;
        }

        internal static string TableName(Type type, string prefix)
        {
            // Only a leading "o" is stripped: oSurfaceItem with prefix "pal_" gives
            // `pal_SurfaceItem`, while a type name without it is used whole; Ident then rejects
            // any non-word character.
            return Ident(prefix + (type.Name.StartsWith("o") ? type.Name.Substring(1) : type.Name));
        }

        /// <summary>Quotes a column/table name; only word characters are allowed.</summary>
        internal static string Ident(string name)
        {
            name = name.Trim();
            // Trimming first lets names with surrounding spaces from comma lists pass; anything
            // besides letters, digits and underscore, such as a dot in schema.table or a backtick,
            // throws ArgumentException.
            if (!Regex.IsMatch(name, @"^\w+$")) throw new ArgumentException("bad name: " + name);
            return "`" + name + "`";
        }

        internal static MySqlCommand Command(MySqlConnection con, string sql)
        {
            return new MySqlCommand(sql, con);
        }

        internal static string AddParam(MySqlCommand cmd, object value)
        {
            // Names follow the current count (@p0, @p1, ...), so each value added to one command
            // gets a distinct name whatever order the SQL text is assembled in.
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, value);
            return name;
        }

        /// <summary>Builds " WHERE ..." from the criteria lists, adding the values as parameters ("" when no criteria).</summary>
        internal static string Where(string fields, string values, MySqlCommand cmd)
        {
            if (string.IsNullOrWhiteSpace(fields)) return "";
            string[] f = fields.Split(',');
            // Splitting into at most as many pieces as there are fields keeps extra commas in the
            // last value: fields "a,b" with values "1,2,3" give b the value "2,3"; fewer values
            // than fields leave the missing ones as "".
            string[] v = (values ?? "").Split(new[] { ',' }, f.Length);
            List<string> parts = new List<string>();
            for (int i = 0; i < f.Length; i++)
            {
                string field = f[i].Trim(), value = i < v.Length ? v[i] : "";
                // A field written ~DATEONLYcreated compares DATE(`created`) once the 9-character
                // marker is removed, and its value is parsed by ParseDate into a DateTime
                // parameter.
                bool dateOnly = field.StartsWith("~DATEONLY", StringComparison.OrdinalIgnoreCase);
                string col = dateOnly ? "DATE(" + Ident(field.Substring(9)) + ")" : Ident(field);
                string op = "=";
                // The value's prefix picks the operator and is removed: "~<>x" gives <> x,
                // "~()a|b" gives IN (@p0,@p1), "~%x" gives LIKE %x%, "~>" and "~<" compare; "~<>"
                // is tried before "~<" so it is not read as < with ">x" left over. No prefix means
                // =.
                foreach (string p in new[] { "~<>", "~()", "~%", "~>", "~<" })
                    if (value.StartsWith(p)) { op = p.Substring(1); value = value.Substring(p.Length); break; }
                if (op == "()")
                    parts.Add(col + " IN (" + string.Join(",", value.Split('|').Select(x => AddParam(cmd, x))) + ")");
                else if (op == "%")
                    parts.Add(col + " LIKE " + AddParam(cmd, "%" + value + "%"));
                else
                    parts.Add(col + " " + op + " " + AddParam(cmd, dateOnly ? (object)ParseDate(value) : BoolValue(value)));
            }
            // The conditions are always joined with AND; the criteria lists have no OR form.
            // Example: fields "surfaceId,isActive", values "5,1" give " WHERE `surfaceId` = @p0
            // AND `isActive` = @p1".
            return " WHERE " + string.Join(" AND ", parts);
        }

        static object BoolValue(string value)
        {
            if (value.Equals("true", StringComparison.OrdinalIgnoreCase)) return "1";
            if (value.Equals("false", StringComparison.OrdinalIgnoreCase)) return "0";
            return value;
        }

        /// <summary>MM/dd/yyyy with any separator (ToString("MM/dd/yyyy") follows the culture's date separator).</summary>
        static DateTime ParseDate(string value)
        {
            // Any run of non-digits separates the parts, which are read month, day, year: pieces
            // [m, d, y] become new DateTime(y, m, d); fewer than three pieces or an impossible day
            // throws.
            string[] p = Regex.Split(value.Trim(), @"\D+");
            return new DateTime(int.Parse(p[2]), int.Parse(p[0]), int.Parse(p[1]));
        }

        internal static string OrderBy(string sort)
        {
            // An empty sort adds nothing, leaving the row order to the database.
            if (string.IsNullOrWhiteSpace(sort)) return "";
            return " ORDER BY " + string.Join(", ", sort.Split(',').Select(s =>
            {
                string[] w = s.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Only the first word names the column and only DESC in any case as the second
                // word reverses it: "name desc, recId" gives " ORDER BY `name` DESC, `recId`",
                // while "name asc" sorts ascending.
                return Ident(w[0]) + (w.Length > 1 && w[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? " DESC" : "");
            }));
        }

        static PropertyInfo[] Props(Type type)
        {
            // Only public instance properties that can be both read and written and take no index
            // arguments count, so get-only properties never map to columns.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
        }

        /// <summary>Converts a column value to a property type; DB NULL gives "" / 1900-01-01 / default.</summary>
        internal static object ConvertTo(object v, Type t)
        {
            // Nullable<T> is treated as T, so a NULL for an int? property becomes 0, not null.
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is DBNull)
                return t == typeof(string) ? "" : t == typeof(DateTime) ? NoDate : t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(bool))
                return v is bool ? v : v is string ? ((string)v == "1" || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDecimal(v) != 0;
            // Dates become text in yyyy-MM-dd HH:mm:ss form; other values use the invariant
            // culture, so decimals keep a dot.
            if (t == typeof(string)) return v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(v));
            if (t == typeof(object)) return v;
            // A bool is turned into 1 or 0 first so a bit column can fill a numeric property.
            if (v is bool) v = (bool)v ? 1 : 0;
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads every row into a new instance of type, setting the properties named like the columns.</summary>
        internal static ArrayList ReadList(MySqlCommand cmd, Type type)
        {
            ArrayList list = new ArrayList();
            using (MySqlDataReader r = cmd.ExecuteReader())
            {
                // Names match without regard to case; the map is built once per reader, and a
                // column with no matching property leaves a null slot that is skipped on every
                // row.
                Dictionary<string, PropertyInfo> props = Props(type).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                PropertyInfo[] map = new PropertyInfo[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++) props.TryGetValue(r.GetName(i), out map[i]);
                while (r.Read())
                {
                    // Needs a parameterless constructor; properties without a matching column keep
                    // whatever that constructor set.
                    object o = Activator.CreateInstance(type);
                    for (int i = 0; i < map.Length; i++)
                        if (map[i] != null) map[i].SetValue(o, ConvertTo(r.GetValue(i), map[i].PropertyType), null);
                    list.Add(o);
                }
            }
            return list;
        }

        /// <summary>DataTable with one typed column per property of type (no key constraint).</summary>
        internal static DataTable ReadTable(MySqlCommand cmd, Type type)
        {
            DataTable dt = new DataTable(type.Name);
            foreach (PropertyInfo p in Props(type))
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? (p.PropertyType.IsEnum ? typeof(int) : p.PropertyType));
            using (MySqlDataReader r = cmd.ExecuteReader())
            {
                DataColumn[] map = new DataColumn[r.FieldCount];
                // The indexer returns null for a reader column that has no property, so such
                // columns are skipped.
                for (int i = 0; i < r.FieldCount; i++) map[i] = dt.Columns[r.GetName(i)];
                while (r.Read())
                {
                    DataRow row = dt.NewRow();
                    // Each cell first gets the NULL default of its type, so properties the query
                    // did not return read "", NoDate or 0 instead of DBNull; reference types other
                    // than string stay DBNull.
                    foreach (DataColumn c in dt.Columns) row[c] = ConvertTo(null, c.DataType) ?? DBNull.Value;
                    for (int i = 0; i < map.Length; i++)
                        if (map[i] != null) row[map[i]] = ConvertTo(r.GetValue(i), map[i].DataType) ?? DBNull.Value;
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>The properties of type that are columns of the table, minus the key and [ReadOnly(true)] ones.</summary>
        static List<PropertyInfo> Writable(MySqlConnection con, string table, Type type, string keyField)
        {
            HashSet<string> cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // WHERE 1=0 returns no rows but still reports the column names.
            using (MySqlCommand cmd = Command(con, "SELECT * FROM " + table + " WHERE 1=0"))
            using (MySqlDataReader r = cmd.ExecuteReader())
                for (int i = 0; i < r.FieldCount; i++) cols.Add(r.GetName(i));
            // The key is left out so inserts let the database assign it and updates never change
            // it.
            return Props(type).Where(p => cols.Contains(p.Name) && !p.Name.Equals(keyField.Trim(), StringComparison.OrdinalIgnoreCase)
                && !(p.GetCustomAttributes(typeof(ReadOnlyAttribute), true).OfType<ReadOnlyAttribute>().Any(a => a.IsReadOnly))).ToList();
        }

        static object DbValue(PropertyInfo p, object obj)
        {
            object v = p.GetValue(obj, null);
            // Dates below NoDate, such as an unset DateTime.MinValue, are sent as NoDate.
            if (v is DateTime && (DateTime)v < NoDate) return NoDate;
            if (v is Enum) return Convert.ToInt32(v);
            // A null string is sent as "", any other null as NULL.
            return v ?? (p.PropertyType == typeof(string) ? "" : null);
        }

        static int Insert(MySqlConnection con, string table, Type type, object obj, string keyField)
        {
            List<PropertyInfo> props = Writable(con, table, type, keyField);
            using (MySqlCommand cmd = Command(con, ""))
            {
                // The parameters are added before the text is set; their @pN names come from
                // AddParam in property order, so the VALUES list lines up with the column list.
                string vals = string.Join(",", props.Select(p => AddParam(cmd, DbValue(p, obj))));
                // The insert and LAST_INSERT_ID() run as one command on one connection, so
                // ExecuteScalar returns the id generated by this insert.
                cmd.CommandText = "INSERT INTO " + table + " (" + string.Join(",", props.Select(p => Ident(p.Name))) + ") VALUES (" + vals + "); SELECT LAST_INSERT_ID();";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        static void Update(MySqlConnection con, string table, Type type, object obj, string keyField, object keyValue)
        {
            List<PropertyInfo> props = Writable(con, table, type, keyField);
            using (MySqlCommand cmd = Command(con, ""))
            {
                string sets = string.Join(",", props.Select(p => Ident(p.Name) + "=" + AddParam(cmd, DbValue(p, obj))));
                // The key parameter is added after all SET values, so it takes the last @pN name.
                cmd.CommandText = "UPDATE " + table + " SET " + sets + " WHERE " + Ident(keyField) + "=" + AddParam(cmd, keyValue);
                cmd.ExecuteNonQuery();
            }
        }

        static MySqlCommand Select(MySqlConnection con, Type type, string fields, string values, string sort, string prefix, string what)
        {
            MySqlCommand cmd = Command(con, "");
            // Where must get this same cmd, since it attaches the criteria parameters to it.
            cmd.CommandText = "SELECT " + what + " FROM " + TableName(type, prefix) + Where(fields, values, cmd) + OrderBy(sort);
            return cmd;
        }

        static void Log(string method, Exception ex)
        {
            framework_library.exception.HandleException("xData:", method, ex, null, true);
        }
        #endregion

        #region reads
        /// <summary>The rows matching the criteria as instances of type (never null).</summary>
        public static ArrayList GetTypedByCriteriaSpecific(string keyField, Type type, string fields, string values, string sort, string prefix, bool central)
        {
            // An empty result gives an empty list; connection and SQL errors reach the caller, as
            // reads catch nothing.
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Select(con, type, fields, values, sort, prefix, "*"))
                return ReadList(cmd, type);
        }

        /// <summary>The rows matching the criteria as a DataTable with one typed column per property.</summary>
        public static DataTable GetTypedByCriteriaSpecificTable(string keyField, Type type, string fields, string values, string sort, string prefix, bool central)
        {
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Select(con, type, fields, values, sort, prefix, "*"))
                return ReadTable(cmd, type);
        }

        public static ArrayList GetTypedCollection(string keyField, Type type, string sort, string prefix, bool central)
        {
            // Empty criteria make Where return "", so every row of the table is read.
            return GetTypedByCriteriaSpecific(keyField, type, "", "", sort, prefix, central);
        }

        /// <summary>True when at least one row matches the criteria.</summary>
        public static bool VerifyExists(string keyField, Type type, string fields, string values, string sort, string prefix, bool central)
        {
            // The sort is dropped, since ordering cannot change a count.
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Select(con, type, fields, values, "", prefix, "COUNT(*)"))
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>Calls stored procedure procName with the parameters in list order; rows become instances of type.</summary>
        public static ArrayList GetTypedCollectionByProc(string keyField, Type type, string procName, List<framework_library.oDynamicParam> parameters, string prefix, bool central)
        {
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Command(con, ""))
            {
                // A null list calls the procedure with no arguments; values are bound by position
                // in list order.
                string args = string.Join(",", (parameters ?? new List<framework_library.oDynamicParam>()).Select(p => AddParam(cmd, p.paramObject)));
                cmd.CommandText = "CALL " + Ident(procName) + "(" + args + ")";
                return ReadList(cmd, type);
            }
        }

        /// <summary>Runs raw SQL (the given T-SQL, in MSSQL mode) and returns the rows as they come.</summary>
        public static DataTable GetCustomTypedTable(string sql, bool central)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection con = Open(central))
            using (MySqlCommand cmd = Command(con, sql))
            using (MySqlDataReader r = cmd.ExecuteReader())
                dt.Load(r);
            // Load can bring key and unique constraints from the result schema; clearing them and
            // making each column nullable and writable lets callers edit and add rows freely.
            dt.PrimaryKey = new DataColumn[0];
            dt.Constraints.Clear();
            foreach (DataColumn c in dt.Columns) { c.AllowDBNull = true; c.ReadOnly = false; c.AutoIncrement = false; }
            return dt;
        }
        #endregion

        #region writes
        /// <summary>Inserts obj (its key is ignored) and returns the new id, 0 on failure.</summary>
        public static int SaveTyped(string keyField, Type type, object obj, string prefix, bool central)
        {
            try
            {
                // Any failure, including a name Ident rejects, is logged and reported as 0, so
                // callers must check the result.
                using (MySqlConnection con = Open(central))
                    return Insert(con, TableName(type, prefix), type, obj, keyField);
            }
            catch (Exception ex) { Log("SaveTyped", ex); return 0; }
        }

        /// <summary>Updates the row whose keyField equals keyValue; true when the statement ran.</summary>
        public static bool UpdateTyped(string keyField, string keyValue, Type type, object obj, string prefix, bool central)
        {
            try
            {
                using (MySqlConnection con = Open(central))
                    Update(con, TableName(type, prefix), type, obj, keyField, keyValue);
                // True also when no row has that key value: the affected row count is not checked.
                return true;
            }
            catch (Exception ex) { Log("UpdateTyped", ex); return false; }
        }

        /// <summary>Deletes the rows whose field equals value; true when the statement ran (rows or not).</summary>
        public static bool DeleteTyped(string field, string value, Type type, string prefix, bool central)
        {
            try
            {
                using (MySqlConnection con = Open(central))
                using (MySqlCommand cmd = Command(con, ""))
                {
                    cmd.CommandText = "DELETE FROM " + TableName(type, prefix) + " WHERE " + Ident(field) + "=" + AddParam(cmd, value);
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex) { Log("DeleteTyped", ex); return false; }
        }

        /// <summary>Updates the items with a key above 0 and inserts those with key 0 (their new ids are set on them).</summary>
        public static bool UpdateTypedCollection(string keyField, Type type, IEnumerable items, string prefix, bool central)
        {
            return WriteAll(keyField, type, items, prefix, central, false);
        }

        /// <summary>Inserts every item (keys ignored; the new ids are set on them).</summary>
        public static bool SaveTypedCollection(string keyField, Type type, IEnumerable items, string prefix, bool central)
        {
            return WriteAll(keyField, type, items, prefix, central, true);
        }

        static bool WriteAll(string keyField, Type type, IEnumerable items, string prefix, bool central, bool insertAll)
        {
            try
            {
                string table = TableName(type, prefix);
                // The key property is looked up ignoring case and surrounding spaces; its value
                // must convert to int.
                PropertyInfo key = type.GetProperty(keyField.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                using (MySqlConnection con = Open(central))
                    foreach (object o in items)
                    {
                        int id = Convert.ToInt32(key.GetValue(o, null));
                        // With insertAll false, key 5 updates row 5 and key 0 inserts; each
                        // inserted item gets the generated id converted to the key's type and
                        // written back onto it.
                        if (!insertAll && id > 0) Update(con, table, type, o, keyField, id);
                        else key.SetValue(o, Convert.ChangeType(Insert(con, table, type, o, keyField), key.PropertyType), null);
                    }
                // One connection serves all items; the first exception ends the loop and the
                // method returns false.
                return true;
            }
            catch (Exception ex) { Log("WriteAll", ex); return false; }
        }
        #endregion
    }
}
