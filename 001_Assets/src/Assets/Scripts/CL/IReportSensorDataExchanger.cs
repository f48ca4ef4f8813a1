/*
 * Declares a contract for reading measurement file and ID sets, and for recording measurement IDs
 * per session from report or progress sources.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Assets.Scripts.CL
{
    public interface IReportSensorDataExchanger
    {
        /// <summary>
        /// Awaitable, and callers can deconstruct the result into its two named sets.
        /// </summary>
        Task<(HashSet<string> alcoreFiles, HashSet<string> deletedFiles)> GetMeasurementFiles();

        HashSet<string> GetSessionMeasurementIDs();

        void AddMeasurementFromReport(string sessionID, string measurementID);

        void AddMeasurementFromProgress(string sessionID, string measurementID);

        void TryAddMeasurementFromReport(string sessionID, string measurementID);

        void TryAddMeasurementFromProgress(string sessionID, string measurementID);
    }
}
