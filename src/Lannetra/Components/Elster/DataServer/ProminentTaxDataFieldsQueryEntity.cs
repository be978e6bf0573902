namespace Lannetra.Components.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;
    using Valvavel.Core.Persistence.Linq;
    using Valvavel.Core.Persistence.Runtime;

    #endregion

    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class ProminentTaxDataFieldsQueryEntity : IQueryEntity, IQueryEntityDataHandler
    {
        #region Param

        public interface IData : IQueryEntityData
        {
            string Guid
            {
                get;
            }
        }

        #endregion

        #region Fields

        private IData _data;
        private IEntityContext _context;

        #endregion

        #region Constructor

        private ProminentTaxDataFieldsQueryEntity() : this(null)
        {
        }

        private ProminentTaxDataFieldsQueryEntity(IEntityContext context)
        {
            _context = context;
        }

        #endregion

        #region IQueryEntityDataHandler Member

        IQueryEntityData IQueryEntityDataHandler.Data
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

        #region IQueryEntity Member

        IEntityContext IQueryEntity.Context
        {
            get
            {
                return _context;
            }
        }
        #endregion

        #region Public Properties

        public string Guid
        {
            get
            {
                return _data.Guid;
            }
        }

        #endregion

        #region Public Methods

        public static IList<ProminentTaxDataFieldsQueryEntity> LoadEntitiesSelectProminentTaxDataFields()
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            return new QueryEntityAccessor<ProminentTaxDataFieldsQueryEntity>().LoadEntities(parameters, ProminentTaxDataFieldsQueryEntity.Selects.SelectProminentTaxDataFields);
        }
        #endregion

        #region Selects

        public sealed partial class Selects
        {
            private Selects()
            {
            }
            private static ISelectInfo _selectProminentTaxDataFields = new SelectInfo("SelectProminentTaxDataFields");
            public static ISelectInfo SelectProminentTaxDataFields
            {
                get
                {
                    return _selectProminentTaxDataFields;
                }
            }
        }

        #endregion
    }
}
