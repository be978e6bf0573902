/*
 * Wraps one open SQLite connection together with a catalog of named SQL, and writes entity changes
 * only when a transaction ends. Tracked entity data collects in a pending list, and nested
 * BeginTransaction and EndTransaction calls share one SQLite transaction. The outermost end either
 * flushes the pending entities and commits, or rolls back when any level ended incomplete.
 * EntityContextScope keeps a per-thread stack of contexts whose top is the one accessors and
 * transaction scopes use, and EntityTransactionScope wraps the begin and end calls in a using
 * block.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// An SQLite database file with the catalog of its named SQL. It keeps the new and the changed
  /// entities, so that a completed transaction writes them.
  /// </summary>
  public sealed class EntityContext : IEntityContext
  {
    private readonly List<EntityData> _pending = new List<EntityData>();
    /// <summary>
    /// Set only between the outermost BeginTransaction and EndTransaction; CreateCommand attaches
    /// it to every command made in that time.
    /// </summary>
    private SQLiteTransaction _transaction;
    private int _transactionDepth;
    /// <summary>
    /// The flag is sticky for one outermost transaction: a single incomplete end at any depth rolls
    /// the whole transaction back.
    /// </summary>
    private bool _rollbackOnly;

    public EntityContext(string databaseFile, SqlCatalog catalog)
    {
      Catalog = catalog;
      // FailIfMissing makes Open throw when the file does not exist, so a new database must be
      // made with CreateDatabase first.
      Connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;FailIfMissing=True;");
      Connection.Open();
    }

    public SqlCatalog Catalog { get; }

    internal SQLiteConnection Connection { get; }

    /// <summary>Makes a new database file from the catalog's schema.</summary>
    public static void CreateDatabase(string databaseFile, SqlCatalog catalog)
    {
      var directory = Path.GetDirectoryName(Path.GetFullPath(databaseFile));
      Directory.CreateDirectory(directory);
      // Without FailIfMissing, opening the connection creates the file.
      using (var connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
      {
        connection.Open();
        using (var command = new SQLiteCommand(catalog.Schema, connection))
        {
          command.ExecuteNonQuery();
        }
      }
    }

    internal SQLiteCommand CreateCommand(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
    {
      var command = new SQLiteCommand(sql, Connection, _transaction);
      foreach (var parameter in parameters)
      {
        command.Parameters.AddWithValue("@" + parameter.Key, ToDbValue(parameter.Value));
      }

      return command;
    }

    /// <summary>Keeps a new or changed entity until the next completed or rolled back transaction.</summary>
    internal void Track(EntityData data)
    {
      _pending.Add(data);
    }

    internal void BeginTransaction()
    {
      // Only the call that raises the depth from 0 opens a transaction. Example: an outer and an
      // inner Begin give depth 2. The inner End(false) drops it to 1 and sets _rollbackOnly, and
      // the outer End(true) reaches 0 and rolls back.
      if (_transactionDepth++ == 0)
      {
        _rollbackOnly = false;
        _transaction = Connection.BeginTransaction();
      }
    }

    internal void EndTransaction(bool complete)
    {
      _rollbackOnly |= !complete;
      if (--_transactionDepth > 0)
      {
        return;
      }

      // The finally block empties the pending list and drops the transaction even when Flush or
      // Commit throws, so a failed write is not repeated at the next transaction.
      try
      {
        if (!_rollbackOnly)
        {
          Flush();
          _transaction.Commit();
        }
        else
        {
          _transaction.Rollback();
        }
      }
      finally
      {
        _pending.Clear();
        _transaction.Dispose();
        _transaction = null;
      }
    }

    /// <summary>Inserts the new entities and updates the changed ones.</summary>
    private void Flush()
    {
      foreach (var data in _pending)
      {
        // Tracked data that is neither new nor changed writes nothing.
        if (!data.IsNew && !data.IsModified)
        {
          continue;
        }

        var values = data.GetValues(data.IsNew);
        string sql;
        if (data.IsNew)
        {
          // A new entity with no values is inserted with DEFAULT VALUES, because an empty column
          // list is not valid SQL.
          sql = values.Count == 0
            ? $"INSERT INTO [{data.Table}] DEFAULT VALUES"
            : $"INSERT INTO [{data.Table}] ({string.Join(", ", values.ConvertAll(v => "[" + v.Key + "]"))}) VALUES ({string.Join(", ", values.ConvertAll(v => "@" + v.Key))})";
        }
        else
        {
          sql = $"UPDATE [{data.Table}] SET {string.Join(", ", values.ConvertAll(v => $"[{v.Key}] = @{v.Key}"))} WHERE rowid = @__rowid";
          // The rowid is added after the SET text is built, so __rowid is bound only in the WHERE
          // clause.
          values.Add(new KeyValuePair<string, object>("__rowid", data.RowId));
        }

        using (var command = CreateCommand(sql, values))
        {
          command.ExecuteNonQuery();
        }

        if (data.IsNew)
        {
          // LastInsertRowId is read right after the insert on the same connection, so it gives the
          // new row's id.
          data.SetStored(Connection.LastInsertRowId);
        }
        else
        {
          data.SetStored(data.RowId);
        }
      }
    }

    internal static object ToDbValue(object value)
    {
      switch (value)
      {
        case null:
          return DBNull.Value;
        case DateTime dateTime:
          // DateTimes are stored as fixed-width invariant text with milliseconds, so text order
          // matches time order.
          return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        case bool flag:
          return flag ? 1L : 0L;
        case Guid guid:
          return guid.ToString();
        case Enum enumValue:
          // Enums are stored by member name, so renaming a member changes what is written and what
          // existing rows match.
          return enumValue.ToString();
        default:
          return value;
      }
    }

    public void Dispose()
    {
      Connection.Dispose();
    }
  }

  /// <summary>Makes a context the current one for the accessors created inside it.</summary>
  public sealed class EntityContextScope : IDisposable
  {
    /// <summary>
    /// Scopes nest and the innermost open one is current. Each thread has its own stack.
    /// </summary>
    [ThreadStatic]
    private static Stack<IEntityContext> _contexts;

    public EntityContextScope(IEntityContext context)
    {
      // A ThreadStatic field starts as null on every thread, so each thread creates its own stack
      // on first use.
      if (_contexts == null)
      {
        _contexts = new Stack<IEntityContext>();
      }

      _contexts.Push(context ?? throw new ArgumentNullException(nameof(context)));
    }

    internal static EntityContext Current
    {
      get
      {
        if (_contexts == null || _contexts.Count == 0)
        {
          throw new InvalidOperationException("No EntityContextScope is open.");
        }

        // Accessors need EntityContext's internal members, so another IEntityContext pushed here
        // fails this cast when it is used.
        return (EntityContext)_contexts.Peek();
      }
    }

    public void Dispose()
    {
      // Pops the top entry, so scopes must be disposed in the reverse order of their creation.
      _contexts.Pop();
    }
  }

  /// <summary>
  /// A transaction on the current context: Complete commits it with the new and changed entities,
  /// leaving it without Complete rolls it back.
  /// </summary>
  public sealed class EntityTransactionScope : IDisposable
  {
    private readonly EntityContext _context;
    private bool _complete;
    private bool _disposed;

    public EntityTransactionScope()
    {
      // The context is captured now, so the transaction stays on it even if another context scope
      // opens later.
      _context = EntityContextScope.Current;
      _context.BeginTransaction();
    }

    public void Complete()
    {
      _complete = true;
    }

    public void Dispose()
    {
      // Ignoring a second Dispose keeps it from lowering the shared depth twice and ending an
      // outer transaction early.
      if (_disposed)
      {
        return;
      }

      _disposed = true;
      _context.EndTransaction(_complete);
    }
  }
}
