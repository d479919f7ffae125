using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using OfficeOpenXml;

namespace framework_library
{
    public static class utils
    {
        private static readonly Random random = new Random();

        // ---- session ----

        /// <summary>True when the session holds the key (keys ignore case) with a value that is not null or "".</summary>
        public static bool verifySession(string key)
        {
            object value = HttpContext.Current?.Session?[key];
            return value != null && !(value is string && (string)value == "");
        }

        public static void disposeSession(string key)
        {
            HttpContext.Current?.Session?.Remove(key);
        }

        // ---- strings and dates ----

        /// <summary>Random letters and digits; lower case only when lowerCase is true.</summary>
        public static string RandomString(int length, bool lowerCase)
        {
            string chars = lowerCase ? "abcdefghijklmnopqrstuvwxyz0123456789" : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder();
            lock (random)
                for (int i = 0; i < length; i++)
                    sb.Append(chars[random.Next(chars.Length)]);
            return sb.ToString();
        }

        /// <summary>A dd/MM/yyyy text as a date; 1900-01-01 when it is not one.</summary>
        public static DateTime formatStringToDate(string value)
        {
            DateTime result;
            if (DateTime.TryParseExact((value ?? "").Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return new DateTime(1900, 1, 1);
        }

        /// <summary>A date as shown in captions.</summary>
        public static string fixDate(DateTime value)
        {
            return value.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>"SiteAdministrator" becomes "Site Administrator".</summary>
        public static string SplitWords(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (i > 0 && char.IsUpper(value[i]) && !char.IsUpper(value[i - 1]) && value[i - 1] != ' ')
                    sb.Append(' ');
                sb.Append(value[i]);
            }
            return sb.ToString();
        }

        /// <summary>Keeps letters, digits and spaces only.</summary>
        public static string stripCharacters(string value)
        {
            return new string((value ?? "").Where(c => char.IsLetterOrDigit(c) || c == ' ').ToArray());
        }

        /// <summary>Field codes "{property}" of an object with their values (HTML-encoded when htmlEncode).</summary>
        public static Dictionary<string, string> BuildFieldCodeList(object item, bool htmlEncode)
        {
            Dictionary<string, string> codes = new Dictionary<string, string>();
            foreach (PropertyInfo p in item.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                string value = Convert.ToString(p.GetValue(item, null)) ?? "";
                codes["{" + p.Name + "}"] = htmlEncode ? HttpUtility.HtmlEncode(value) : value;
            }
            return codes;
        }

        /// <summary>Replaces each field code in the template by its value.</summary>
        public static void MergeHTMData(ref string template, Dictionary<string, string> codes)
        {
            if (template == null)
                return;
            foreach (KeyValuePair<string, string> code in codes)
                template = template.Replace(code.Key, code.Value);
        }

        // ---- lists and tables ----

        /// <summary>A table with a typed column per public property of the list's item type, a row per item.</summary>
        public static DataTable ConvertListToDataTable(IList list)
        {
            DataTable table = new DataTable();
            if (list == null || list.Count == 0)
                return table;
            PropertyInfo[] props = list[0].GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            foreach (PropertyInfo p in props)
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (object item in list)
                table.Rows.Add(props.Select(p => p.GetValue(item, null) ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>An object of the type per row; columns fill the properties of the same name (ignoring case).</summary>
        public static ArrayList ConvertDataTableToList(DataTable table, Type type)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;
                object item = Activator.CreateInstance(type);
                foreach (DataColumn col in table.Columns)
                {
                    PropertyInfo p = type.GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (p == null || !p.CanWrite || row[col] == DBNull.Value)
                        continue;
                    Type target = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    p.SetValue(item, target.IsEnum ? Enum.ToObject(target, row[col]) : Convert.ChangeType(row[col], target, CultureInfo.InvariantCulture), null);
                }
                list.Add(item);
            }
            return list;
        }

        // ---- files ----

        /// <summary>Creates the folder (and its parents) when missing.</summary>
        public static void validateFolder(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>Writes a copy of the image no wider than size (byWidth) or with no side longer than size,
        /// to destFolder + destFileName; a smaller image is copied as it is. deleteSource removes the source after.</summary>
        public static void ResizeImage(string sourceFile, string destFolder, string destFileName, int size, bool byWidth, bool deleteSource = false)
        {
            validateFolder(destFolder);
            string dest = Path.Combine(destFolder, destFileName);
            using (Image source = Image.FromFile(sourceFile))
            {
                double scale = byWidth ? (double)size / source.Width : (double)size / Math.Max(source.Width, source.Height);
                if (scale >= 1)
                {
                    if (!string.Equals(Path.GetFullPath(sourceFile), Path.GetFullPath(dest), StringComparison.Ordinal))
                        File.Copy(sourceFile, dest, true);
                }
                else
                {
                    int w = Math.Max(1, (int)Math.Round(source.Width * scale)), h = Math.Max(1, (int)Math.Round(source.Height * scale));
                    using (Bitmap target = Draw(source, w, h, new Rectangle(0, 0, source.Width, source.Height)))
                        target.Save(dest, FormatOf(dest));
                }
            }
            if (deleteSource && !string.Equals(Path.GetFullPath(sourceFile), Path.GetFullPath(dest), StringComparison.Ordinal))
                File.Delete(sourceFile);
        }

        /// <summary>Writes an image of exactly width x height: the source scaled to cover it and cut in the centre.</summary>
        public static void ResizeCropImagePrecise(string sourceFile, string destFolder, string destFileName, int width, int height, bool deleteSource)
        {
            validateFolder(destFolder);
            string dest = Path.Combine(destFolder, destFileName);
            using (Image source = Image.FromFile(sourceFile))
            {
                double scale = Math.Max((double)width / source.Width, (double)height / source.Height);
                int cropW = Math.Min(source.Width, (int)Math.Round(width / scale)), cropH = Math.Min(source.Height, (int)Math.Round(height / scale));
                Rectangle crop = new Rectangle((source.Width - cropW) / 2, (source.Height - cropH) / 2, cropW, cropH);
                using (Bitmap target = Draw(source, width, height, crop))
                    target.Save(dest, FormatOf(dest));
            }
            if (deleteSource)
                File.Delete(sourceFile);
        }

        private static Bitmap Draw(Image source, int width, int height, Rectangle from)
        {
            Bitmap target = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(target))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, new Rectangle(0, 0, width, height), from, GraphicsUnit.Pixel);
            }
            return target;
        }

        private static ImageFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Jpeg;
            }
        }

