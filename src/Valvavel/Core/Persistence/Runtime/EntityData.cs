/*
 * Implements an entity's data interface at run time as a remoting proxy: every property getter and
 * setter call arrives in Invoke and is served from a case-insensitive value dictionary. A row
 * starts either in CreateNew, which marks it new and registers it with the context at once, or in
 * CreateFromRow, which copies the reader's current row. Setters record changed columns and
 * register a loaded row with the context on its first change. GetValues then lists what to write,
 * SetStored resets the state after a write, and ConvertTo turns stored values into the property
 * types.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

namespace Valvavel.Core.Persistence.Runtime
{
  /// <summary>
  /// The values of one row behind an entity's IData interface: a proxy that answers the
  /// interface's getters and setters from a dictionary and records which columns changed.
  /// </summary>
  internal sealed class EntityData : RealProxy, IEntityHandle
  {
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _modified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps each property name of the data interface to its type; only these names are read from a
    /// row or written out.
    /// </summary>
    private readonly Dictionary<string, Type> _columns;
    private readonly EntityContext _context;

    private EntityData(Type dataInterface, string table, EntityContext context) : base(dataInterface)
    {
      _context = context;
      Table = table;
      _columns = GetColumns(dataInterface);
    }

    public string Table { get; }

    public long RowId { get; private set; }

    public bool IsNew { get; private set; }

    public bool IsModified => _modified.Count > 0;

    /// <summary>The data object for a new row.</summary>
    public static object CreateNew(Type dataInterface, string table, EntityContext context)
    {
      var data = new EntityData(dataInterface, table, context) { IsNew = true };
      context.Track(data);
      return data.GetTransparentProxy();
    }

    /// <summary>The data object filled from the reader's current row.</summary>
    public static object CreateFromRow(Type dataInterface, string table, DbDataReader reader, EntityContext context)
    {
      var data = new EntityData(dataInterface, table, context);
      // The __rowid column sets RowId. Any other column is kept only if the interface has a
      // property of that name, and database nulls are stored as null.
      for (var i = 0; i < reader.FieldCount; i++)
      {
        var name = reader.GetName(i);
        if (name == "__rowid")
        {
          data.RowId = reader.GetInt64(i);
        }
        else if (data._columns.ContainsKey(name))
        {
          data._values[name] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        }
      }

      return data.GetTransparentProxy();
    }

    /// <summary>
    /// Takes the transparent proxy returned by the factories; the cast throws for a proxy of
    /// another kind.
    /// </summary>
    public static EntityData Of(object proxy)
    {
      return (EntityData)RemotingServices.GetRealProxy(proxy);
    }

    /// <summary>The columns to write: all set ones for a new row, the changed ones otherwise.</summary>
    public List<KeyValuePair<string, object>> GetValues(bool all)
    {
      var values = new List<KeyValuePair<string, object>>();
      foreach (var column in _columns.Keys)
      {
        // Example: with columns Name and Age, a new row with only Name set gives [Name]. A loaded
        // row where only Age was assigned gives [Age] with all false, even if the assigned value
        // equals the old one.
        if (all ? _values.ContainsKey(column) : _modified.Contains(column))
        {
          object value;
          _values.TryGetValue(column, out value);
          values.Add(new KeyValuePair<string, object>(column, value));
        }
      }

      return values;
    }

    /// <summary>
    /// Runs after a write: the row has its id, is no longer new and has no pending changes, so its
    /// next setter call registers it with the context again.
    /// </summary>
    public void SetStored(long rowId)
    {
      RowId = rowId;
      IsNew = false;
      _modified.Clear();
    }

    public override IMessage Invoke(IMessage message)
    {
      var call = (IMethodCallMessage)message;
      var method = (MethodInfo)call.MethodBase;
      object result = null;
      if (method.Name == "get_Handle")
      {
        result = this;
      }
      else if (method.Name.StartsWith("get_", StringComparison.Ordinal))
      {
        object value;
        // A column that was never loaded or set yields null here, and ConvertTo turns that into
        // the type's default, such as 0 for int.
        _values.TryGetValue(method.Name.Substring(4), out value);
        result = ConvertTo(value, method.ReturnType);
      }
      else if (method.Name.StartsWith("set_", StringComparison.Ordinal))
      {
        var column = method.Name.Substring(4);
        _values[column] = call.InArgs[0];
        // This is checked before the column is added, so a loaded row is registered once, when it
        // goes from unchanged to changed. New rows were already registered at creation.
        if (!IsNew && !IsModified)
        {
          _context.Track(this);
        }

        _modified.Add(column);
      }
      else if (method.DeclaringType == typeof(object))
      {
        // GetHashCode and Equals work on this object and on proxy identity; any other object
        // method answers with the table name. Calls that match no branch return null.
        result = method.Name == "GetHashCode" ? (object)GetHashCode() : method.Name == "Equals" ? (object)ReferenceEquals(GetTransparentProxy(), call.InArgs[0]) : Table;
      }

      return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
    }

    internal static Dictionary<string, Type> GetColumns(Type dataInterface)
    {
      var columns = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
      foreach (var property in dataInterface.GetProperties())
      {
        columns[property.Name] = property.PropertyType;
      }

      return columns;
    }

    /// <summary>Converts a value as SQLite stores it to the type of the property.</summary>
    internal static object ConvertTo(object value, Type type)
    {
      // Examples: 1L to bool gives true through the text "1"; null to int gives 0, but null to
      // int? gives null; 5L to int goes through ChangeType.
      var target = Nullable.GetUnderlyingType(type) ?? type;
      if (value == null || value is DBNull)
      {
        return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
      }

      if (target.IsInstanceOfType(value))
      {
        return value;
      }

      if (target == typeof(string))
      {
        // Blob values are decoded as UTF-8 text; every other value is formatted with the invariant
        // culture.
        return value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
      }

      if (target == typeof(byte[]))
      {
        return Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
      }

      if (target == typeof(DateTime))
      {
        return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
      }

      if (target == typeof(bool))
      {
        var text = Convert.ToString(value, CultureInfo.InvariantCulture);
        return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
      }

      if (target == typeof(Guid))
      {
        return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
      }

      return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }
  }
}
