// Stand-in for Mono.Android's Android.Database: the cursor over rows that a content query returns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.Database
{
    /// <summary>
    /// Mimics Android's cursor interface and an in-memory MatrixCursor that converts stored values
    /// when they are read.
    /// </summary>
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int Position { get; }
        int ColumnCount { get; }
        string[] GetColumnNames();
        bool IsAfterLast { get; }
        bool IsClosed { get; }
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPrevious();
        bool MoveToLast();
        bool MoveToPosition(int position);
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetColumnName(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        short GetShort(int columnIndex);
        double GetDouble(int columnIndex);
        float GetFloat(int columnIndex);
        byte[] GetBlob(int columnIndex);
        bool IsNull(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows held in memory; each row is one value per column (null, string or number).</summary>
    public partial class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new();
        int position = -1;

        public MatrixCursor(string[] columnNames) { columns = columnNames; }
        public MatrixCursor(string[] columnNames, int initialCapacity) : this(columnNames) { }

        public void AddRow(object[] columnValues)
        {
            if (columnValues.Length != columns.Length) throw new ArgumentException("columnValues.length " + columnValues.Length + " != columnNames.length " + columns.Length);
            rows.Add(columnValues.Select(Java.Lang.Object.ToValue).ToArray());
        }
        public void AddRow(IEnumerable<object> columnValues) => AddRow(columnValues.ToArray());

        public int Count => rows.Count;
        public int Position => position;
        public int ColumnCount => columns.Length;
        public string[] GetColumnNames() => (string[])columns.Clone();
        public bool IsAfterLast => rows.Count == 0 || position >= rows.Count;
        public bool IsBeforeFirst => rows.Count == 0 || position < 0;
        public bool IsClosed { get; private set; }
        public bool MoveToPosition(int p)
        {
            position = Math.Clamp(p, -1, rows.Count);
            return position >= 0 && position < rows.Count;
        }
        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(position + 1);
        public bool MoveToPrevious() => MoveToPosition(position - 1);
        public bool MoveToLast() => MoveToPosition(rows.Count - 1);
        public int GetColumnIndex(string columnName)
        {
            var dot = columnName.LastIndexOf('.');
            if (dot >= 0) columnName = columnName.Substring(dot + 1);
            return Array.FindIndex(columns, c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase));
        }
        public int GetColumnIndexOrThrow(string columnName)
        {
            var i = GetColumnIndex(columnName);
            // Throws Java.Lang.Exception here, while Android throws an IllegalArgumentException.
            return i >= 0 ? i : throw new Java.Lang.Exception("column '" + columnName + "' does not exist. Available columns: [" + string.Join(", ", columns) + "]");
        }
        public string GetColumnName(int columnIndex) => columns[columnIndex];

        object Value(int column)
        {
            if (IsClosed) throw new Java.Lang.Exception("Cannot perform this operation because the cursor is closed.");
            if (position < 0 || position >= rows.Count) throw new CursorIndexOutOfBoundsException(position, rows.Count);
            if (column < 0 || column >= columns.Length) throw new CursorIndexOutOfBoundsException("Requested column: " + column + ", # of columns: " + columns.Length);
            return rows[position][column];
        }
        /// <summary>
        /// Unparsable strings give 0 and booleans give 1 or 0 here, while Android's MatrixCursor
        /// parses strings and throws a NumberFormatException on text that is not a number of the
        /// requested type.
        /// </summary>
        static double Number(object v) => v switch
        {
            null => 0,
            string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0,
            bool b => b ? 1 : 0,
            _ => Convert.ToDouble(v, CultureInfo.InvariantCulture)
        };
        /// <summary>
        /// A boolean reads as "1" or "0" here, while Android's MatrixCursor gives "true" or
        /// "false".
        /// </summary>
        public string GetString(int columnIndex) => Value(columnIndex) switch
        {
            null => null,
            string s => s,
            bool b => b ? "1" : "0",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            var v => v.ToString()
        };
        public int GetInt(int columnIndex) => (int)(long)Number(Value(columnIndex));
        public long GetLong(int columnIndex) => (long)Number(Value(columnIndex));
        public short GetShort(int columnIndex) => (short)(long)Number(Value(columnIndex));
        public double GetDouble(int columnIndex) => Number(Value(columnIndex));
        public float GetFloat(int columnIndex) => (float)Number(Value(columnIndex));
        /// <summary>
        /// Any value that is not a byte array gives null here, while Android's MatrixCursor throws
        /// a ClassCastException.
        /// </summary>
        public byte[] GetBlob(int columnIndex) => Value(columnIndex) as byte[];
        public bool IsNull(int columnIndex) => Value(columnIndex) == null;
        public void Close() => IsClosed = true;
        protected override void Dispose(bool disposing) => Close();
    }

    public partial class CursorIndexOutOfBoundsException : Java.Lang.Exception
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
        public CursorIndexOutOfBoundsException(int index, int size) : base("Index " + index + " requested, with a size of " + size) { }
    }
}
