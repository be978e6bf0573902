/*
 * Maps entity types onto SQLite tables and named SQL through the current EntityContext.
 * EntityAccessor builds its SELECT and DELETE text from the entity type's name and reads each row
 * together with its rowid. QueryEntityAccessor and ActionAccessor instead fetch their statements
 * from the context's catalog by type and name. Each loaded row becomes data for the type's nested
 * IData interface, wrapped in an entity made through a non-public constructor that takes the
 * context. All three accessors take the context at construction, so they must be created inside an
 * open EntityContextScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
  /// <summary>Loads, creates and deletes the rows of the entity's table (the class name less "Entity").</summary>
  public sealed class EntityAccessor<T> : IEntityManager<T> where T : class, IEntity
  {
    private readonly EntityContext _context;

    public EntityAccessor() : this(EntityContextScope.Current)
    {
    }

    internal EntityAccessor(IEntityContext context)
    {
      // Any IEntityContext other than EntityContext fails this cast with InvalidCastException.
      _context = (EntityContext)context;
    }

    internal static string Table
    {
      get
      {
        var name = typeof(T).Name;
        // Example: CompanyEntity maps to the table Company, while a name without the suffix is
        // used unchanged.
        return name.EndsWith("Entity", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Entity".Length) : name;
      }
    }

    private static Type DataInterface => typeof(T).GetNestedType("IData");

    public IList<T> LoadEntities()
    {
      // Selecting rowid as __rowid beside all the columns gives each entity the row id that Delete
      // and updates rely on.
      return Load($"SELECT rowid AS __rowid, * FROM [{Table}] ORDER BY rowid", new KeyValuePair<string, object>[0]);
    }

    public bool TryLoadEntity(EntityQuery query, out T entity)
    {
      var values = new List<KeyValuePair<string, object>>();
      // ToSql appends the query's parameter values to values and returns the condition text, which
      // goes straight after the table name.
      var where = query.WherePhrase.Terms.ToSql(values);
      // ORDER BY rowid with LIMIT 1 returns the match with the lowest rowid. With no match, entity
      // is null and the method returns false.
      entity = Load($"SELECT rowid AS __rowid, * FROM [{Table}]{where} ORDER BY rowid LIMIT 1", values).FirstOrDefault();
      return entity != null;
    }

    public T New()
    {
      return Wrap(EntityData.CreateNew(DataInterface, Table, _context));
    }

    /// <summary>Deletes the entity's row at once, inside the open transaction if there is one.</summary>
    public void Delete(T entity)
    {
      var data = EntityData.Of(((IEntityDataHandler)entity).Data);
      // Runs at once rather than at Flush, through CreateCommand, which attaches the context's
      // open transaction if there is one.
      using (var command = _context.CreateCommand($"DELETE FROM [{Table}] WHERE rowid = @__rowid", new[] { new KeyValuePair<string, object>("__rowid", data.RowId) }))
      {
        command.ExecuteNonQuery();
      }
    }

    private List<T> Load(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
    {
      var entities = new List<T>();
      using (var command = _context.CreateCommand(sql, parameters))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          entities.Add(Wrap(EntityData.CreateFromRow(DataInterface, Table, reader, _context)));
        }
      }

      return entities;
    }

    private T Wrap(object data)
    {
      // T needs a non-public instance constructor that takes the context; without one,
      // CreateInstance throws MissingMethodException.
      var entity = (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { _context }, null);
      ((IEntityDataHandler)entity).Data = (IEntityData)data;
      return entity;
    }
  }

  /// <summary>Runs the named selects of a query entity.</summary>
  public sealed class QueryEntityAccessor<T> where T : class, IQueryEntity
  {
    private readonly EntityContext _context = EntityContextScope.Current;

    public T LoadEntity(ISqlParameterCollection parameters, ISelectInfo select)
    {
      return LoadEntities(parameters, select).FirstOrDefault();
    }

    public IList<T> LoadEntities(ISqlParameterCollection parameters, ISelectInfo select)
    {
      var sql = _context.Catalog.GetStatement(typeof(T), select.Name);
      var dataInterface = typeof(T).GetNestedType("IData");
      var entities = new List<T>();
      // Parameter names are passed without the @ prefix, which CreateCommand adds.
      using (var command = _context.CreateCommand(sql, parameters.Select(p => new KeyValuePair<string, object>(p.Parameter.Name, p.Value))))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          var entity = (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { _context }, null);
          ((IQueryEntityDataHandler)entity).Data = (IQueryEntityData)EntityData.CreateFromRow(dataInterface, typeof(T).Name, reader, _context);
          entities.Add(entity);
        }
      }

      return entities;
    }
  }

  /// <summary>Runs the named commands of an action.</summary>
  public sealed class ActionAccessor<T> where T : IAction
  {
    private readonly EntityContext _context = EntityContextScope.Current;

    public int Execute(ICommandInfo command, ISqlParameterCollection parameters)
    {
      var sql = _context.Catalog.GetStatement(typeof(T), command.Name);
      using (var sqlCommand = _context.CreateCommand(sql, parameters.Select(p => new KeyValuePair<string, object>(p.Parameter.Name, p.Value))))
      {
        // Returns the number of rows the command changed, as SQLite reports it.
        return sqlCommand.ExecuteNonQuery();
      }
    }
  }
}
