/*
 * Extension helpers convert .NET values to SQL literals and back, and convert between JSON, sizes,
 * colours and dates. Embedded SQL scripts are loaded by the owning type's name, formatted with
 * arguments, have their resource placeholders replaced, and are split into statements. A photo is
 * decoded with subsampling and turned upright from its EXIF orientation, then optionally written
 * back as a JPEG. RunLongAction runs work on a background task behind a blocking progress dialog
 * and reports success or failure back on the UI thread through LongActionState. Two small SQLite
 * row classes close the file.
 */
using Android.Content;
using Android.Media;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Optimum.Library
{
    static partial class Tools
    {
        /// <summary>
        /// Literal that every nullable ToSql overload and ToSql(string) return for a missing value,
        /// so it is emitted unquoted into SQL text.
        /// </summary>
        public const string SqlNull = "null";

        /// <summary>
        /// Layout sizes in density-independent pixels, meant for Dp2Px; MarginDP50 is half of
        /// MarginDP, so 4.
        /// </summary>
        public const int BorderDP = 1;
        public const int MarginDP = 8;
        public const int MarginDP50 = MarginDP / 2;
        public const int CornerRadiusDP = 7;

        /// <summary>
        /// Byte multiples kept as decimal, so dividing a byte count by them yields a fractional
        /// decimal rather than an integer quotient.
        /// </summary>
        public const decimal Kb = 1024m;
        public const decimal Mb = 1048576m;

        public static object LastSqliteIdEditorWhere { get; set; }

        /// <summary>
        /// Multiplies by the screen density and rounds half away from zero: density 1.5 turns 1 dp
        /// into 1.5, which becomes 2 px, and density 2.625 turns 8 dp into 21 px.
        /// </summary>
        public static int Dp2Px(this Android.Content.Res.Resources resources, int dp) =>
            (int)Math.Round(resources.DisplayMetrics.Density * dp, 0, MidpointRounding.AwayFromZero);

        public static string ToSql(this bool value) => value ? "1" : "0";
        public static string ToSql(this int value) => value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        public static string ToSql(this long value) => value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        public static string ToSql(this decimal value) => value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        /// <summary>
        /// The date is written with the invariant culture's general pattern and wrapped in single
        /// quotes, so the literal is the same whatever the device locale.
        /// </summary>
        public static string ToSql(this DateTime value) => "'{0}'".Arguments(value.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
        /// <summary>
        /// Stored as the packed ARGB integer in decimal form, for example opaque white becomes -1;
        /// ToColor(object) reverses this through ToInt.
        /// </summary>
        public static string ToSql(this Color value) => value.ToArgb().ToSql();
        /// <summary>
        /// Null or whitespace-only text becomes the unquoted null literal; otherwise single quotes
        /// are doubled and the text is trimmed before quoting, so it's becomes 'it''s'.
        /// </summary>
        public static string ToSql(this string value) => value.HasValue() ? "'{0}'".Arguments(value.Replace("'", "''").Trim()) : SqlNull;

        /// <summary>
        /// Each nullable overload forwards a present value to its non-nullable twin and maps a
        /// missing value to SqlNull.
        /// </summary>
        public static string ToSql(this bool? value) => value.HasValue ? value.Value.ToSql() : SqlNull;
        public static string ToSql(this int? value) => value.HasValue ? value.Value.ToSql() : SqlNull;
        public static string ToSql(this long? value) => value.HasValue ? value.Value.ToSql() : SqlNull;
        public static string ToSql(this decimal? value) => value.HasValue ? value.Value.ToSql() : SqlNull;
        public static string ToSql(this DateTime? value) => value.HasValue ? value.Value.ToSql() : SqlNull;
        public static string ToSql(this Color? value) => value.HasValue ? value.Value.ToSql() : SqlNull;

        public static string ToStr(this object value) => value.ToStr(null);

        /// <summary>
        /// Null, DBNull and text that is empty after trimming all give nullReplacement, so callers
        /// never see a blank string unless they pass one in.
        /// </summary>
        public static string ToStr(this object value, string nullReplacement)
        {
            if (value == null || value == DBNull.Value)
                return nullReplacement;
            // Convert.ToString formats with the current culture, so numbers and dates come out in
            // the device's format.
            string text = Convert.ToString(value).Trim();
            return text.HasValue() ? text : nullReplacement;
        }

        /// <summary>
        /// The value goes through an integer conversion and any non-zero number counts as true,
        /// which matches the "1"/"0" written by ToSql(bool); non-numeric text such as "true" makes
        /// Convert throw.
        /// </summary>
        public static bool? ToBool(this object value) =>
            value == null || value == DBNull.Value ? (bool?)null : Convert.ToInt32(value) != 0;

        public static int? ToInt(this object value) =>
            value == null || value == DBNull.Value ? (int?)null : Convert.ToInt32(value);

        public static long? ToLong(this object value) =>
            value == null || value == DBNull.Value ? (long?)null : Convert.ToInt64(value);

        public static decimal? ToDecimal(this object value) =>
            value == null || value == DBNull.Value ? (decimal?)null : Convert.ToDecimal(value);

        public static DateTime? ToDateTime(this object value) =>
            value == null || value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value);

        /// <summary>
        /// The ARGB colour is read back through ToInt, so a cell written by ToSql(Color)
        /// round-trips to the same colour.
        /// </summary>
        public static Color? ToColor(this object value) =>
            value == null || value == DBNull.Value ? (Color?)null : Color.FromArgb(value.ToInt().Value);

        /// <summary>
        /// Unlike the object overload, this one uses Convert.ToBoolean, which accepts
        /// "True"/"False" in any letter case but throws on "1" or "0". Blank text gives null.
        /// </summary>
        public static bool? ToBool(this string value) =>
            !value.HasValue() ? (bool?)null : Convert.ToBoolean(value);

        /// <summary>
        /// With applySqlCulture the text is parsed with invariant number rules, as produced by
        /// ToSql. Otherwise the device culture is used, so "1,5" and "1.5" can parse differently
        /// between the two modes in the decimal overload.
        /// </summary>
        public static int? ToInt(this string value, bool applySqlCulture)
        {
            if (!value.HasValue())
                return null;
            return applySqlCulture ? Convert.ToInt32(value, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToInt32(value);
        }

        public static long? ToLong(this string value, bool applySqlCulture)
        {
            if (!value.HasValue())
                return null;
            return applySqlCulture ? Convert.ToInt64(value, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToInt64(value);
        }

        public static decimal? ToDecimal(this string value, bool applySqlCulture)
        {
            if (!value.HasValue())
                return null;
            return applySqlCulture ? Convert.ToDecimal(value, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToDecimal(value);
        }

        public static DateTime? ToDateTime(this string value, bool applySqlCulture)
        {
            if (!value.HasValue())
                return null;
            return applySqlCulture ? Convert.ToDateTime(value, CultureInfo.InvariantCulture.DateTimeFormat) : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Blank JSON yields default(T) without touching the serializer. Otherwise the text is
        /// encoded to UTF-8 bytes and read back by DataContractJsonSerializer for type T.
        /// </summary>
        public static T Json2Object<T>(this string json)
        {
            T result = default(T);
            if (json.HasValue())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                    result = (T)serializer.ReadObject(stream);
            }
            return result;
        }

        /// <summary>
        /// Serialises with DataContractJsonSerializer and decodes the bytes as UTF-8. A value equal
        /// to default(T) yields an empty string, so null and also 0 or false for value types
        /// produce "".
        /// </summary>
        public static string Object2Json<T>(this T obj)
        {
            string result = string.Empty;
            if (!EqualityComparer<T>.Default.Equals(obj, default(T)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, obj);
                    result = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the same amount to both sides and rounds half away from zero, so 10x20 plus 0.5
        /// becomes 11x21.
        /// </summary>
        public static Size Add(this Size size, double component) =>
            new Size((int)Math.Round(size.Width + component, MidpointRounding.AwayFromZero),
                     (int)Math.Round(size.Height + component, MidpointRounding.AwayFromZero));

        /// <summary>
        /// Scales both sides with half-away-from-zero rounding, for example 3x5 times 1.5 gives
        /// 4.5x7.5, which becomes 5x8.
        /// </summary>
        public static Size Multiply(this Size size, double multiplier) =>
            new Size((int)Math.Round(size.Width * multiplier, MidpointRounding.AwayFromZero),
                     (int)Math.Round(size.Height * multiplier, MidpointRounding.AwayFromZero));

        /// <summary>
        /// Alpha is kept, and each colour channel is scaled, truncated and capped at 255, so a red
        /// of 200 times 1.5 gives 255.
        /// </summary>
        public static Color Multiply(this Color color, double multiplier) =>
            Color.FromArgb(color.A,
                           Math.Min((int)(color.R * multiplier), 255),
                           Math.Min((int)(color.G * multiplier), 255),
                           Math.Min((int)(color.B * multiplier), 255));

        /// <summary>
        /// Averages each channel, alpha included, with integer division, so 255 blended with 0
        /// gives 127.
        /// </summary>
        public static Color Blend(this Color color, Color addToBlend) =>
            Color.FromArgb((color.A + addToBlend.A) / 2,
                           (color.R + addToBlend.R) / 2,
                           (color.G + addToBlend.G) / 2,
                           (color.B + addToBlend.B) / 2);

        public static Android.Graphics.Color ToAndroid(this Color color) =>
            Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B);

        /// <summary>
        /// Weeks start on Monday and the time of day is dropped. Sunday goes back 6 days, and a
        /// Wednesday goes back 1 - 3 = -2 days to Monday.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dateTime) =>
            dateTime.DayOfWeek == DayOfWeek.Sunday
                ? dateTime.Date.AddDays(-6)
                : dateTime.Date.AddDays(1 - (int)dateTime.DayOfWeek);

        /// <summary>
        /// Returns the Sunday at midnight, not the end of that day, so range checks that use it as
        /// an upper bound must compare by date.
        /// </summary>
        public static DateTime EndOfWeek(this DateTime dateTime) => dateTime.StartOfWeek().AddDays(6);

        public static DateTime StartOfMonth(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, 1);

        /// <summary>
        /// Steps to the first of the next month and back one day, which handles month lengths and
        /// leap years; the time is midnight of the last day.
        /// </summary>
        public static DateTime EndOfMonth(this DateTime dateTime) => dateTime.StartOfMonth().AddMonths(1).AddDays(-1);

        public static DateTime StartOfYear(this DateTime dateTime) => new DateTime(dateTime.Year, 1, 1);

        public static DateTime EndOfYear(this DateTime dateTime) => new DateTime(dateTime.Year, 12, 31);

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0. Neither stream is flushed, rewound or
        /// disposed here.
        /// </summary>
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, read);
        }

        /// <summary>
        /// False for null, empty and whitespace-only text; the blank checks across this class rely
        /// on this.
        /// </summary>
        public static bool HasValue(this string s) => s != null && s.Trim() != string.Empty;

        /// <summary>
        /// The length check runs before the null check, so a null string with a length below 1
        /// still throws. Strings shorter than length are returned unchanged.
        /// </summary>
        public static string Left(this string s, int length)
        {
            if (length < 1)
                throw new ArgumentOutOfRangeException("length");
            if (s == null)
                return null;
            return s.Length < length ? s : s.Substring(0, length);
        }

        /// <summary>
        /// Truncates to the MaxLength registered in Settings.DbTypes under dbTypeName; the indexer
        /// lookup decides what happens for an unknown name.
        /// </summary>
        public static string Left(this string s, string dbTypeName) => s.Left(Settings.DbTypes[dbTypeName].MaxLength);

        /// <summary>
        /// Truncation happens before quoting, so the stored value fits MaxLength even though
        /// doubled quotes can make the literal itself longer.
        /// </summary>
        public static string ToSql(this string s, string dbTypeName) => s.Left(dbTypeName).ToSql();

        /// <summary>
        /// Both helpers are plain string.Format aliases, so literal braces in the format must be
        /// doubled.
        /// </summary>
        public static string Arguments(this string format, params object[] args) => string.Format(format, args);
        public static string Args(this string format, params object[] args) => string.Format(format, args);

        /// <summary>
        /// Puts the SQL text first so a query string can be run fluently; each call only forwards
        /// to the same-named Server method.
        /// </summary>
        public static void Execute(this string sql, Server targetServer) => targetServer.Execute(sql);
        public static DataSet GetDataSet(this string sql, Server targetServer) => targetServer.GetDataSet(sql);
        public static DataTable GetDataTable(this string sql, Server targetServer) => targetServer.GetDataTable(sql);
        public static DataRow GetDataRow(this string sql, Server targetServer) => targetServer.GetDataRow(sql);
        public static object GetDataCell(this string sql, Server targetServer) => targetServer.GetDataCell(sql);

        /// <summary>
        /// Fills every slot with the same reference; a length of 0 gives an empty array.
        /// </summary>
        public static string[] CreateArray(this string item, int length)
        {
            string[] items = new string[length];
            for (int i = 0; i < length; i++)
                items[i] = item;
            return items;
        }

        /// <summary>
        /// Finds the first item whose ActivityType matches and inserts at its index, pushing it
        /// down. A missing anchor is reported as ArgumentNullException.
        /// </summary>
        public static void InsertBeforeMenuItem(this List<MenuItem> menuItems, Type insertBeforeType, MenuItem menuItemToInsert)
        {
            if (menuItems == null)
                throw new ArgumentNullException("menuItems");
            if (insertBeforeType == null)
                throw new ArgumentNullException("insertBeforeType");
            if (menuItemToInsert == null)
                throw new ArgumentNullException("menuItemToInsert");

            MenuItem insertBeforeMenuItem = menuItems.Where(x => x.ActivityType == insertBeforeType).FirstOrDefault();
            if (insertBeforeMenuItem == null)
                throw new ArgumentNullException("insertBeforeMenuItem");

            int index = menuItems.IndexOf(insertBeforeMenuItem);
            // An item with its own Category goes in as given. An activity item without one is
            // rebuilt with the anchor's Category, and any other item becomes a category-only entry
            // named after the anchor's Category.
            if (menuItemToInsert.Category.HasValue())
                menuItems.Insert(index, menuItemToInsert);
            else if (menuItemToInsert.ActivityType != null)
                menuItems.Insert(index, new MenuItem(insertBeforeMenuItem.Category, menuItemToInsert.ActivityType, menuItemToInsert.ImageId));
            else
                menuItems.Insert(index, new MenuItem(insertBeforeMenuItem.Category));
        }

        /// <summary>
        /// Same matching and rebuilding rules as InsertBeforeMenuItem, but the position is one past
        /// the anchor, so an anchor at the end appends.
        /// </summary>
        public static void InsertAfterMenuItem(this List<MenuItem> menuItems, Type insertAfterType, MenuItem menuItemToInsert)
        {
            if (menuItems == null)
                throw new ArgumentNullException("menuItems");
            if (insertAfterType == null)
                throw new ArgumentNullException("insertAfterType");
            if (menuItemToInsert == null)
                throw new ArgumentNullException("menuItemToInsert");

            MenuItem insertAfterMenuItem = menuItems.Where(x => x.ActivityType == insertAfterType).FirstOrDefault();
            if (insertAfterMenuItem == null)
                throw new ArgumentNullException("insertAfterMenuItem");

            int index = menuItems.IndexOf(insertAfterMenuItem) + 1;
            if (menuItemToInsert.Category.HasValue())
                menuItems.Insert(index, menuItemToInsert);
            else if (menuItemToInsert.ActivityType != null)
                menuItems.Insert(index, new MenuItem(insertAfterMenuItem.Category, menuItemToInsert.ActivityType, menuItemToInsert.ImageId));
            else
                menuItems.Insert(index, new MenuItem(insertAfterMenuItem.Category));
        }

        /// <summary>
        /// Decodes in two passes: first only the dimensions, to choose a power-of-two sample size,
        /// then the pixels. The result is rotated so it displays upright.
        /// </summary>
        public static Android.Graphics.Bitmap Resize2Bitmap(string originalFilePath, int maxDimension)
        {
            // With InJustDecodeBounds no pixels are allocated; the call only fills OutWidth and
            // OutHeight.
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
            Android.Graphics.BitmapFactory.DecodeFile(originalFilePath, options);

            int width = options.OutWidth;
            int height = options.OutHeight;
            // The sample size starts at 2 and doubles until both sides fit, so the
            // image is always decoded at half size or less, even when it is already smaller than
            // maxDimension. Example: 4000x3000 with maxDimension 1024 gives 4 (1000x750).
            int sampleSize = 2;
            while (width / sampleSize > maxDimension || height / sampleSize > maxDimension)
                sampleSize *= 2;

            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;
            // RGB565 uses 2 bytes per pixel instead of 4 and drops the alpha channel.
            options.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565;
            Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(originalFilePath, options);

            // The file is opened a second time to read its EXIF metadata; a missing Orientation
            // tag defaults to 1, which means no rotation.
            var exif = new ExifInterface(originalFilePath);
            int orientation = exif.GetAttributeInt("Orientation", 1);
            int rotation = 0;
            // EXIF orientation 6, 3 and 8 map to 90, 180 and 270 degrees. Every other value,
            // including the mirrored ones, leaves the rotation at 0.
            switch (orientation)
            {
                case 6:
                    rotation = 90;
                    break;
                case 3:
                    rotation = 180;
                    break;
                case 8:
                    rotation = 270;
                    break;
            }

            var matrix = new Android.Graphics.Matrix();
            // With rotation 0 the matrix stays identity, but CreateBitmap still builds the
            // returned bitmap from the decoded one.
            matrix.PostRotate(rotation);
            return Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }

        /// <summary>
        /// Writes the resized, rotated bitmap as a JPEG at quality 100 into
        /// Settings.TemporaryFolder as "Resized_" plus the original name. FileMode.Create
        /// overwrites an earlier copy of the same name.
        /// </summary>
        public static FileInfo Resize2File(string originalFilePath, int maxDimension)
        {
            Android.Graphics.Bitmap bitmap = Resize2Bitmap(originalFilePath, maxDimension);
            var originalFile = new FileInfo(originalFilePath);
            var resizedFile = new Java.IO.File(Settings.TemporaryFolder, "Resized_{0}".Arguments(originalFile.Name));
            using (var stream = new FileStream(resizedFile.AbsolutePath, FileMode.Create))
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
            return new FileInfo(resizedFile.AbsolutePath);
        }

        /// <summary>
        /// Enumerable.Sum over decimal? skips null and DBNull cells and returns 0, not null, for no
        /// rows or when every cell is null.
        /// </summary>
        public static decimal? Sum(this IEnumerable<DataRow> rows, string columnName) =>
            Enumerable.Sum(rows, x => x[columnName].ToDecimal());

        /// <summary>
        /// Uses the runtime type of obj, so a subclass loads its own script rather than the
        /// declaring class's.
        /// </summary>
        public static List<string> GetSqlBatch(this object obj, params object[] args) =>
            GetSqlBatch(obj.GetType(), args);

        public static List<string> GetSqlBatchNamed(this object obj, string batchName, params object[] args) =>
            GetSqlBatchNamed(obj.GetType(), batchName, args);

        /// <summary>
        /// The resource name is the type's full name plus ".sqlSelect", so Optimum.X.Y maps to
        /// "Optimum.X.Y.sqlSelect" and Shop.Orders maps to "Custom.Shop.Orders.sqlSelect".
        /// </summary>
        public static List<string> GetSqlBatch(this Type type, params object[] args)
        {
            string sqlBatchName = "{0}.sqlSelect".Arguments(type.FullName);
            if (!sqlBatchName.StartsWith("Optimum."))
                sqlBatchName = "Custom." + sqlBatchName;
            return GetSqlBatch(type.Assembly, sqlBatchName, args);
        }

        public static List<string> GetSqlBatchNamed(this Type type, string batchName, params object[] args)
        {
            string sqlBatchName = "{0}.{1}.sqlSelect".Arguments(type.FullName, batchName);
            if (!sqlBatchName.StartsWith("Optimum."))
                sqlBatchName = "Custom." + sqlBatchName;
            return GetSqlBatch(type.Assembly, sqlBatchName, args);
        }

        /// <summary>
        /// Reads the embedded script from the given assembly. A missing resource raises
        /// SqlBatchNotFoundException.
        /// </summary>
        public static List<string> GetSqlBatch(Assembly assembly, string sqlBatchName, params object[] args)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (!sqlBatchName.HasValue())
                throw new ArgumentNullException("sqlBatchName");

            string sql;
            using (Stream stream = assembly.GetManifestResourceStream(sqlBatchName))
            {
                if (stream == null)
                    throw new SqlBatchNotFoundException(sqlBatchName);
                using (var reader = new StreamReader(stream))
                    sql = reader.ReadToEnd();
            }

            // Arguments are applied before placeholder translation, so a script called with
            // arguments must double its literal braces; without arguments the text is left as
            // written.
            if (args.Any())
                sql = sql.Arguments(args);
            // The ResourceManager uses the batch name as its base name, so each script has its own
            // resource file of translated texts.
            sql = TranslateSqlFile(sql, new ResourceManager(sqlBatchName, assembly));

            // Statements are separated by a line that holds only a lower-case "go" with CRLF line
            // endings. Other casings or LF-only files stay one statement, and empty pieces are
            // dropped.
            return new List<string>(sql.Split(new[] { "\r\ngo\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string TranslateSqlFile(string sqlFile, ResourceManager resourceManager)
        {
            if (sqlFile == null)
                throw new ArgumentNullException("sqlFile");
            if (resourceManager == null)
                throw new ArgumentNullException("resourceManager");

            const string start = "'@";
            const string end = "'";

            if (sqlFile.Length > start.Length + end.Length)
            {
                int startIndex;
                int endIndex = 0;
                // The search resumes one character past endIndex, which after each replacement
                // points at the last character of the inserted text, so the replacement itself is
                // never searched again.
                while ((startIndex = sqlFile.IndexOf(start, endIndex + end.Length)) >= 0)
                {
                    endIndex = sqlFile.IndexOf(end, startIndex + start.Length);
                    // The placeholder includes both quotes; the key is the text between "'@" and
                    // the closing quote.
                    string placeholder = sqlFile.Substring(startIndex, endIndex + end.Length - startIndex);
                    string key = placeholder.Substring(start.Length, placeholder.Length - start.Length - end.Length);
                    string text = resourceManager.GetString(key);
                    if (!text.HasValue())
                        throw new Exception(Resx.Optimum.Library.Tools.xResourceFileOfSqlScript0DoesNotContainEntryFor1.Arguments(resourceManager.BaseName, placeholder));
                    // Replace swaps every later copy of the same placeholder as well, so repeated
                    // keys are looked up once.
                    string replacement = text.ToSql();
                    sqlFile = sqlFile.Replace(placeholder, replacement);
                    // Shifts endIndex by the change in length, for example a 9-character '@Title'
                    // replaced by the 8-character 'Orders' moves it back one.
                    endIndex += replacement.Length - placeholder.Length;
                }
            }
            return sqlFile;
        }

        /// <summary>
        /// A DBNull id becomes null through ToInt, and a blank name becomes null through ToStr,
        /// before both go to IdValue.Create.
        /// </summary>
        public static IdValue GetIdValue(this DataRow row, string columnId, string columnName)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            if (!columnId.HasValue())
                throw new ArgumentNullException("columnId");
            if (!columnName.HasValue())
                throw new ArgumentNullException("columnName");
            return IdValue.Create(row[columnId].ToInt(), row[columnName].ToStr(), false);
        }

        public static IdValue GetIdValue(this DataRow row, string columnId, string columnName, string columnColor)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            if (!columnId.HasValue())
                throw new ArgumentNullException("columnId");
            if (!columnName.HasValue())
                throw new ArgumentNullException("columnName");
            if (!columnColor.HasValue())
                throw new ArgumentNullException("columnColor");
            return IdValue.Create(row[columnId].ToInt(), row[columnName].ToStr(), row[columnColor].ToInt(), false);
        }

        /// <summary>
        /// Reads an activity's title from a static non-public string property, found by reflection
        /// over this assembly only.
        /// </summary>
        public static string GetActivityTitle(this Type activityType)
        {
            if (activityType == null)
                throw new ArgumentNullException("activityType");

            // For A.B.Main this gives A.B.R, Resx.A.B.Main and _Main. For the nested
            // A.B.Outer+Inner it gives A.B.R, Resx.A.B.Outer and _Outer_Inner.
            string[] parts = activityType.FullName.Split('.');
            string typeName1 = "{0}.R".Arguments(string.Join(".", parts.Take(parts.Length - 1)));
            string typeName2 = "Resx.{0}".Arguments(activityType.FullName.Split('+')[0]);
            string propertyName = "_{0}".Arguments(parts.Last()).Replace('+', '_');

            // The namespace's R class is tried first, and the Resx mirror of the outer type is
            // used only when no R class exists.
            Type resourceType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(x => x.FullName == typeName1);
            if (resourceType == null)
                resourceType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(x => x.FullName == typeName2);
            if (resourceType == null)
                throw new Exception("Activity type \"{0}\" has no corresponding resource types \"{1}\" nor \"{2}\".".Arguments(activityType.FullName, typeName1, typeName2));

            PropertyInfo property = resourceType.GetProperty(propertyName, BindingFlags.Static | BindingFlags.NonPublic);
            if (property == null)
                throw new Exception("Activity type \"{0}\" has corresponding resource type \"{1}\", but it has no corresponding property \"{2}\".".Arguments(activityType.FullName, resourceType.FullName, propertyName));

            return property.GetValue(null).ToString();
        }

        public static string Format<T>(this object value) where T : EditorFragment, IDisplayFormattable =>
            Settings.Format<T>(value);

        /// <summary>
        /// Null or DBNull gives null. Otherwise the value is formatted through
        /// Settings.Format&lt;T&gt;, with a present measure appended in parentheses after it.
        /// </summary>
        public static string Format<T>(this object value, object measure) where T : EditorFragment, IDisplayFormattable
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (measure != null && measure != DBNull.Value)
                return "{0} ({1})".Arguments(value.Format<T>(), measure);
            return value.Format<T>();
        }

        /// <summary>
        /// Must be called on the UI thread, because the completion continuation is scheduled on the
        /// caller's synchronization context. The dialog cannot be cancelled, so it blocks the
        /// screen until the task finishes.
        /// </summary>
        public static void RunLongAction(this Android.App.Activity activity, Action action, Action callBack = null, Action<Exception> exceptionCallBack = null)
        {
            var state = new LongActionState
            {
                action = action,
                exceptionCallBack = exceptionCallBack,
                activity = activity,
                callBack = callBack
            };
            if (state.activity == null)
                throw new ArgumentNullException("context");
            if (state.action == null)
                throw new ArgumentNullException("action");

            state.progress = new Android.App.Dialog(state.activity, 2131755803);
            state.progress.SetContentView(new Android.Widget.ProgressBar(state.activity),
                new Android.Widget.RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent));
            state.progress.SetCancelable(false);
            state.progress.Show();

            state.cts = new CancellationTokenSource();
            // The token is not cancelled when the task starts; it is cancelled only by RunAction
            // to flag failure to the continuation.
            Task task = Task.Factory.StartNew(new Action(state.RunAction), state.cts.Token);
            task.ContinueWith(new Action<Task>(state.CompleteLongAction), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private sealed partial class LongActionState
        {
            /// <summary>
            /// Shared between the worker and UI threads: the worker sets cts on failure, and the
            /// continuation reads it to decide whether callBack runs.
            /// </summary>
            public Action action;
            public CancellationTokenSource cts;
            public Action<Exception> exceptionCallBack;
            public Android.App.Activity activity;
            public Android.App.Dialog progress;
            public Action callBack;

            internal void RunAction()
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    // Cancelling makes CompleteLongAction skip the success callback. The exception
                    // goes to the exception callback, or is shown, on the UI thread.
                    cts.Cancel();
                    if (exceptionCallBack != null)
                        activity.RunOnUiThread(new Action(new ExceptionCallbackState { exception = exception, ActionState = this }.InvokeExceptionCallback));
                    else
                        activity.RunOnUiThread(() => Messaging.ShowError(exception));
                }
            }

            /// <summary>
            /// Runs on the UI thread after RunAction returns and always closes the dialog. callBack
            /// runs only when no failure was flagged, and any exception it throws is shown instead
            /// of propagated.
            /// </summary>
            internal void CompleteLongAction(Task task)
            {
                progress.Dismiss();
                if (!cts.IsCancellationRequested && callBack != null)
                {
                    try
                    {
                        callBack();
                    }
                    catch (Exception ex)
                    {
                        Messaging.ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the exception and its owning state, so the exception callback can be posted to
        /// the UI thread as a parameterless delegate.
        /// </summary>
        private sealed class ExceptionCallbackState
        {
            public Exception exception;
            public LongActionState ActionState;

            internal void InvokeExceptionCallback() => ActionState.exceptionCallBack(exception);
        }
    }

    /// <summary>
    /// Row type for the SQLite library, keyed by Id, with a parameterless constructor for
    /// materialising rows.
    /// </summary>
    class TrdTrnType
    {
        public TrdTrnType()
        {
        }

        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Row type for the SQLite library, keyed by the string ObjectId; each bool property is a
    /// separate stored flag.
    /// </summary>
    class UsrObject
    {
        [SQLite.PrimaryKey]
        public string ObjectId { get; set; }
        public bool VwData { get; set; }
        public bool InsData { get; set; }
        public bool UpdData { get; set; }
        public bool DltData { get; set; }
        public bool VwAttachments { get; set; }
        public bool InsAttachments { get; set; }
        public bool DltAttachments { get; set; }
    }
}
