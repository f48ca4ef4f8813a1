/*
 * License window variant that registers itself as LicenseAgreement.Instance; its typed Instance is
 * null when another type registered.
 */
using UnityEngine;
using UnityEngine.UI;

public class JapanLicenseAgreement : LicenseAgreement
{
        public new static JapanLicenseAgreement Instance => LicenseAgreement.Instance as JapanLicenseAgreement;

        protected override void Awake()
        {
                LicenseAgreement.Instance = this;
        }
}
