namespace Lannetra.Components.Elster.DataServer
{
    #region Using Directives

    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;
    using Valvavel.Core.Persistence.Linq;
    using Valvavel.Core.Persistence.Runtime;

    #endregion

    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class CertificatesEntity : IEntity, IEntityHandleProvider, IEntityDataHandler
    {
        #region Param

        public interface IData : IEntityData, IEntityHandleProvider, IModifiedFlagProvider
        {
            string Key
            {
                get;
                set;
            }

            string PathToCertificate
            {
                get;
                set;
            }

            string Password
            {
                get;
                set;
            }

            string Filename
            {
                get;
                set;
            }

            string CertificateName
            {
                get;
                set;
            }

            string ReserveText1
            {
                get;
                set;
            }

            string ReserveText2
            {
                get;
                set;
            }

            string ReserveText3
            {
                get;
                set;
            }

            System.Nullable<System.Int64> ReserveInt1
            {
                get;
                set;
            }

            System.Nullable<System.Int64> ReserveInt2
            {
                get;
                set;
            }

            System.Nullable<System.Int64> ReserveInt3
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> ReserveBool1
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> ReserveBool2
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> ReserveBool3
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

        private CertificatesEntity() : this(null)
        {
        }

        private CertificatesEntity(IEntityContext context)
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

        public string Key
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

        public string PathToCertificate
        {
            get
            {
                return _data.PathToCertificate;
            }
            set
            {
                _data.PathToCertificate = value;
            }
        }

        public string Password
        {
            get
            {
                return _data.Password;
            }
            set
            {
                _data.Password = value;
            }
        }

        public string Filename
        {
            get
            {
                return _data.Filename;
            }
            set
            {
                _data.Filename = value;
            }
        }

        public string CertificateName
        {
            get
            {
                return _data.CertificateName;
            }
            set
            {
                _data.CertificateName = value;
            }
        }

        public string ReserveText1
        {
            get
            {
                return _data.ReserveText1;
            }
            set
            {
                _data.ReserveText1 = value;
            }
        }

        public string ReserveText2
        {
            get
            {
                return _data.ReserveText2;
            }
            set
            {
                _data.ReserveText2 = value;
            }
        }

        public string ReserveText3
        {
            get
            {
                return _data.ReserveText3;
            }
            set
            {
                _data.ReserveText3 = value;
            }
        }

        public System.Nullable<System.Int64> ReserveInt1
        {
            get
            {
                return _data.ReserveInt1;
            }
            set
            {
                _data.ReserveInt1 = value;
            }
        }

        public System.Nullable<System.Int64> ReserveInt2
        {
            get
            {
                return _data.ReserveInt2;
            }
            set
            {
                _data.ReserveInt2 = value;
            }
        }

        public System.Nullable<System.Int64> ReserveInt3
        {
            get
            {
                return _data.ReserveInt3;
            }
            set
            {
                _data.ReserveInt3 = value;
            }
        }

        public System.Nullable<System.Boolean> ReserveBool1
        {
            get
            {
                return _data.ReserveBool1;
            }
            set
            {
                _data.ReserveBool1 = value;
            }
        }

        public System.Nullable<System.Boolean> ReserveBool2
        {
            get
            {
                return _data.ReserveBool2;
            }
            set
            {
                _data.ReserveBool2 = value;
            }
        }

        public System.Nullable<System.Boolean> ReserveBool3
        {
            get
            {
                return _data.ReserveBool3;
            }
            set
            {
                _data.ReserveBool3 = value;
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

        #region Properties

        private IEntityManager<CertificatesEntity> Manager
        {
            get
            {
                return PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<CertificatesEntity>(_context);
            }
        }

        #endregion

        #region Methods

        private void ResetKey()
        {
			Key = null;
		}

        private void ResetPathToCertificate()
        {
			PathToCertificate = null;
		}

        private void ResetPassword()
        {
			Password = null;
		}

        private void ResetFilename()
        {
			Filename = null;
		}

        private void ResetCertificateName()
        {
			CertificateName = null;
		}

        private void ResetReserveText1()
        {
			ReserveText1 = null;
		}

        private void ResetReserveText2()
        {
			ReserveText2 = null;
		}

        private void ResetReserveText3()
        {
			ReserveText3 = null;
		}

        private void ResetReserveInt1()
        {
			ReserveInt1 = Convert.ToInt64("0");
		}

        private void ResetReserveInt2()
        {
			ReserveInt2 = Convert.ToInt64("0");
		}

        private void ResetReserveInt3()
        {
			ReserveInt3 = Convert.ToInt64("0");
		}

        private void ResetReserveBool1()
        {
			ReserveBool1 = Convert.ToBoolean("False");
		}

        private void ResetReserveBool2()
        {
			ReserveBool2 = Convert.ToBoolean("False");
		}

        private void ResetReserveBool3()
        {
			ReserveBool3 = Convert.ToBoolean("False");
		}
        #endregion

        #region Fields

        public sealed partial class Fields
        {
            private Fields()
            {
            }
            private static IFieldInfo _key = new FieldInfo(typeof(CertificatesEntity), "Key");
            public static IFieldInfo Key
            {
                get
                {
                    return _key;
                }
            }
            private static IFieldInfo _pathToCertificate = new FieldInfo(typeof(CertificatesEntity), "PathToCertificate");
            public static IFieldInfo PathToCertificate
            {
                get
                {
                    return _pathToCertificate;
                }
            }
            private static IFieldInfo _password = new FieldInfo(typeof(CertificatesEntity), "Password");
            public static IFieldInfo Password
            {
                get
                {
                    return _password;
                }
            }
            private static IFieldInfo _filename = new FieldInfo(typeof(CertificatesEntity), "Filename");
            public static IFieldInfo Filename
            {
                get
                {
                    return _filename;
                }
            }
            private static IFieldInfo _certificateName = new FieldInfo(typeof(CertificatesEntity), "CertificateName");
            public static IFieldInfo CertificateName
            {
                get
                {
                    return _certificateName;
                }
            }
            private static IFieldInfo _reserveText1 = new FieldInfo(typeof(CertificatesEntity), "ReserveText1");
            public static IFieldInfo ReserveText1
            {
                get
                {
                    return _reserveText1;
                }
            }
            private static IFieldInfo _reserveText2 = new FieldInfo(typeof(CertificatesEntity), "ReserveText2");
            public static IFieldInfo ReserveText2
            {
                get
                {
                    return _reserveText2;
                }
            }
            private static IFieldInfo _reserveText3 = new FieldInfo(typeof(CertificatesEntity), "ReserveText3");
            public static IFieldInfo ReserveText3
            {
                get
                {
                    return _reserveText3;
                }
            }
            private static IFieldInfo _reserveInt1 = new FieldInfo(typeof(CertificatesEntity), "ReserveInt1");
            public static IFieldInfo ReserveInt1
            {
                get
                {
                    return _reserveInt1;
                }
            }
            private static IFieldInfo _reserveInt2 = new FieldInfo(typeof(CertificatesEntity), "ReserveInt2");
            public static IFieldInfo ReserveInt2
            {
                get
                {
                    return _reserveInt2;
                }
            }
            private static IFieldInfo _reserveInt3 = new FieldInfo(typeof(CertificatesEntity), "ReserveInt3");
            public static IFieldInfo ReserveInt3
            {
                get
                {
                    return _reserveInt3;
                }
            }
            private static IFieldInfo _reserveBool1 = new FieldInfo(typeof(CertificatesEntity), "ReserveBool1");
            public static IFieldInfo ReserveBool1
            {
                get
                {
                    return _reserveBool1;
                }
            }
            private static IFieldInfo _reserveBool2 = new FieldInfo(typeof(CertificatesEntity), "ReserveBool2");
            public static IFieldInfo ReserveBool2
            {
                get
                {
                    return _reserveBool2;
                }
            }
            private static IFieldInfo _reserveBool3 = new FieldInfo(typeof(CertificatesEntity), "ReserveBool3");
            public static IFieldInfo ReserveBool3
            {
                get
                {
                    return _reserveBool3;
                }
            }

            private static IFieldInfo[] _all = new IFieldInfo[]
            {
				_key, 
				_pathToCertificate, 
				_password, 
				_filename, 
				_certificateName, 
				_reserveText1, 
				_reserveText2, 
				_reserveText3, 
				_reserveInt1, 
				_reserveInt2, 
				_reserveInt3, 
				_reserveBool1, 
				_reserveBool2, 
				_reserveBool3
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

        #region Relations

        public sealed partial class Relations
        {
            private Relations()
            {
            }

            private static IRelationInfo[] _all = new IRelationInfo[]
            {
				};

            public static IEnumerable<IRelationInfo> All
            {
                get
                {
                    return _all;
                }
            }

        }
        #endregion

    }

}
