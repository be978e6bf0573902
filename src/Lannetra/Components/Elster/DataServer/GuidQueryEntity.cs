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
    public sealed partial class GuidQueryEntity : IQueryEntity, IQueryEntityDataHandler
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

        private GuidQueryEntity() : this(null)
        {
        }

        private GuidQueryEntity(IEntityContext context)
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

        #region Parameters

        public sealed partial class Parameters
        {
            private Parameters()
            {
            }
            private static IParameterInfo _sTATUS = new ParameterInfo("STATUS");
            public static IParameterInfo STATUS
            {
                get
                {
                    return _sTATUS;
                }
            }
            private static IParameterInfo _tAXTYPE = new ParameterInfo("TAXTYPE");
            public static IParameterInfo TAXTYPE
            {
                get
                {
                    return _tAXTYPE;
                }
            }
            private static IParameterInfo _cOMPANYGUID = new ParameterInfo("COMPANYGUID");
            public static IParameterInfo COMPANYGUID
            {
                get
                {
                    return _cOMPANYGUID;
                }
            }
            private static IParameterInfo _fIRMAID = new ParameterInfo("FIRMAID");
            public static IParameterInfo FIRMAID
            {
                get
                {
                    return _fIRMAID;
                }
            }
            private static IParameterInfo _yEAR = new ParameterInfo("YEAR");
            public static IParameterInfo YEAR
            {
                get
                {
                    return _yEAR;
                }
            }
            private static IParameterInfo _cODE = new ParameterInfo("CODE");
            public static IParameterInfo CODE
            {
                get
                {
                    return _cODE;
                }
            }
            private static IParameterInfo _fEDTAXNR = new ParameterInfo("FEDTAXNR");
            public static IParameterInfo FEDTAXNR
            {
                get
                {
                    return _fEDTAXNR;
                }
            }
            private static IParameterInfo _cOMPANYNAME = new ParameterInfo("COMPANYNAME");
            public static IParameterInfo COMPANYNAME
            {
                get
                {
                    return _cOMPANYNAME;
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
            private static ISelectInfo _selectGuidWithStatus = new SelectInfo("SelectGuidWithStatus");
            public static ISelectInfo SelectGuidWithStatus
            {
                get
                {
                    return _selectGuidWithStatus;
                }
            }
            private static ISelectInfo _selectGuidWithTaxType = new SelectInfo("SelectGuidWithTaxType");
            public static ISelectInfo SelectGuidWithTaxType
            {
                get
                {
                    return _selectGuidWithTaxType;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndCompany = new SelectInfo("SelectGuidWithTaxTypeAndCompany");
            public static ISelectInfo SelectGuidWithTaxTypeAndCompany
            {
                get
                {
                    return _selectGuidWithTaxTypeAndCompany;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndCompanyGuid = new SelectInfo("SelectGuidWithTaxTypeAndCompanyGuid");
            public static ISelectInfo SelectGuidWithTaxTypeAndCompanyGuid
            {
                get
                {
                    return _selectGuidWithTaxTypeAndCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithStatusAndCompanyGuid = new SelectInfo("SelectGuidWithStatusAndCompanyGuid");
            public static ISelectInfo SelectGuidWithStatusAndCompanyGuid
            {
                get
                {
                    return _selectGuidWithStatusAndCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithStatusAndTaxType = new SelectInfo("SelectGuidWithStatusAndTaxType");
            public static ISelectInfo SelectGuidWithStatusAndTaxType
            {
                get
                {
                    return _selectGuidWithStatusAndTaxType;
                }
            }
            private static ISelectInfo _selectGuidWithWithTaxTypeOrderedByDateDelivered = new SelectInfo("SelectGuidWithWithTaxTypeOrderedByDateDelivered");
            public static ISelectInfo SelectGuidWithWithTaxTypeOrderedByDateDelivered
            {
                get
                {
                    return _selectGuidWithWithTaxTypeOrderedByDateDelivered;
                }
            }
            private static ISelectInfo _selectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered = new SelectInfo("SelectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered");
            public static ISelectInfo SelectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered
            {
                get
                {
                    return _selectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered;
                }
            }
            private static ISelectInfo _selectGuidWithStatusAndTaxTypeAndCompany = new SelectInfo("SelectGuidWithStatusAndTaxTypeAndCompany");
            public static ISelectInfo SelectGuidWithStatusAndTaxTypeAndCompany
            {
                get
                {
                    return _selectGuidWithStatusAndTaxTypeAndCompany;
                }
            }
            private static ISelectInfo _selectGuidWithCompanyGuidAndTaxTypeAndYearAndCode = new SelectInfo("SelectGuidWithCompanyGuidAndTaxTypeAndYearAndCode");
            public static ISelectInfo SelectGuidWithCompanyGuidAndTaxTypeAndYearAndCode
            {
                get
                {
                    return _selectGuidWithCompanyGuidAndTaxTypeAndYearAndCode;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid = new SelectInfo("SelectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid");
            public static ISelectInfo SelectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid
            {
                get
                {
                    return _selectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid = new SelectInfo("SelectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid");
            public static ISelectInfo SelectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid
            {
                get
                {
                    return _selectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid = new SelectInfo("SelectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid");
            public static ISelectInfo SelectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid
            {
                get
                {
                    return _selectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithTaxTypeAndNoCompanyGuid = new SelectInfo("SelectGuidWithTaxTypeAndNoCompanyGuid");
            public static ISelectInfo SelectGuidWithTaxTypeAndNoCompanyGuid
            {
                get
                {
                    return _selectGuidWithTaxTypeAndNoCompanyGuid;
                }
            }
            private static ISelectInfo _selectGuidWithNoCompanyGuid = new SelectInfo("SelectGuidWithNoCompanyGuid");
            public static ISelectInfo SelectGuidWithNoCompanyGuid
            {
                get
                {
                    return _selectGuidWithNoCompanyGuid;
                }
            }
        }

        #endregion
    }
}
