namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;
    using Valvavel.Core.Persistence.Linq;

    #endregion

    /// <summary>The central configuration row; SlTel = "tel|certificate characteristics", SlEmail = "email|web|provider name|street|zip|city|tel|email|web|is company", SlCardName = "pin|save pin|use card".</summary>
    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class GeneralEntity : IEntity, IEntityHandleProvider, IEntityDataHandler
    {
        #region Param

        public interface IData : IEntityData, IEntityHandleProvider, IModifiedFlagProvider
        {
            System.Nullable<System.Int64> Key
            {
                get;
                set;
            }

            string ScaleOption
            {
                get;
                set;
            }

            string SendCase
            {
                get;
                set;
            }

            string SlName
            {
                get;
                set;
            }

            string SlStrasse
            {
                get;
                set;
            }

            string SlPlz
            {
                get;
                set;
            }

            string SlOrt
            {
                get;
                set;
            }

            string SlTel
            {
                get;
                set;
            }

            string SlEmail
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> SlSignatur
            {
                get;
                set;
            }

            System.Nullable<System.Int64> SlSignaturType
            {
                get;
                set;
            }

            string SlStickName
            {
                get;
                set;
            }

            string SlCardName
            {
                get;
                set;
            }

            string CertificateNumber
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> HttpsUseProxy
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> HttpsUseUrl
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> HttpsAuthentifyProxy
            {
                get;
                set;
            }

            string HttpsIp
            {
                get;
                set;
            }

            string HttpsIpPort
            {
                get;
                set;
            }

            string HttpsUrl
            {
                get;
                set;
            }

            string HttpsUrlPort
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

        private GeneralEntity() : this(null)
        {
        }

        private GeneralEntity(IEntityContext context)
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

        public string ScaleOption
        {
            get
            {
                return _data.ScaleOption;
            }
            set
            {
                _data.ScaleOption = value;
            }
        }

        public string SendCase
        {
            get
            {
                return _data.SendCase;
            }
            set
            {
                _data.SendCase = value;
            }
        }

        public string SlName
        {
            get
            {
                return _data.SlName;
            }
            set
            {
                _data.SlName = value;
            }
        }

        public string SlStrasse
        {
            get
            {
                return _data.SlStrasse;
            }
            set
            {
                _data.SlStrasse = value;
            }
        }

        public string SlPlz
        {
            get
            {
                return _data.SlPlz;
            }
            set
            {
                _data.SlPlz = value;
            }
        }

        public string SlOrt
        {
            get
            {
                return _data.SlOrt;
            }
            set
            {
                _data.SlOrt = value;
            }
        }

        public string SlTel
        {
            get
            {
                return _data.SlTel;
            }
            set
            {
                _data.SlTel = value;
            }
        }

        public string SlEmail
        {
            get
            {
                return _data.SlEmail;
            }
            set
            {
                _data.SlEmail = value;
            }
        }

        public System.Nullable<System.Boolean> SlSignatur
        {
            get
            {
                return _data.SlSignatur;
            }
            set
            {
                _data.SlSignatur = value;
            }
        }

        public System.Nullable<System.Int64> SlSignaturType
        {
            get
            {
                return _data.SlSignaturType;
            }
            set
            {
                _data.SlSignaturType = value;
            }
        }

        public string SlStickName
        {
            get
            {
                return _data.SlStickName;
            }
            set
            {
                _data.SlStickName = value;
            }
        }

        public string SlCardName
        {
            get
            {
                return _data.SlCardName;
            }
            set
            {
                _data.SlCardName = value;
            }
        }

        public string CertificateNumber
        {
            get
            {
                return _data.CertificateNumber;
            }
            set
            {
                _data.CertificateNumber = value;
            }
        }

        public System.Nullable<System.Boolean> HttpsUseProxy
        {
            get
            {
                return _data.HttpsUseProxy;
            }
            set
            {
                _data.HttpsUseProxy = value;
            }
        }

        public System.Nullable<System.Boolean> HttpsUseUrl
        {
            get
            {
                return _data.HttpsUseUrl;
            }
            set
            {
                _data.HttpsUseUrl = value;
            }
        }

        public System.Nullable<System.Boolean> HttpsAuthentifyProxy
        {
            get
            {
                return _data.HttpsAuthentifyProxy;
            }
            set
            {
                _data.HttpsAuthentifyProxy = value;
            }
        }

        public string HttpsIp
        {
            get
            {
                return _data.HttpsIp;
            }
            set
            {
                _data.HttpsIp = value;
            }
        }

        public string HttpsIpPort
        {
            get
            {
                return _data.HttpsIpPort;
            }
            set
            {
                _data.HttpsIpPort = value;
            }
        }

        public string HttpsUrl
        {
            get
            {
                return _data.HttpsUrl;
            }
            set
            {
                _data.HttpsUrl = value;
            }
        }

        public string HttpsUrlPort
        {
            get
            {
                return _data.HttpsUrlPort;
            }
            set
            {
                _data.HttpsUrlPort = value;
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