        // ---- Excel ----

        /// <summary>The first sheet of an .xlsx: the first row names the (text) columns, each further non-empty row is a row.</summary>
        public static DataTable getDataTableFromExcel(string path)
        {
            DataTable table = new DataTable();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.FirstOrDefault();
                if (sheet == null || sheet.Dimension == null)
                    return table;
                int lastCol = sheet.Dimension.End.Column, lastRow = sheet.Dimension.End.Row;
                for (int c = 1; c <= lastCol; c++)
                    table.Columns.Add(sheet.Cells[1, c].Text.Trim());
                for (int r = 2; r <= lastRow; r++)
                {
                    string[] values = new string[lastCol];
                    for (int c = 1; c <= lastCol; c++)
                        values[c - 1] = sheet.Cells[r, c].Text;
                    if (values.Any(v => v != ""))
                        table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>Writes the table to a new .xlsx: a header row of column names, then the rows.</summary>
        public static void ExportDataTabletoExcel(DataTable table, string path)
        {
            validateFolder(Path.GetDirectoryName(path));
            if (File.Exists(path))
                File.Delete(path);
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Sheet1");
                for (int c = 0; c < table.Columns.Count; c++)
                    sheet.Cells[1, c + 1].Value = table.Columns[c].ColumnName;
                for (int r = 0; r < table.Rows.Count; r++)
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        object value = table.Rows[r][c];
                        sheet.Cells[r + 2, c + 1].Value = value == DBNull.Value ? null : value;
                        if (value is DateTime)
                            sheet.Cells[r + 2, c + 1].Style.Numberformat.Format = "dd/MM/yyyy";
                    }
                package.Save();
            }
        }
    }
}
