/*
 * Defines the storage backend for measurement sessions. An implementation creates per-measurement
 * files, writes stream and packet data from write-scheduler requests, and answers repository
 * queries for tables, sessions, data, row counts and metadata. It also removes data, preloads
 * measurements for reports, and imports and exports CSV. Init takes a session ID, and most queries
 * also name their session explicitly.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CL.GraphRendering;
using UniRx.Async;

namespace Assets.Scripts.CL.Database
{
    public interface IStorage
    {
        void Init(string sessionID);
        string GetDatabasesFolder();
        string GetFileExtension();
        bool TryAddNewMeasurementToSessionStream(MeasurementMetadata metadata);
        bool TryAddNewMeasurementToSessionPacket(MeasurementMetadata metadata);
        bool WriteDataStream(WriteScheduler.WriteRequestStream requestStream);
        bool WriteDataPacket(WriteScheduler.WriteRequestPacket requestPacket);
        List<string> GetTableNames(string sessionID);
        List<string> GetSessions();
        (List<long> time, List<float> data, List<long> mIds) GetData(DataRepository.GetRequest request);
        List<SensorTimedPacket> GetPackets(DataRepository.GetRequest request);
        int GetTotalRowCount(string sessionID, string measurementIdentifier);
        /// <summary>
        /// The isMax flag selects which edge of the available time range is returned.
        /// </summary>
        long GetEdgeAvailableTime(string sessionID, string measurementIdentifier, bool isMax);
        int GetEntryCountInSession(string sessionID, string measurementIdentifier);
        List<MeasurementMetadata> GetMetadataList(string sessionID);
        bool RemoveData(DataRepository.RemoveRequest request);
        void TryRemoveEmptySessions();
        void Dispose();
        (string filePath, string fileName, bool result) CreateMeasurementFile(string sessionID, string measurementID);
        string GetMeasurementFilenameWithExtension(string filename);
        bool IsMeasurementFile(string fileName);
        /// <summary>
        /// The clearBeforeFilling flag decides whether already preloaded data is dropped before
        /// these measurements are added.
        /// </summary>
        void PreloadReportMeasurements(List<string> measurementPaths, bool clearBeforeFilling, List<string> connectionNames);
        void PreloadLocalReportMeasurements(List<(bool outerQuest, string measurementPath)> measurements);
        MeasurementMetadata GetMetadataForReportedMeasurement(string sessionID, string measurementID);
        (bool result, string fileName) ExportToCSV(string pathToFile, string outputDir);
        void ImportCSV(string filePath);
    }
}
