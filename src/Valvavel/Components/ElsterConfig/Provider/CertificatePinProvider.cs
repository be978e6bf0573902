/*
 * Shows a modal PIN dialog for one certificate and hands the user's answer back to the caller.
 * CheckPin builds the dialog from the provider's current Pin and SavePin values plus the
 * certificate's display name and type name. It then hooks the caller's PIN check and existence
 * check to the dialog's events and packs the outcome into a tuple once the dialog closes.
 */
namespace Valvavel.Components.ElsterConfig.Provider
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Lannetra.Components.ElsterUiLibrary;
    using Valvavel.Components.ElsterConfig.Model;


    internal class CertificatePinProvider
    {
        #region Properties

        public string Pin { get; set; }

        public bool SavePin { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Any result other than OK yields (false, null, false), so cancelling never returns a PIN.
        /// OK yields (true, entered PIN, save choice). The provider's own Pin and SavePin are only
        /// read here, never updated.
        /// </summary>
        public System.Tuple<bool, string, bool> CheckPin(CertificateModel certificateModel, CertificateTypeModel certificateType, Func<string, bool> isPinValid, Func<bool> certificateExists)
        {
            using (var dlg = CreatePinDialog(certificateModel, certificateType, this.Pin, this.SavePin))
            {
                dlg.IsPinValid += isPinValid;
                dlg.CertificateExists += certificateExists;
                dlg.ShowDialog();

                return dlg.DialogResult != System.Windows.Forms.DialogResult.OK
                    ? new System.Tuple<bool, string, bool>(false, null, false)
                    : new System.Tuple<bool, string, bool>(true, dlg.Pin, dlg.SavePin);
            }
        }

        private static PinDialog CreatePinDialog(CertificateModel certificateModel, CertificateTypeModel certificateType, string pin, bool pinIsSaved)
        {
            // A stick certificate is named by its full identifier; any other model by the file
            // name part of its identifier, e.g. C:\certs\me.pfx shows as me.pfx.
            var stickCert = certificateModel as StickCertificateModel;


            return new PinDialog { Pin = pin, SavePin = pinIsSaved, CertificateName = stickCert != null ? stickCert.Identifier : Path.GetFileName(certificateModel.Identifier), CertificateType = certificateType.Name };
        }
        #endregion
    }
}
