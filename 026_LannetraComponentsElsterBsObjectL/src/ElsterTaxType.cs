namespace Lannetra.Components.ElsterBsObjectLibrary
{
    /// <summary>
    /// The ELSTER kinds of data ("Datenart") the business objects know.
    /// </summary>
    public enum ElsterTaxType
    {
        Unknown,
        UStVA,
        LStA,
        LStB,
        UStDV,
        ZM,
        UStE,
        ESt,
        EBilanz,
        EUER,
        GewStVZ,
        ElstamAnmeldung,
        ElstamAbmeldung,
        ElstamUmmeldung,
        ElstamAenderungsliste
    }
}
