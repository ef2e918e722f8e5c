/*
 * Fills new instances of T from the rows of an IDataReader or DataTable by matching each column
 * name, ignoring case, to a writable public property or to the name set by MapFromAttribute.
 * MapList reads row by row and calls Map, which uses the per-type map from GetMap, kept in a
 * shared cache. Null columns, unmatched columns and values that fail conversion are skipped,
 * leaving those properties at their defaults.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

public static class MiniMapper
{
    // cache property metadata per type
    private static ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> cache = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

    public static List<T> MapList<T>(IDataReader reader) where T : new()
    {
        var list = new List<T>();
        // Reads from the reader's current row to its end and does not close the reader.
        while (reader.Read())
        {
            list.Add(Map<T>(reader));
        }
        return list;
    }

    public static List<T> MapList<T>(DataTable dt) where T : new()
    {
        // A null table gives an empty list instead of an exception.
        if (dt == null) return new List<T>();
        return MapList<T>(dt.CreateDataReader());
    }

    public static T Map<T>(IDataReader reader) where T : new()
    {
        T obj = new T();
        Dictionary<string, PropertyInfo> map = GetMap<T>();

        for (var i = 0; i < reader.FieldCount; i++)
        {
            string colName = reader.GetName(i);

            // The map ignores case, so a column "USERID" fills a property mapped as "UserId".
            if (!map.TryGetValue(colName, out var prop))
                continue;

            if (reader.IsDBNull(i))
                continue;

            try
            {
                // For an int? property the target is int, so a 64-bit value 5 becomes int 5.
                var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                // A value that cannot convert, such as 3000000000 into int, throws here and is
                // dropped by the empty catch.
                object val = Convert.ChangeType(reader.GetValue(i), propType);
                prop.SetValue(obj, val, null);
            }
            catch { }
        }

        return obj;
    }

    private static Dictionary<string, PropertyInfo> GetMap<T>()
    {
        Type t = typeof(T);

        if (cache.TryGetValue(t, out var result))
            return result;

        result = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

        foreach (var p in t.GetProperties())
        {
            if (!p.CanWrite) continue;

            var attr = p.GetCustomAttributes(typeof(MapFromAttribute), true)
                        .FirstOrDefault() as MapFromAttribute;

            string col = attr != null ? attr.ColumnName : p.Name;

            // If two properties resolve to the same column name, the later one returned by
            // GetProperties wins.
            result[col] = p;
        }

        cache[t] = result;
        return result;
    }
}

[AttributeUsage(AttributeTargets.Property)]
public class MapFromAttribute : Attribute
{
    public string ColumnName { get; }
    public MapFromAttribute(string columnName) => ColumnName = columnName;
}
