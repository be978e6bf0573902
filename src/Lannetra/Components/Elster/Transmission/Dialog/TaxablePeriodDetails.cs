/*
 * Turns a case's year, period code and supply date into German captions for the transmission
 * dialog.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Globalization;
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>
    /// The taxable period of a tax case: its year and period code (months 1-12, quarters 41-44) and
    /// its supply date.
    /// </summary>
    internal class TaxablePeriodDetails : ITaxablePeriodDetails
    {
        private static readonly CultureInfo German = new CultureInfo("de-DE");

        private readonly int _year;

        private readonly int _code;

        private readonly DateTime _date;

        public TaxablePeriodDetails(int year, int code, DateTime date)
        {
            this._year = year;
            this._code = code;
            this._date = date;
        }

        /// <summary>The month ("Januar 2024"), the quarter ("1. Quartal 2024") or the year.</summary>
        public override string ToString()
        {
            // Codes 1-12 give the German month name; for example, code 3 with year 2024 gives
            // "März 2024". Codes 41-44 give quarters 1-4, so 42 gives "2. Quartal 2024". Any other
            // code gives the year alone.
            if (this._code >= 1 && this._code <= 12)
            {
                return German.DateTimeFormat.GetMonthName(this._code) + " " + this.ToString(TaxablePeriodType.Year);
            }

            if (this._code >= 41 && this._code <= 44)
            {
                return (this._code - 40).ToString(CultureInfo.InvariantCulture) + ". Quartal " + this.ToString(TaxablePeriodType.Year);
            }

            return this.ToString(TaxablePeriodType.Year);
        }

        public string ToString(TaxablePeriodType periodType)
        {
            // Any type other than Year gives the supply date as dd.MM.yyyy, which for
            // DateTime.MinValue is "01.01.0001".
            return periodType == TaxablePeriodType.Year
                ? this._year.ToString(CultureInfo.InvariantCulture)
                : this._date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }
}
