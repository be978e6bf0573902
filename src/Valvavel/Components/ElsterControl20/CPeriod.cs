/*
 * Represents a period by code, year and month, with a display text. Equality and hashing use only
 * Code, Year and Month, and sorting goes by Year, then Code, then Month, so Text never affects
 * comparisons.
 */
namespace Valvavel.Components.ElsterControl20
{
    using System;

    /// <summary>
    /// Zeitraum
    /// </summary>
    public class CPeriod : IComparable
    {
        public string Text
        {
            get;
            set;
        }

        public int Code
        {
            get;
            set;
        }

        public int Year
        {
            get;
            set;
        }

        public int Month
        {
            get;
            set;
        }

        public override bool Equals(object rh)
        {
            var rhsPeriod = rh as CPeriod;

            // Text is ignored, so two periods that differ only in their display text are equal.
            return rhsPeriod != null && (this.Code == rhsPeriod.Code && this.Year == rhsPeriod.Year && this.Month == rhsPeriod.Month);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal periods always hash alike. For
            // example, Code 41, Year 2020 and Month 0 hash the string "41:2020:0".
            return $"{this.Code}:{this.Year}:{this.Month}".GetHashCode();
        }

        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// A null or non-CPeriod argument returns 0, so it counts as equal. For example, Year 2020
        /// with Code 12 sorts before Year 2021 with Code 1.
        /// </summary>
        public int CompareTo(object rh)
        {
            var other = rh as CPeriod;
            if (other != null)
            {
                var result = this.Year.CompareTo(other.Year);
                if (result == 0)
                {
                    result = this.Code.CompareTo(other.Code);
                    if (result == 0)
                    {
                        result = this.Month.CompareTo(other.Month);
                    }
                }

                return result;
            }

            return 0;
        }
    }
}
