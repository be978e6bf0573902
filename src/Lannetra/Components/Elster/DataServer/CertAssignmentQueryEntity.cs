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
    public sealed partial class CertAssignmentQueryEntity : IQueryEntity, IQueryEntityDataHandler
    {
        #region Param

        public interface IData : IQueryEntityData
        {
            string CertificateKey
            {
                get;
            }

            string CompanyGuid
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

        private CertAssignmentQueryEntity() : this(null)
        {
        }

        private CertAssignmentQueryEntity(IEntityContext context)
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

        public string CertificateKey
        {
            get
            {
                return _data.CertificateKey;
            }
        }

        public string CompanyGuid
        {
            get
            {
                return _data.CompanyGuid;
            }
        }

        #endregion

        #region Public Methods

        public static CertAssignmentQueryEntity LoadEntityDefault(System.String cERTIFICATEKEY)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(CertAssignmentQueryEntity.Parameters.CERTIFICATEKEY, cERTIFICATEKEY));
            return new QueryEntityAccessor<CertAssignmentQueryEntity>().LoadEntity(parameters, CertAssignmentQueryEntity.Selects.Default);
        }

        public static IList<CertAssignmentQueryEntity> LoadEntitiesDefault(System.String cERTIFICATEKEY)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(CertAssignmentQueryEntity.Parameters.CERTIFICATEKEY, cERTIFICATEKEY));
            return new QueryEntityAccessor<CertAssignmentQueryEntity>().LoadEntities(parameters, CertAssignmentQueryEntity.Selects.Default);
        }
        #endregion

        #region Fields

        public sealed partial class Fields
        {
            private Fields()
            {
            }
            private static IFieldInfo _certificateKey = new FieldInfo(typeof(CertAssignmentQueryEntity), "CertificateKey");
            public static IFieldInfo CertificateKey
            {
                get
                {
                    return _certificateKey;
                }
            }
            private static IFieldInfo _companyGuid = new FieldInfo(typeof(CertAssignmentQueryEntity), "CompanyGuid");
            public static IFieldInfo CompanyGuid
            {
                get
                {
                    return _companyGuid;
                }
            }

            private static IFieldInfo[] _all = new IFieldInfo[]
            {
				_certificateKey, 
				_companyGuid
            };

            public static IEnumerable<IFieldInfo> All
            {
                get
                {
                    return _all;
                }
            }

        }

        #endregion

        #region Parameters

        public sealed partial class Parameters
        {
            private Parameters()
            {
            }
            private static IParameterInfo _cERTIFICATEKEY = new ParameterInfo("CERTIFICATEKEY");
            public static IParameterInfo CERTIFICATEKEY
            {
                get
                {
                    return _cERTIFICATEKEY;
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
            private static ISelectInfo _default = new SelectInfo("Default");
            public static ISelectInfo Default
            {
                get
                {
                    return _default;
                }
            }
        }

        #endregion

    }

}
