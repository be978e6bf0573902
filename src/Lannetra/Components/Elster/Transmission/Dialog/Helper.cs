namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.IO;
    using System.Reflection;
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>
    /// Further helper methods.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// this method reads a resource from our Assembly
        /// </summary>
        /// <param name="resourceName">name of the resource</param>
        /// <returns>stringcontent of the requested resource</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA2202:Do not dispose objects multiple times",
            Justification = "Does not hapenn")]
        public static string ReadResource(string resourceName)
        {
            // The resource name is qualified with this class's namespace, so a resource named
            // "X.xml" is looked up as "Lannetra.Components.Elster.Transmission.Dialog.X.xml";
            // moving the class to another namespace changes every lookup.
            string resource = typeof(Helper).Namespace + "." + resourceName;

            // Get the manifest stream for the "resource" file.
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                // GetManifestResourceStream returns null for an unknown name, so a missing
                // resource yields null instead of an exception and callers must check for it.
                if (stream != null)
                {
                    // Disposing the reader also disposes the underlying stream, after which the
                    // outer using disposes it again; a second Dispose on a stream does nothing.
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            // Reached only when no resource with the qualified name exists in the executing
            // assembly.
            return null;
        }

        /// <summary>
        /// finds string representation of SendCaseType
        /// </summary>
        /// <param name="sendCaseType">sendCaseType</param>
        /// <returns>string representation of SendCaseType</returns>
        public static string GetTaxTypeRepresentation(SendCaseType sendCaseType)
        {
            // Every SendCaseType value shown here must keep a case; any value without one throws,
            // so a newly added case type fails here until it is mapped.
            switch (sendCaseType)
            {
                case SendCaseType.Uvax:
                    return "Umsatzsteuervoranmeldung";
                case SendCaseType.Lstax:
                    return "Lohnsteueranmeldung";
                case SendCaseType.Lstb:
                // Lstb and ZmLstb share one display text, so the caption alone does not tell the
                // two apart.
                case SendCaseType.ZmLstb:
                    return "Lohnsteuerbescheinigung";
                case SendCaseType.Dfv:
                    return "Dauerfristverlängerung";
                case SendCaseType.Zm:
                    return "Zusammenfassende Meldung";
                case SendCaseType.Bilanz:
                    return "E-Bilanz";
                case SendCaseType.Eür:
                    return "Einnahmen-Überschuss-Rechnung";
                case SendCaseType.ElsterArbeitnehmerAnmeldung:
                    return "ELStAM Arbeitnehmer Anmeldung";
                case SendCaseType.ElsterArbeitnehmerAbmeldung:
                    return "ELStAM Arbeitnehmer Abmeldung";
                case SendCaseType.ElsterArbeitnehmerUmmeldung:
                    return "ELStAM Arbeitnehmer Ummeldung";
                // Both retrieval kinds share one caption, while ProgressHandler starts them at
                // different retrieval steps.
                case SendCaseType.ElsterAbholungMitteilungen:
                case SendCaseType.ElsterAbholungAenderungsliste:
                    return "ELSTAM-Änderungslistenabholung";
                case SendCaseType.Ust:
                    return "Umsatzsteuererklärung";
                default:
                    throw new ArgumentOutOfRangeException("sendCaseType");
            }
        }

        /// <summary>
        /// finds string representation of TaxablePeriod
        /// </summary>
        /// <param name="taxablePeriodDetails"> the to be taxablePeriod</param>
        /// <param name="sendCaseType"> the current SendCaseType</param>
        /// <returns>string representation of TaxablePeriod</returns>
        public static string GetTaxablePeriodRepresentation(ITaxablePeriodDetails taxablePeriodDetails, SendCaseType sendCaseType)
        {
            // The set of case types listed here should match GetTaxTypeRepresentation; a type
            // mapped there but not here throws once the period is shown.
            switch (sendCaseType)
            {
                case SendCaseType.Uvax:
                case SendCaseType.Lstax:
                case SendCaseType.Zm:
                    // Advance returns use the period details' own default formatting, which covers
                    // shorter periods such as month or quarter.
                    return taxablePeriodDetails.ToString();
                case SendCaseType.Lstb:
                case SendCaseType.ZmLstb:
                    // Payroll certificates are always shown as a whole year, whatever period the
                    // details carry.
                    return taxablePeriodDetails.ToString(TaxablePeriodType.Year);
                case SendCaseType.Dfv:
                case SendCaseType.Ust:
                case SendCaseType.Bilanz:
                case SendCaseType.Eür:
                case SendCaseType.ElsterArbeitnehmerAnmeldung:
                case SendCaseType.ElsterArbeitnehmerAbmeldung:
                case SendCaseType.ElsterArbeitnehmerUmmeldung:
                case SendCaseType.ElsterAbholungMitteilungen:
                case SendCaseType.ElsterAbholungAenderungsliste:
                    // These types show a full date; a null taxablePeriodDetails throws a
                    // NullReferenceException on any branch.
                    return taxablePeriodDetails.ToString(TaxablePeriodType.FullDate);
                default:
                    throw new ArgumentOutOfRangeException("sendCaseType");
            }
        }

        /// <summary>
        /// This class may be used like C#'s switch statement to compare the type
        /// of an object. Use the On method to specify the object you want to switch
        /// on, followed by subsequent calls to Case to specify actions which should
        /// take place if the type of the object matches the given type.
        /// </summary>
        public static class TypeSwitch
        {
            /// <summary>
            /// Specify the object you want to switch on.
            /// </summary>
            /// <typeparam name="TSource">The base type of all the objects you want to switch on.</typeparam>
            /// <param name="value">The actual object.</param>
            /// <returns>An object which allows you to chain together several case statements.</returns>
            public static Switch<TSource> On<TSource>(TSource value)
            {
                return new Switch<TSource>(value);
            }

            /// <summary>
            /// This class allows chaining of several Case statements.
            /// Don't instantiate manually - use the TypeSwitch.On method to get an instance!
            /// </summary>
            /// <typeparam name="TSource">The base type of all the objects you want to switch on.</typeparam>
            public sealed class Switch<TSource>
            {
                /// <summary>
                /// The actual value.
                /// </summary>
                private readonly TSource _value;

                /// <summary>
                /// Indicates whether a matching case statement was executed or not.
                /// </summary>
                private bool _handled;

                /// <summary>
                /// Initializes a new instance of the <see cref="Helper.TypeSwitch.Switch{TSource}"/> class.
                /// Instance may not be constructed outside.
                /// </summary>
                /// <param name="value">The value on which the switch should take place.</param>
                internal Switch(TSource value)
                {
                    this._value = value;
                }

                /// <summary>
                /// Specify an action which should take place if the value type matches the given type.
                /// </summary>
                /// <typeparam name="TTarget">The type which should be used to execute the action.</typeparam>
                /// <param name="action">The action which should be executed if the given type matches the value type.</param>
                /// <returns>An Switch instance to chain together several case statements.</returns>
                public Switch<TSource> Case<TTarget>(Action<TTarget> action)
                    where TTarget : TSource
                {
                    // Only the first matching Case runs; a later Case for a base type is skipped
                    // once a more specific one matched, so specific types must come before their
                    // bases.
                    if (!this._handled && this._value is TTarget)
                    {
                        // A null value never matches, because the is test is false for null, so it
                        // always falls through to Default.
                        action((TTarget)this._value);
                        this._handled = true;
                    }

                    return this;
                }

                /// <summary>
                /// Specify an action which should take place if the value type does not match any of the given types.
                /// </summary>
                /// <param name="action">The action which should be executed if the value type does not match any of the cases.</param>
                public void Default(Action<TSource> action)
                {
                    // Default runs only if no Case matched; when Default is not called at all, an
                    // unmatched value is silently ignored.
                    if (!this._handled)
                    {
                        action(this._value);
                    }
                }
            }
        }
    }
}
