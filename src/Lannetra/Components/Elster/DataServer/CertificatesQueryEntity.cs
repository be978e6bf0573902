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
    public sealed partial class CertificatesQueryEntity : IQueryEntity, IQueryEntityDataHandler
    {
        #region Param

        public interface IData : IQueryEntityData
        {
            string Key
            {
                get;
            }

            string PathToCertificate
            {
                get;
            }

            string Password
            {
                get;
            }

            string Filename
            {
                get;
            }

            string CertificateName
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

        private CertificatesQueryEntity() : this(null)
        {
        }

        private CertificatesQueryEntity(IEntityContext context)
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

        public string Key
        {
            get
            {
                return _data.Key;
            }
        }

        public string PathToCertificate
        {
            get
            {
                return _data.PathToCertificate;
            }
        }

        public string Password
        {
            get
            {
                return _data.Password;
            }
        }

        public string Filename
        {
            get
            {
                return _data.Filename;
            }
        }

        public string CertificateName
        {
            get
            {
                return _data.CertificateName;
            }
        }

        #endregion

        #region Public Methods

        public static CertificatesQueryEntity LoadEntityDefault(System.String kEY)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(CertificatesQueryEntity.Parameters.KEY, kEY));
            return new QueryEntityAccessor<CertificatesQueryEntity>().LoadEntity(parameters, CertificatesQueryEntity.Selects.Default);
        }

        public static IList<CertificatesQueryEntity> LoadEntitiesDefault(System.String kEY)
        {
            ISqlParameterCollection parameters = (new SqlParameterCollection());
            parameters.Add(new SqlParameter(CertificatesQueryEntity.Parameters.KEY, kEY));
            return new QueryEntityAccessor<CertificatesQueryEntity>().LoadEntities(parameters, CertificatesQueryEntity.Selects.Default);
        }
        #endregion

        #region Fields

        public sealed partial class Fields
        {
            private Fields()
            {
            }
            private static IFieldInfo _key = new FieldInfo(typeof(CertificatesQueryEntity), "Key");
            public static IFieldInfo Key
            {
                get
                {
                    return _key;
                }
            }
            private static IFieldInfo _pathToCertificate = new FieldInfo(typeof(CertificatesQueryEntity), "PathToCertificate");
            public static IFieldInfo PathToCertificate
            {
                get
                {
                    return _pathToCertificate;
                }
            }
            private static IFieldInfo _password = new FieldInfo(typeof(CertificatesQueryEntity), "Password");
            public static IFieldInfo Password
            {
                get
                {
                    return _password;
                }
            }
            private static IFieldInfo _filename = new FieldInfo(typeof(CertificatesQueryEntity), "Filename");
            public static IFieldInfo Filename
            {
                get
                {
                    return _filename;
                }
            }
            private static IFieldInfo _certificateName = new FieldInfo(typeof(CertificatesQueryEntity), "CertificateName");
            public static IFieldInfo CertificateName
            {
                get
                {
                    return _certificateName;
                }
            }

            private static IFieldInfo[] _all = new IFieldInfo[]
            {
				_key, 
				_pathToCertificate, 
				_password, 
				_filename, 
				_certificateName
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
            private static IParameterInfo _kEY = new ParameterInfo("KEY");
            public static IParameterInfo KEY
            {
                get
                {
                    return _kEY;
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
