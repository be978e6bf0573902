namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Valvavel.Core.Persistence;
    using Valvavel.Core.Persistence.Linq;

    #endregion

    /// <summary>One tax case of Elster.sdb; the blobs are inline, ReserveText1 = FirmaGuid, ReserveText2 = DateAbrech text, ReserveText3 = ERiC transfer handle, ReserveFlag1 = hidden, ReserveInt1 = ERiC return code.</summary>
    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class TaxDataEntity : IEntity, IEntityHandleProvider, IEntityDataHandler
    {
        #region Param

        public interface IData : IEntityData, IEntityHandleProvider, IModifiedFlagProvider
        {
            string Guid
            {
                get;
                set;
            }

            string Version
            {
                get;
                set;
            }

            string Creator
            {
                get;
                set;
            }

            string NameSpace1
            {
                get;
                set;
            }

            string PgmName
            {
                get;
                set;
            }

            string PgmId
            {
                get;
                set;
            }

            string AppTitle
            {
                get;
                set;
            }

            string RegPath
            {
                get;
                set;
            }

            string Testmerker
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> Preview
            {
                get;
                set;
            }

            string TransferTicket
            {
                get;
                set;
            }

            string NutzdatenTicket
            {
                get;
                set;
            }

            string EStTeleNummer
            {
                get;
                set;
            }

            string FirmaId
            {
                get;
                set;
            }

            string Firma1
            {
                get;
                set;
            }

            string Firma2
            {
                get;
                set;
            }

            string Strasse
            {
                get;
                set;
            }

            string Plz
            {
                get;
                set;
            }

            string Ort
            {
                get;
                set;
            }

            string Tel
            {
                get;
                set;
            }

            string Email
            {
                get;
                set;
            }

            string Web
            {
                get;
                set;
            }

            string FaName
            {
                get;
                set;
            }

            string FaStrasse
            {
                get;
                set;
            }

            string FaPlz
            {
                get;
                set;
            }

            string FaOrt
            {
                get;
                set;
            }

            string FaTel
            {
                get;
                set;
            }

            string FaEmail
            {
                get;
                set;
            }

            string FaWeb
            {
                get;
                set;
            }

            string SteuerNr
            {
                get;
                set;
            }

            string SteuerId
            {
                get;
                set;
            }

            System.Nullable<System.Int64> BundesLand
            {
                get;
                set;
            }

            System.Nullable<System.DateTime> DatWVonJahr
            {
                get;
                set;
            }

            System.Nullable<System.DateTime> DatWBisJahr
            {
                get;
                set;
            }

            System.Nullable<System.DateTime> DatEndElsSend
            {
                get;
                set;
            }

            System.Nullable<System.Int64> VonMonat
            {
                get;
                set;
            }

            System.Nullable<System.Int64> BisMonat
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsKorrektur
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsKennz39ToSend
            {
                get;
                set;
            }

            string DatLiefTransfHead
            {
                get;
                set;
            }

            string DatLiefNuDaHead
            {
                get;
                set;
            }

            string DatLiefName
            {
                get;
                set;
            }

            string DatLiefStrasse
            {
                get;
                set;
            }

            string DatLiefPlz
            {
                get;
                set;
            }

            string DatLiefOrt
            {
                get;
                set;
            }

            string DatLiefTel
            {
                get;
                set;
            }

            string DatLiefEmail
            {
                get;
                set;
            }

            string DatLiefWeb
            {
                get;
                set;
            }

            string DatSendName
            {
                get;
                set;
            }

            string DatSendStrasse
            {
                get;
                set;
            }

            string DatSendPlz
            {
                get;
                set;
            }

            string DatSendOrt
            {
                get;
                set;
            }

            string DatSendTel
            {
                get;
                set;
            }

            string DatSendEmail
            {
                get;
                set;
            }

            string DatSendWeb
            {
                get;
                set;
            }

            System.Nullable<System.Int64> Zeitraum
            {
                get;
                set;
            }

            string Ident
            {
                get;
                set;
            }

            string Status
            {
                get;
                set;
            }

            string SendAfterGuid
            {
                get;
                set;
            }

            System.Nullable<System.DateTime> DateSupplied
            {
                get;
                set;
            }

            System.Nullable<System.DateTime> DateDelivered
            {
                get;
                set;
            }

            string UserIdAuthor
            {
                get;
                set;
            }

            string UserIdSender
            {
                get;
                set;
            }

            string Printform
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsProducerTest
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsTest
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsRepetition
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsCorrection
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsToAssignAsSended
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsTransferRefund
            {
                get;
                set;
            }

            System.Nullable<System.Boolean> IsRecallDebtOrder
            {
                get;
                set;
            }

            string TaxType
            {
                get;
                set;
            }

            System.Nullable<System.Int64> Year
            {
                get;
                set;
            }

            System.Nullable<System.Int64> Code
            {
                get;
                set;
            }

            string FedTaxNr
            {
                get;
                set;
            }

            string TaxIdentNr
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

            System.Nullable<System.Boolean> ReserveFlag1
            {
                get;
                set;
            }

            System.Nullable<System.Int64> ReserveInt1
            {
                get;
                set;
            }

            byte[] Data
            {
                get;
                set;
            }

            byte[] Result
            {
                get;
                set;
            }

            byte[] Protocol
            {
                get;
                set;
            }

            byte[] Employees
            {
                get;
                set;
            }

            byte[] PdfProtocol
            {
                get;
                set;
            }

            byte[] ReserveBlob1
            {
                get;
                set;
            }

            byte[] ReserveBlob2
            {
                get;
                set;
            }

            byte[] ReserveBlob3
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

        private TaxDataEntity() : this(null)
        {
        }

        private TaxDataEntity(IEntityContext context)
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

        public string Version
        {
            get
            {
                return _data.Version;
            }
            set
            {
                _data.Version = value;
            }
        }

        public string Creator
        {
            get
            {
                return _data.Creator;
            }
            set
            {
                _data.Creator = value;
            }
        }

        public string NameSpace1
        {
            get
            {
                return _data.NameSpace1;
            }
            set
            {
                _data.NameSpace1 = value;
            }
        }

        public string PgmName
        {
            get
            {
                return _data.PgmName;
            }
            set
            {
                _data.PgmName = value;
            }
        }

        public string PgmId
        {
            get
            {
                return _data.PgmId;
            }
            set
            {
                _data.PgmId = value;
            }
        }

        public string AppTitle
        {
            get
            {
                return _data.AppTitle;
            }
            set
            {
                _data.AppTitle = value;
            }
        }

        public string RegPath
        {
            get
            {
                return _data.RegPath;
            }
            set
            {
                _data.RegPath = value;
            }
        }

        public string Testmerker
        {
            get
            {
                return _data.Testmerker;
            }
            set
            {
                _data.Testmerker = value;
            }
        }

        public System.Nullable<System.Boolean> Preview
        {
            get
            {
                return _data.Preview;
            }
            set
            {
                _data.Preview = value;
            }
        }

        public string TransferTicket
        {
            get
            {
                return _data.TransferTicket;
            }
            set
            {
                _data.TransferTicket = value;
            }
        }

        public string NutzdatenTicket
        {
            get
            {
                return _data.NutzdatenTicket;
            }
            set
            {
                _data.NutzdatenTicket = value;
            }
        }

        public string EStTeleNummer
        {
            get
            {
                return _data.EStTeleNummer;
            }
            set
            {
                _data.EStTeleNummer = value;
            }
        }

        public string FirmaId
        {
            get
            {
                return _data.FirmaId;
            }
            set
            {
                _data.FirmaId = value;
            }
        }

        public string Firma1
        {
            get
            {
                return _data.Firma1;
            }
            set
            {
                _data.Firma1 = value;
            }
        }

        public string Firma2
        {
            get
            {
                return _data.Firma2;
            }
            set
            {
                _data.Firma2 = value;
            }
        }

        public string Strasse
        {
            get
            {
                return _data.Strasse;
            }
            set
            {
                _data.Strasse = value;
            }
        }

        public string Plz
        {
            get
            {
                return _data.Plz;
            }
            set
            {
                _data.Plz = value;
            }
        }

        public string Ort
        {
            get
            {
                return _data.Ort;
            }
            set
            {
                _data.Ort = value;
            }
        }

        public string Tel
        {
            get
            {
                return _data.Tel;
            }
            set
            {
                _data.Tel = value;
            }
        }

        public string Email
        {
            get
            {
                return _data.Email;
            }
            set
            {
                _data.Email = value;
            }
        }

        public string Web
        {
            get
            {
                return _data.Web;
            }
            set
            {
                _data.Web = value;
            }
        }

        public string FaName
        {
            get
            {
                return _data.FaName;
            }
            set
            {
                _data.FaName = value;
            }
        }

        public string FaStrasse
        {
            get
            {
                return _data.FaStrasse;
            }
            set
            {
                _data.FaStrasse = value;
            }
        }

        public string FaPlz
        {
            get
            {
                return _data.FaPlz;
            }
            set
            {
                _data.FaPlz = value;
            }
        }

        public string FaOrt
        {
            get
            {
                return _data.FaOrt;
            }
            set
            {
                _data.FaOrt = value;
            }
        }

        public string FaTel
        {
            get
            {
                return _data.FaTel;
            }
            set
            {
                _data.FaTel = value;
            }
        }

        public string FaEmail
        {
            get
            {
                return _data.FaEmail;
            }
            set
            {
                _data.FaEmail = value;
            }
        }

        public string FaWeb
        {
            get
            {
                return _data.FaWeb;
            }
            set
            {
                _data.FaWeb = value;
            }
        }

        public string SteuerNr
        {
            get
            {
                return _data.SteuerNr;
            }
            set
            {
                _data.SteuerNr = value;
            }
        }

        public string SteuerId
        {
            get
            {
                return _data.SteuerId;
            }
            set
            {
                _data.SteuerId = value;
            }
        }

        public System.Nullable<System.Int64> BundesLand
        {
            get
            {
                return _data.BundesLand;
            }
            set
            {
                _data.BundesLand = value;
            }
        }

        public System.Nullable<System.DateTime> DatWVonJahr
        {
            get
            {
                return _data.DatWVonJahr;
            }
            set
            {
                _data.DatWVonJahr = value;
            }
        }

        public System.Nullable<System.DateTime> DatWBisJahr
        {
            get
            {
                return _data.DatWBisJahr;
            }
            set
            {
                _data.DatWBisJahr = value;
            }
        }

        public System.Nullable<System.DateTime> DatEndElsSend
        {
            get
            {
                return _data.DatEndElsSend;
            }
            set
            {
                _data.DatEndElsSend = value;
            }
        }

        public System.Nullable<System.Int64> VonMonat
        {
            get
            {
                return _data.VonMonat;
            }
            set
            {
                _data.VonMonat = value;
            }
        }

        public System.Nullable<System.Int64> BisMonat
        {
            get
            {
                return _data.BisMonat;
            }
            set
            {
                _data.BisMonat = value;
            }
        }

        public System.Nullable<System.Boolean> IsKorrektur
        {
            get
            {
                return _data.IsKorrektur;
            }
            set
            {
                _data.IsKorrektur = value;
            }
        }

        public System.Nullable<System.Boolean> IsKennz39ToSend
        {
            get
            {
                return _data.IsKennz39ToSend;
            }
            set
            {
                _data.IsKennz39ToSend = value;
            }
        }

        public string DatLiefTransfHead
        {
            get
            {
                return _data.DatLiefTransfHead;
            }
            set
            {
                _data.DatLiefTransfHead = value;
            }
        }

        public string DatLiefNuDaHead
        {
            get
            {
                return _data.DatLiefNuDaHead;
            }
            set
            {
                _data.DatLiefNuDaHead = value;
            }
        }

        public string DatLiefName
        {
            get
            {
                return _data.DatLiefName;
            }
            set
            {
                _data.DatLiefName = value;
            }
        }

        public string DatLiefStrasse
        {
            get
            {
                return _data.DatLiefStrasse;
            }
            set
            {
                _data.DatLiefStrasse = value;
            }
        }

        public string DatLiefPlz
        {
            get
            {
                return _data.DatLiefPlz;
            }
            set
            {
                _data.DatLiefPlz = value;
            }
        }

        public string DatLiefOrt
        {
            get
            {
                return _data.DatLiefOrt;
            }
            set
            {
                _data.DatLiefOrt = value;
            }
        }

        public string DatLiefTel
        {
            get
            {
                return _data.DatLiefTel;
            }
            set
            {
                _data.DatLiefTel = value;
            }
        }

        public string DatLiefEmail
        {
            get
            {
                return _data.DatLiefEmail;
            }
            set
            {
                _data.DatLiefEmail = value;
            }
        }

        public string DatLiefWeb
        {
            get
            {
                return _data.DatLiefWeb;
            }
            set
            {
                _data.DatLiefWeb = value;
            }
        }

        public string DatSendName
        {
            get
            {
                return _data.DatSendName;
            }
            set
            {
                _data.DatSendName = value;
            }
        }

        public string DatSendStrasse
        {
            get
            {
                return _data.DatSendStrasse;
            }
            set
            {
                _data.DatSendStrasse = value;
            }
        }

        public string DatSendPlz
        {
            get
            {
                return _data.DatSendPlz;
            }
            set
            {
                _data.DatSendPlz = value;
            }
        }

        public string DatSendOrt
        {
            get
            {
                return _data.DatSendOrt;
            }
            set
            {
                _data.DatSendOrt = value;
            }
        }

        public string DatSendTel
        {
            get
            {
                return _data.DatSendTel;
            }
            set
            {
                _data.DatSendTel = value;
            }
        }

        public string DatSendEmail
        {
            get
            {
                return _data.DatSendEmail;
            }
            set
            {
                _data.DatSendEmail = value;
            }
        }

        public string DatSendWeb
        {
            get
            {
                return _data.DatSendWeb;
            }
            set
            {
                _data.DatSendWeb = value;
            }
        }

        public System.Nullable<System.Int64> Zeitraum
        {
            get
            {
                return _data.Zeitraum;
            }
            set
            {
                _data.Zeitraum = value;
            }
        }

        public string Ident
        {
            get
            {
                return _data.Ident;
            }
            set
            {
                _data.Ident = value;
            }
        }

        public string Status
        {
            get
            {
                return _data.Status;
            }
            set
            {
                _data.Status = value;
            }
        }

        public string SendAfterGuid
        {
            get
            {
                return _data.SendAfterGuid;
            }
            set
            {
                _data.SendAfterGuid = value;
            }
        }

        public System.Nullable<System.DateTime> DateSupplied
        {
            get
            {
                return _data.DateSupplied;
            }
            set
            {
                _data.DateSupplied = value;
            }
        }

        public System.Nullable<System.DateTime> DateDelivered
        {
            get
            {
                return _data.DateDelivered;
            }
            set
            {
                _data.DateDelivered = value;
            }
        }

        public string UserIdAuthor
        {
            get
            {
                return _data.UserIdAuthor;
            }
            set
            {
                _data.UserIdAuthor = value;
            }
        }

        public string UserIdSender
        {
            get
            {
                return _data.UserIdSender;
            }
            set
            {
                _data.UserIdSender = value;
            }
        }

        public string Printform
        {
            get
            {
                return _data.Printform;
            }
            set
            {
                _data.Printform = value;
            }
        }

        public System.Nullable<System.Boolean> IsProducerTest
        {
            get
            {
                return _data.IsProducerTest;
            }
            set
            {
                _data.IsProducerTest = value;
            }
        }

        public System.Nullable<System.Boolean> IsTest
        {
            get
            {
                return _data.IsTest;
            }
            set
            {
                _data.IsTest = value;
            }
        }

        public System.Nullable<System.Boolean> IsRepetition
        {
            get
            {
                return _data.IsRepetition;
            }
            set
            {
                _data.IsRepetition = value;
            }
        }

        public System.Nullable<System.Boolean> IsCorrection
        {
            get
            {
                return _data.IsCorrection;
            }
            set
            {
                _data.IsCorrection = value;
            }
        }

        public System.Nullable<System.Boolean> IsToAssignAsSended
        {
            get
            {
                return _data.IsToAssignAsSended;
            }
            set
            {
                _data.IsToAssignAsSended = value;
            }
        }

        public System.Nullable<System.Boolean> IsTransferRefund
        {
            get
            {
                return _data.IsTransferRefund;
            }
            set
            {
                _data.IsTransferRefund = value;
            }
        }

        public System.Nullable<System.Boolean> IsRecallDebtOrder
        {
            get
            {
                return _data.IsRecallDebtOrder;
            }
            set
            {
                _data.IsRecallDebtOrder = value;
            }
        }

        public string TaxType
        {
            get
            {
                return _data.TaxType;
            }
            set
            {
                _data.TaxType = value;
            }
        }

        public System.Nullable<System.Int64> Year
        {
            get
            {
                return _data.Year;
            }
            set
            {
                _data.Year = value;
            }
        }

        public System.Nullable<System.Int64> Code
        {
            get
            {
                return _data.Code;
            }
            set
            {
                _data.Code = value;
            }
        }

        public string FedTaxNr
        {
            get
            {
                return _data.FedTaxNr;
            }
            set
            {
                _data.FedTaxNr = value;
            }
        }

        public string TaxIdentNr
        {
            get
            {
                return _data.TaxIdentNr;
            }
            set
            {
                _data.TaxIdentNr = value;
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

        public System.Nullable<System.Boolean> ReserveFlag1
        {
            get
            {
                return _data.ReserveFlag1;
            }
            set
            {
                _data.ReserveFlag1 = value;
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

        public byte[] Data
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

        public byte[] Result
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

        public byte[] Protocol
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

        public byte[] Employees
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

        public byte[] PdfProtocol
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

        public byte[] ReserveBlob1
        {
            get
            {
                return _data.ReserveBlob1;
            }
            set
            {
                _data.ReserveBlob1 = value;
            }
        }

        public byte[] ReserveBlob2
        {
            get
            {
                return _data.ReserveBlob2;
            }
            set
            {
                _data.ReserveBlob2 = value;
            }
        }

        public byte[] ReserveBlob3
        {
            get
            {
                return _data.ReserveBlob3;
            }
            set
            {
                _data.ReserveBlob3 = value;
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
            private static IFieldInfo _guid = new FieldInfo(typeof(TaxDataEntity), "Guid");
            public static IFieldInfo Guid
            {
                get
                {
                    return _guid;
                }
            }
        }

        #endregion
    }
}
