/*
 * Declares the contracts the persistence layer passes around: entities and query entities that
 * know their context, handles that identify rows, and data objects that handlers expose and swap.
 * Small sealed classes carry named metadata for fields, parameters, selects and commands, and each
 * holds only its name. A SQL parameter pairs such a parameter description with a value, and
 * parameters are collected in an ordered list.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.Linq;

namespace Valvavel.Core.Persistence
{
  /// <summary>A database the entities are read from and written to.</summary>
  public interface IEntityContext : IDisposable
  {
  }

  /// <summary>Row identity of a loaded or new entity.</summary>
  public interface IEntityHandle
  {
  }

  public interface IEntityHandleProvider
  {
    /// <summary>
    /// On a data proxy built by EntityData, this getter returns the EntityData itself, which
    /// carries the table, row id and new or modified state.
    /// </summary>
    IEntityHandle Handle { get; }
  }

  public interface IModifiedFlagProvider
  {
  }

  public interface IEntityData
  {
  }

  public interface IEntityDataHandler
  {
    IEntityData Data { get; set; }
  }

  public interface IEntity
  {
    IEntityContext Context { get; }

    /// <summary>
    /// Related collections are cached per relation, keyed by the IRelationInfo object under its own
    /// equality, so each relation of an entity has at most one cached collection.
    /// </summary>
    Dictionary<IRelationInfo, IRelatedEntityCollection> RelatedEntitiesCache { get; }
  }

  public interface IQueryEntityData
  {
  }

  public interface IQueryEntityDataHandler
  {
    IQueryEntityData Data { get; set; }
  }

  public interface IQueryEntity
  {
    IEntityContext Context { get; }
  }

  /// <summary>Marks a class whose named commands change data.</summary>
  public interface IAction
  {
  }

  public interface IFieldInfo
  {
    string Name { get; }
  }

  public interface IParameterInfo
  {
    string Name { get; }
  }

  public interface ISelectInfo
  {
    string Name { get; }
  }

  public interface ICommandInfo
  {
    string Name { get; }
  }

  public interface ISqlParameterCollection : IEnumerable<SqlParameter>
  {
    void Add(SqlParameter parameter);
  }

  public sealed class FieldInfo : IFieldInfo
  {
    public FieldInfo(Type entityType, string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public sealed class ParameterInfo : IParameterInfo
  {
    public ParameterInfo(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public sealed class SelectInfo : ISelectInfo
  {
    public SelectInfo(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public sealed class CommandInfo : ICommandInfo
  {
    public CommandInfo(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public sealed class SqlParameter
  {
    public SqlParameter(IParameterInfo parameter, object value)
    {
      Parameter = parameter;
      Value = value;
    }

    public IParameterInfo Parameter { get; }

    public object Value { get; }
  }

  /// <summary>
  /// Add and enumeration come from List, so parameters stay in the order they were added.
  /// </summary>
  public sealed class SqlParameterCollection : List<SqlParameter>, ISqlParameterCollection
  {
  }
}

namespace Valvavel.Core.Persistence.Linq
{
  public interface IRelationInfo
  {
  }

  public interface IRelatedEntityCollection
  {
  }
}
