namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;

    #endregion

    /// <summary>The tax-case fields the outbox and the history show.</summary>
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

            string ReserveText1
            {
                get;
            }

            string TaxType
            {
                get;
            }

            string Status
            {
                get;
            }

            string FirmaId
            {
                get;
            }

            string UserIdAuthor
            {
                get;
            }

            System.Int64 Year
            {
                get;
            }

            System.Int64 Code
            {
                get;
            }

            System.Boolean Preview
            {
                get;
            }

            byte[] Data
            {
                get;
            }

            System.Boolean HiddenFlag
            {
                get;
            }

            string Firma1
            {
                get;
            }

            System.DateTime DateDelivered
            {
                get;
            }

            System.DateTime DateSupplied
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

        public string ReserveText1
        {
            get
            {
                return _data.ReserveText1;
            }
        }

        public string TaxType
        {
            get
            {
                return _data.TaxType;
            }
        }

        public string Status
        {
            get
            {
                return _data.Status;
            }
        }

        public string FirmaId
        {
            get
            {
                return _data.FirmaId;
            }
        }

        public string UserIdAuthor
        {
            get
            {
                return _data.UserIdAuthor;
            }
        }

        public System.Int64 Year
        {
            get
            {
                return _data.Year;
            }
        }

        public System.Int64 Code
        {
            get
            {
                return _data.Code;
            }
        }

        public System.Boolean Preview
        {
            get
            {
                return _data.Preview;
            }
        }

        public byte[] Data
        {
            get
            {
                return _data.Data;
            }
        }

        public System.Boolean HiddenFlag
        {
            get
            {
                return _data.HiddenFlag;
            }
        }

        public string Firma1
        {
            get
            {
                return _data.Firma1;
            }
        }

        public System.DateTime DateDelivered
        {
            get
            {
                return _data.DateDelivered;
            }
        }

        public System.DateTime DateSupplied
        {
            get
            {
                return _data.DateSupplied;
            }
        }

        #endregion

        #region Public Methods

        public static IList<ProminentTaxDataFieldsQueryEntity> LoadEntitiesSelectProminentTaxDataOutboxFields()
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            return new QueryEntityAccessor<ProminentTaxDataFieldsQueryEntity>().LoadEntities(parameters, ProminentTaxDataFieldsQueryEntity.Selects.SelectProminentTaxDataOutboxFields);
        }

        public static IList<ProminentTaxDataFieldsQueryEntity> LoadEntitiesSelectProminentTaxDataHistoryFields()
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            return new QueryEntityAccessor<ProminentTaxDataFieldsQueryEntity>().LoadEntities(parameters, ProminentTaxDataFieldsQueryEntity.Selects.SelectProminentTaxDataHistoryFields);
        }

        public static IList<ProminentTaxDataFieldsQueryEntity> LoadEntitiesSelectProminentTaxDataHistoryFieldsForYearSpan(System.Int64 fROMYEAR, System.Int64 tOYEAR)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(ProminentTaxDataFieldsQueryEntity.Parameters.FROMYEAR, fROMYEAR));
            parameters.Add(new SqlParameter(ProminentTaxDataFieldsQueryEntity.Parameters.TOYEAR, tOYEAR));
            return new QueryEntityAccessor<ProminentTaxDataFieldsQueryEntity>().LoadEntities(parameters, ProminentTaxDataFieldsQueryEntity.Selects.SelectProminentTaxDataHistoryFieldsForYearSpan);
        }

        public static IList<ProminentTaxDataFieldsQueryEntity> LoadEntitiesSelectProminentTaxDataHistoryFieldsForTimeSpan(System.DateTime fROMDATE, System.DateTime tODATE)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(ProminentTaxDataFieldsQueryEntity.Parameters.FROMDATE, fROMDATE));
            parameters.Add(new SqlParameter(ProminentTaxDataFieldsQueryEntity.Parameters.TODATE, tODATE));
            return new QueryEntityAccessor<ProminentTaxDataFieldsQueryEntity>().LoadEntities(parameters, ProminentTaxDataFieldsQueryEntity.Selects.SelectProminentTaxDataHistoryFieldsForTimeSpan);
        }
        #endregion

        #region Parameters

        public sealed partial class Parameters
        {
            private Parameters()
            {
            }
            private static IParameterInfo _fROMYEAR = new ParameterInfo("FROMYEAR");
            public static IParameterInfo FROMYEAR
            {
                get
                {
                    return _fROMYEAR;
                }
            }
            private static IParameterInfo _tOYEAR = new ParameterInfo("TOYEAR");
            public static IParameterInfo TOYEAR
            {
                get
                {
                    return _tOYEAR;
                }
            }
            private static IParameterInfo _fROMDATE = new ParameterInfo("FROMDATE");
            public static IParameterInfo FROMDATE
            {
                get
                {
                    return _fROMDATE;
                }
            }
            private static IParameterInfo _tODATE = new ParameterInfo("TODATE");
            public static IParameterInfo TODATE
            {
                get
                {
                    return _tODATE;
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
            private static ISelectInfo _selectProminentTaxDataOutboxFields = new SelectInfo("SelectProminentTaxDataOutboxFields");
            public static ISelectInfo SelectProminentTaxDataOutboxFields
            {
                get
                {
                    return _selectProminentTaxDataOutboxFields;
                }
            }
            private static ISelectInfo _selectProminentTaxDataHistoryFields = new SelectInfo("SelectProminentTaxDataHistoryFields");
            public static ISelectInfo SelectProminentTaxDataHistoryFields
            {
                get
                {
                    return _selectProminentTaxDataHistoryFields;
                }
            }
            private static ISelectInfo _selectProminentTaxDataHistoryFieldsForYearSpan = new SelectInfo("SelectProminentTaxDataHistoryFieldsForYearSpan");
            public static ISelectInfo SelectProminentTaxDataHistoryFieldsForYearSpan
            {
                get
                {
                    return _selectProminentTaxDataHistoryFieldsForYearSpan;
                }
            }
            private static ISelectInfo _selectProminentTaxDataHistoryFieldsForTimeSpan = new SelectInfo("SelectProminentTaxDataHistoryFieldsForTimeSpan");
            public static ISelectInfo SelectProminentTaxDataHistoryFieldsForTimeSpan
            {
                get
                {
                    return _selectProminentTaxDataHistoryFieldsForTimeSpan;
                }
            }
        }

        #endregion
    }
}
