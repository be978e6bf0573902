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
    public sealed partial class BlobDataEntity : IEntity, IEntityHandleProvider, IEntityDataHandler
    {
        #region Param

        public interface IData : IEntityData, IEntityHandleProvider, IModifiedFlagProvider
        {
            string TaxDataGuid
            {
                get;
                set;
            }

            System.Byte[] Data
            {
                get;
                set;
            }

            System.Byte[] Result
            {
                get;
                set;
            }

            System.Byte[] Protocol
            {
                get;
                set;
            }

            System.Byte[] Employees
            {
                get;
                set;
            }

            System.Byte[] PdfProtocol
            {
                get;
                set;
            }

            System.Byte[] ElstamListenabhBest
            {
                get;
                set;
            }

            System.Byte[] PdfInfoProtocol
            {
                get;
                set;
            }

            System.Byte[] SendCaseCertificateCharacteristics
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

        private BlobDataEntity() : this(null)
        {
        }

        private BlobDataEntity(IEntityContext context)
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

        public string TaxDataGuid
        {
            get
            {
                return _data.TaxDataGuid;
            }
            set
            {
                _data.TaxDataGuid = value;
            }
        }

        public System.Byte[] Data
        {
            get
            {
                return _data.Data;
            }
            set
            {
                _data.Data = value;
            }
        }

        public System.Byte[] Result
        {
            get
            {
                return _data.Result;
            }
            set
            {
                _data.Result = value;
            }
        }

        public System.Byte[] Protocol
        {
            get
            {
                return _data.Protocol;
            }
            set
            {
                _data.Protocol = value;
            }
        }

        public System.Byte[] Employees
        {
            get
            {
                return _data.Employees;
            }
            set
            {
                _data.Employees = value;
            }
        }

        public System.Byte[] PdfProtocol
        {
            get
            {
                return _data.PdfProtocol;
            }
            set
            {
                _data.PdfProtocol = value;
            }
        }

        public System.Byte[] ElstamListenabhBest
        {
            get
            {
                return _data.ElstamListenabhBest;
            }
            set
            {
                _data.ElstamListenabhBest = value;
            }
        }

        public System.Byte[] PdfInfoProtocol
        {
            get
            {
                return _data.PdfInfoProtocol;
            }
            set
            {
                _data.PdfInfoProtocol = value;
            }
        }

        public System.Byte[] SendCaseCertificateCharacteristics
        {
            get
            {
                return _data.SendCaseCertificateCharacteristics;
            }
            set
            {
                _data.SendCaseCertificateCharacteristics = value;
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

        #region Fields

        public sealed partial class Fields
        {
            private Fields()
            {
            }
            private static IFieldInfo _taxDataGuid = new FieldInfo(typeof(BlobDataEntity), "TaxDataGuid");
            public static IFieldInfo TaxDataGuid
            {
                get
                {
                    return _taxDataGuid;
                }
            }
        }

        #endregion
    }
}
