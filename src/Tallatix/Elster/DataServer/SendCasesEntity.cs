namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;
    using Valvavel.Core.Persistence.Linq;

    #endregion

    /// <summary>A tax case marked for sending.</summary>
    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class SendCasesEntity : IEntity, IEntityHandleProvider, IEntityDataHandler
    {
        #region Param

        public interface IData : IEntityData, IEntityHandleProvider, IModifiedFlagProvider
        {
            System.Nullable<System.Int64> Key
            {
                get;
                set;
            }

            string Guid
            {
                get;
                set;
            }
        }

        #endregion

        #region Fields

        private IData _data;
        private IEntityContext _context;
        private Dictionary<IRelationInfo, IRelatedEntityCollection> _relatedEntitiesCache = new Dictionary<IRelationInfo, IRelatedEntityCollection>();

        #endregion

        #region Constructor

        private SendCasesEntity() : this(null)
        {
        }

        private SendCasesEntity(IEntityContext context)
        {
            _context = context;
        }

        #endregion

        #region IEntityDataHandler Member

        IEntityData IEntityDataHandler.Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = (IData) value;
            }
        }

        #endregion

        #region IEntity Member

        IEntityContext IEntity.Context
        {
            get
            {
                return _context;
            }
        }

        public IEntityHandle Handle
        {
            get
            {
                return ((IEntityHandleProvider) _data).Handle;
            }
        }

        #endregion

        #region Public Properties

        public System.Nullable<System.Int64> Key
        {
            get
            {
                return _data.Key;
            }
            set
            {
                _data.Key = value;
            }
        }

        public string Guid
        {
            get
            {
                return _data.Guid;
            }
            set
            {
                _data.Guid = value;
            }
        }

        Dictionary<IRelationInfo, IRelatedEntityCollection> IEntity.RelatedEntitiesCache
        {
            get
            {
                return _relatedEntitiesCache;
            }
        }

        #endregion
    }
}
