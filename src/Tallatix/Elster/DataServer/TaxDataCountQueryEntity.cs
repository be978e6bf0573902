namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;

    #endregion

    /// <summary>Counts of tax cases.</summary>
    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class TaxDataCountQueryEntity : IQueryEntity, IQueryEntityDataHandler
    {
        #region Param

        public interface IData : IQueryEntityData
        {
            System.Int64 Count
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

        private TaxDataCountQueryEntity() : this(null)
        {
        }

        private TaxDataCountQueryEntity(IEntityContext context)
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

        public System.Int64 Count
        {
            get
            {
                return _data.Count;
            }
        }

        #endregion

        #region Public Methods

        public static IList<TaxDataCountQueryEntity> LoadEntitiesSelectTaxDataCount()
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            return new QueryEntityAccessor<TaxDataCountQueryEntity>().LoadEntities(parameters, TaxDataCountQueryEntity.Selects.SelectTaxDataCount);
        }

        public static IList<TaxDataCountQueryEntity> LoadEntitiesSelectTaxDataCountSuppliedBefore(System.DateTime bEFORE)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(TaxDataCountQueryEntity.Parameters.BEFORE, bEFORE));
            return new QueryEntityAccessor<TaxDataCountQueryEntity>().LoadEntities(parameters, TaxDataCountQueryEntity.Selects.SelectTaxDataCountSuppliedBefore);
        }
        #endregion

        #region Parameters

        public sealed partial class Parameters
        {
            private Parameters()
            {
            }
            private static IParameterInfo _bEFORE = new ParameterInfo("BEFORE");
            public static IParameterInfo BEFORE
            {
                get
                {
                    return _bEFORE;
                }
            }
        }

        #endregion

        #region Selects

        public sealed partial class Selects
        {
            private Selects()
            {
            }
            private static ISelectInfo _selectTaxDataCount = new SelectInfo("SelectTaxDataCount");
            public static ISelectInfo SelectTaxDataCount
            {
                get
                {
                    return _selectTaxDataCount;
                }
            }
            private static ISelectInfo _selectTaxDataCountSuppliedBefore = new SelectInfo("SelectTaxDataCountSuppliedBefore");
            public static ISelectInfo SelectTaxDataCountSuppliedBefore
            {
                get
                {
                    return _selectTaxDataCountSuppliedBefore;
                }
            }
        }

        #endregion
    }
}
