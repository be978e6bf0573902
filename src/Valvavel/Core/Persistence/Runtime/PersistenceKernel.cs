/*
 * Exposes one shared PersistenceKernel that acts as its own service provider: GetService returns
 * the instance when it implements the requested type and throws otherwise. GetManager creates a
 * new EntityAccessor for the given context on every call.
 */
using System;

namespace Valvavel.Core.Persistence.Runtime
{
  public interface IEntityManager<T> where T : class, IEntity
  {
  }

  public interface IEntityManagerFactory
  {
    IEntityManager<T> GetManager<T>(IEntityContext context) where T : class, IEntity;
  }

  /// <summary>The services of the persistence layer.</summary>
  public sealed class PersistenceKernel : IEntityManagerFactory
  {
    private PersistenceKernel()
    {
    }

    public static PersistenceKernel Instance { get; } = new PersistenceKernel();

    public T GetService<T>() where T : class
    {
      return this as T ?? throw new NotSupportedException(typeof(T).Name);
    }

    public IEntityManager<T> GetManager<T>(IEntityContext context) where T : class, IEntity
    {
      return new EntityAccessor<T>(context);
    }
  }
}
