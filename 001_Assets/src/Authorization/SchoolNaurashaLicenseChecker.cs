namespace Authorization
{
    /// <summary>
    /// School lab licences: a master (teacher) licence passes on any build, a pupil licence only on
    /// a build that is not the master edition.
    /// </summary>
    public class SchoolNaurashaLicenseChecker : SchoolLicenseChecker
    {
        public override bool Check(License license, string hardwareId, string product)
        {
            return base.Check(license, hardwareId, product)
                   && (license.master || !VersionController.Instance.IsMasterNaurasha);
        }
    }
}
