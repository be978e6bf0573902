namespace Tallatix.Elster.DataServer
{
    /// <summary>
    /// The kind of a tax case. The callers name one kind under several names (the list names,
    /// the send dialog's names, the print names, the company filter's names); the names of one
    /// kind share one value.
    /// </summary>
    public enum TaxType
    {
        Default = 0,

        Ustva = 1,
        TaxAdvanceReturn = Ustva,
        UStVA = Ustva,
        UstVA = Ustva,
        SteuerVO = Ustva,

        Lsta = 2,
        AdvanceWageTaxReturn = Lsta,
        LstA = Lsta,
        LstVO = Lsta,

        Lstb = 3,
        AnnualWageReport = Lstb,
        BdW = Lstb,
        LST_JAHR = Lstb,

        Ustdv = 4,
        DeferralOfPayment = Ustdv,

        Zm = 5,
        ZM = Zm,

        Ebilanz = 6,
        GeneralLedger = Ebilanz,
        Estbu = Ebilanz,

        Euer = 7,
        IncomeTaxReturn = Euer,
        Eum = Euer,

        ElstamAn = 8,
        ElsterArbeitnehmerAnmeldung_V24 = ElstamAn,

        ElstamAb = 9,
        ElsterArbeitnehmerBestand_V24 = ElstamAb,

        ElstamUm = 10,
        ElsterDEwechsel_V24 = ElstamUm,

        ElstamAenderungsListenAbhol = 11,
        ElsterAenderungslistenAbholung_V24 = ElstamAenderungsListenAbhol,

        Uste = 12,
        AnnualTaxReturnOfVat = Uste,
        Ust = Uste,

        AnnualTaxReturnOfIncomeTax = 13,
        Est = AnnualTaxReturnOfIncomeTax,

        GewStVZ = 14,

        EmsE = 15,

        /// <summary>Registrations of the payroll program (ElsterInfo.xml).</summary>
        Steuererstattungen = 16,

        /// <summary>Registrations of the accounting program (ElsterInfoBh.xml).</summary>
        BuchhaltungDatev = 17,

        /// <summary>
        /// Prepayment kinds the Tallatix host names in its rights requests; the old
        /// kinds are asked as the monthly ones.
        /// </summary>
        ADV_MONTHLY = 18,
        ADV_QUARTERLY = 19,
        ADV_YEARLY = 20,
        ADHOC = 21,
        NOTSPECIFIED = 22,
        RCHG_MONTHLY = 23,
        RCHG_QUARTERLY = 24,
        RCHG_YEARLY = 25,
        RCHG = 26,
        RCHG_NOTSPECIFIED = 27,
    }

    /// <summary>
    /// The state of a tax case; the database keeps the name of the first member of each value.
    /// The delete button's names and its counter's names are the same states.
    /// </summary>
    public enum StatusIDs
    {
        PreviewOnly = 0,

        Sent = 1,

        DataTransferError = 2,

        SendError = 3,
        Invalid = SendError,
        CsblRequest_Invalid = SendError,

        Accepted = 4,
        AnnualTaxReturnRejected = Accepted,
        CsblAnswer_Valid = Accepted,

        AcceptedWithError = 5,
        GranteeTaxOfficeAccepted = AcceptedWithError,
        CsbltRequest_Invalid = AcceptedWithError,

        LstbSentNoProtocol = 6,

        LstbDataTransferError = 7,
    }

    public enum ErrorCode
    {
        NO_ERROR = 0,
        NO_BEBUH = 1,
        INVALID_PARAMETER = 2,
        DATABASE_ERROR = 3,
    }

    public enum ParamIdentifier
    {
        /// <summary>The data path of the client (Mandant).</summary>
        MANDANT_APPLIKATION_IDENTIFIER,

        /// <summary>The application id ("LG", "BH", …).</summary>
        FACHANWENDUNG_IDENTIFIER,
    }

    public enum DataProviderActionType
    {
        /// <summary>The central data: <c>&lt;ElsterDaten&gt;&lt;Zentrale&gt;…</c>.</summary>
        CentralData,

        /// <summary>Read tax cases (<c>&lt;ElsterDaten&gt;&lt;Steuerdaten&gt;…</c>).</summary>
        DataProviderGetDEI,

        /// <summary>Write tax cases.</summary>
        DataProviderSetDEI,

        /// <summary>The protocol of a tax case.</summary>
        Protocol,
    }

    public enum ElsterNamespaceVersion
    {
        Version10,
        ElsterInternetErklaerungValidierungV11,
    }

    public enum PrintActionType
    {
        Original,
        PrintPreview,
        PrintWork,
        PreviewSend,
    }

    /// <summary>The period kind of IF_Vars/IFZeitraumArt.</summary>
    public enum PeriodType
    {
        Month = 0,
        Quarter = 1,
        Year = 2,
        Other = 3,
    }
}
