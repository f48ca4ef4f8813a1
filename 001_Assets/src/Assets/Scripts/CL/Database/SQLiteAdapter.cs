using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using System.Text;
using System.Threading;
using UnityEngine;


namespace Assets.Scripts.CL.Database
{
    public class SQLiteAdapter : IStorage
    {
        #region Settings
        /// <summary>
        /// Имя папки внутри persistentDataPath, где будут храниться наши бд.
        /// Файлы бд имеют расширение sqlite.
        /// </summary>
        private const string SUBFOLDER_NAME = "DataBases";
        private const string SQLITE_EXTENSION = ".sqlite";
        #endregion


        #region Queries
        #region Builders
        /// <summary>
        /// {0} - имя датчика
        /// </summary>
        private const string QUERY_CREATE_MEASUREMENT_TABLE =
            "CREATE TABLE IF NOT EXISTS {0} (_timestamp INTEGER NOT NULL PRIMARY KEY UNIQUE, value TEXT NOT NULL)";

        private const char VALUES_DELIMITER = ':';
        private const string SQL_WRITE_VALUE_ENDING = "'),";
        private const string METADATA_TABLE_NAME = "MEASUREMENT_METADATA";
        private const string QUERY_CREATE_METADATA_TABLE =
            "CREATE TABLE IF NOT EXISTS {0} (measurement_id TEXT NOT NULL PRIMARY KEY UNIQUE, caption TEXT NOT NULL, units TEXT NOT NULL, label TEXT NOT NULL, minValue TEXT NOT NULL, maxValue TEXT NOT NULL, sensorPeriod TEXT NOT NULL, packetSize TEXT NOT NULL)";

        private const string QUERY_GET_TABLES = "SELECT name FROM sqlite_schema WHERE type = 'table' ORDER BY name;";
        private const string QUERY_DROP_TABLE = "DROP TABLE {0}";

        private const string QUERY_VACUUM = "VACUUM;";
        private const string QUERY_DELETE_METADATA_EXCEPT_MEASUREMENT = "DELETE FROM MEASUREMENT_METADATA WHERE measurement_id != @measurement_id;";
        private const string QUERY_SELECT_ALL_METADATA = "SELECT * FROM MEASUREMENT_METADATA;";

        /// <summary>
        /// SELECT * FROM {0}
        /// </summary>
        private const string QUERY_SELECT_ALL = "SELECT * FROM {0}";

        /// <summary>
        /// SELECT * FROM (SELECT * FROM {0} ORDER BY _timestamp DESC LIMIT {1}) ORDER BY _timestamp ASC;
        /// {0} - имя датчика
        /// {1} - limit - макс. число записей
        /// </summary>
        private const string QUERY_SELECT_LIMITED =
            "SELECT * FROM (SELECT * FROM {0} ORDER BY _timestamp DESC LIMIT {1}) ORDER BY _timestamp ASC;";
        /// <summary>
        /// {0} - имя датчика
        /// {1} - время, до которого
        /// {2} - limit - макс. число записей
        /// </summary>
        private const string QUERY_SELECT_LIMITED_WITH_CONDITION_LESS =
            "SELECT * FROM (SELECT * FROM {0} WHERE _timestamp < {1} ORDER BY _timestamp DESC LIMIT {2}) ORDER BY _timestamp ASC;";

        /// <summary>
        /// {0} - имя датчика
        /// {1} - время, начиная с которого
        /// {2} - макс. число записей
        /// </summary>
        private const string QUERY_SELECT_LIMITED_WITH_CONDITION_MORE =
            "SELECT * FROM {0} WHERE _timestamp > {1} LIMIT {2};";

        /// <summary>
        /// {0} - имя датчика
        /// {1} - нижний порог времени
        /// {2} - верхний порог времени
        /// {3} - макс. число записей
        /// </summary>
        private const string QUERY_SELECT_LIMITED_WITH_BOTH_CONDITIONS =
            "SELECT * FROM {0} WHERE _timestamp >= {1} AND _timestamp <= {2} LIMIT {3};";

        /// <summary>
        /// {0} - имя датчика
        /// {1} - временная метка для сверки
        /// </summary>
        private const string QUERY_SELECT_VALUE_WHERE_TIME =
            "SELECT value FROM {0} WHERE _timestamp = {1}";
        private const string QUERY_SELECT_COUNT = "SELECT COUNT(_timestamp) from {0};";

        private const string QUERY_SELECT_FIRST_TIME =
            "SELECT _timestamp FROM {0} ORDER BY _timestamp ASC LIMIT 1;";

        private const string QUERY_SELECT_LAST_TIME =
            "SELECT _timestamp FROM {0} ORDER BY _timestamp DESC LIMIT 1;";

        /// <summary>
        /// {0} - имя таблицы
        /// </summary>
        private const string QUERY_INSERT = "INSERT INTO {0} (_timestamp, value) VALUES";

        /// <summary>
        /// {0} - имя таблицы
        /// {1} - новое значение
        /// {2} - timestamp
        /// </summary>
        private const string QUERY_UPDATE_VALUE_FOR_TS =
            "UPDATE {0} SET value = '{1}' WHERE _timestamp = {2}";

        private const string QUERY_INSERT_METADATA =
            "INSERT INTO MEASUREMENT_METADATA (measurement_id, caption, units, label, minValue, maxValue, sensorPeriod, packetSize)" +
            " VALUES (@measurement_id, @caption, @units, @label, @minValue, @maxValue, @sensorPeriod, @packetSize);";

        #endregion
        #endregion


        private IDbConnection currentConnection;
        private string currentDatabaseName;
        private Dictionary<string, IDbConnection> reportMeasurements = new Dictionary<string, IDbConnection>();
        private string pathToSubfolder;

        private const string TEMP = "temp";

        private int writeValueEndingLength = SQL_WRITE_VALUE_ENDING.Length;

        private List<LastSavedTimestamp> lastTimestamps;
        private int measurementsInCurrentSession;

        private const string MEASUREMENT_FILE_ALREADY_EXISTS_LABEL = "newcl_label_1470";
        private const string MEASUREMENT_IMPORT_SUCCESS_LABEL = "newcl_label_1471";

        /// <summary>
        /// timestamp - последний записанный timestamp для датчика
        /// sensorID - идентификатор датчика, для которого записывали данные
        /// </summary>
        private class LastSavedTimestamp
        {
            public string SensorIdentifier;
            public long LastSavedTime;
            public LastSavedTimestamp(string sensorIdentifier, long lastSavedTime)
            {
                SensorIdentifier = sensorIdentifier;
                LastSavedTime = lastSavedTime;
            }
        }


        #region Init
        public SQLiteAdapter()
        {
            pathToSubfolder = Application.persistentDataPath + "/" + SUBFOLDER_NAME;;
            lastTimestamps = new List<LastSavedTimestamp>();
            measurementsInCurrentSession = 0;
            Statistics.OnDelayedQuitPressed += ClearReportMeasurements;
        }

        public string GetDatabasesFolder()
        {
            return pathToSubfolder;
        }

        public string GetFileExtension()
        {
            return SQLITE_EXTENSION;
        }
        #endregion


        #region IStorage
        public void Init(string dbName)
        {
            CreateAndOpenDatabase(dbName);
            currentDatabaseName = dbName;
        }
        private bool disposing;
        public void Dispose()
        {
            if (disposing)
            {
                return;
            }
            disposing = true;
            currentConnection.Close();
            ClearReportMeasurements();
        }

        /// <summary>
        /// Create new table and add new entry in metadata table for measurement represented by metadata
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public bool TryAddNewMeasurementToSessionStream(MeasurementMetadata metadata)
        {
            if (!CreateMeasurementTable(currentConnection, metadata.MeasurementIdentifier))
            {
                return false;
            }
            AddMetadata(metadata);
            measurementsInCurrentSession++;
            lastTimestamps.Add(new LastSavedTimestamp(metadata.MeasurementIdentifier, -1));
            return true;
        }

        public bool TryAddNewMeasurementToSessionPacket(MeasurementMetadata metadata)
        {
            if (!CreateMeasurementTable(currentConnection, metadata.MeasurementIdentifier))
            {
                return false;
            }
            AddMetadata(metadata);
            measurementsInCurrentSession++;
            return true;
        }

        private string GetDBPath(string dbName)
        {
            return $"{pathToSubfolder}/{dbName}{SQLITE_EXTENSION}";
        }

        private void CreateAndOpenDatabase(string dbName)
        {
            CheckOrCreateDirectory(pathToSubfolder);
            string dbURI = $"URI=file:{GetDBPath(dbName)}";
            currentConnection = new SqliteConnection(dbURI);
            currentConnection.Open();
        }

        private (bool, IDbConnection) CreateAndConnectToDatabase(string dbName)
        {
            CheckOrCreateDirectory(pathToSubfolder);
            string path = GetDBPath(dbName);

            if (!IsInsideDatabasesFolder(path))
            {
                Debug.LogError($"Database name {dbName} points outside of {pathToSubfolder}");
                return (false, null);
            }

            if (new FileInfo(path).Exists)
            {
                Debug.Log($"{path} already exists!");
                LoadingProgress.instance.RedProgramMessageShow(
                    MEASUREMENT_FILE_ALREADY_EXISTS_LABEL);
                return (false, null);
            }
            string dbURI = $"URI=file:{path}";
            IDbConnection createdConnection = new SqliteConnection(dbURI);

            return (true, createdConnection);
        }

        private bool IsInsideDatabasesFolder(string path)
        {
            string baseFull = Path.GetFullPath(pathToSubfolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseFull, StringComparison.Ordinal);
        }

        private void CheckOrCreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private bool CreateMetadataTable(IDbConnection connection)
        {
            return CreateTableInConnection(connection, QUERY_CREATE_METADATA_TABLE, METADATA_TABLE_NAME);
        }

        private bool CreateMeasurementTable(IDbConnection connection, string tableName)
        {
            return CreateTableInConnection(connection, QUERY_CREATE_MEASUREMENT_TABLE, tableName);
        }

        private bool CreateTableInConnection(IDbConnection connection, string query, string tableName)
        {
            using (IDbCommand dbCmd = connection.CreateCommand())
            {
                dbCmd.CommandText = string.Format(query, tableName);
                try
                {
                    dbCmd.ExecuteNonQuery();
                    return true;
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"Failed to create table {tableName}: {e}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Add measurement metadata to metadata table
        /// </summary>
        /// <param name="metadata"></param>
        private void AddMetadata(MeasurementMetadata metadata)
        {
            AddMetadataInConnection(currentConnection, metadata);
        }

        /// <summary>
        /// Add measurement metadata to metadata table that is located in connection
        /// </summary>
        /// <param name="metadata"></param>
        private void AddMetadataInConnection(IDbConnection connection, MeasurementMetadata metadata, bool forceCreateTable = false)
        {
            if (measurementsInCurrentSession == 0 | forceCreateTable)
            {
                CreateMetadataTable(connection);
            }

            WriteMetadata(connection, metadata);
        }

        private bool WriteMetadata(IDbConnection connection, MeasurementMetadata metadata)
        {
            IDbCommand dbCmd = connection.CreateCommand();

            dbCmd.CommandText = QUERY_INSERT_METADATA;
            AddParameter(dbCmd, "@measurement_id", metadata.MeasurementIdentifier);
            AddParameter(dbCmd, "@caption", metadata.Caption);
            AddParameter(dbCmd, "@units", metadata.Units);
            AddParameter(dbCmd, "@label", metadata.SensorLabel);
            AddParameter(dbCmd, "@minValue", metadata.MinValue);
            AddParameter(dbCmd, "@maxValue", metadata.MaxValue);
            AddParameter(dbCmd, "@sensorPeriod", metadata.SensorPeriod);
            AddParameter(dbCmd, "@packetSize", metadata.PacketSize);

            bool result = false;
            try
            {
                dbCmd.ExecuteNonQuery();
                result = true;
            }
            catch (SqliteException e)
            {
                Debug.LogError($"WriteData metadata for {metadata.MeasurementIdentifier} failed: {e}");
            }
            dbCmd.Dispose();

            return result;
        }

        private void AddParameter(IDbCommand dbCmd, string name, object value)
        {
            IDbDataParameter parameter = dbCmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = string.Format("{0}", value);
            dbCmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Write new values & timestamps to our database
        /// </summary>
        public bool WriteDataStream(WriteScheduler.WriteRequestStream requestStream)
        {
            return WriteDataStream(currentConnection, requestStream);
        }

        public bool WriteDataPacket(WriteScheduler.WriteRequestPacket requestPacket)
        {
            return WriteDataPacket(currentConnection, requestPacket);
        }

        private bool WriteDataStream(IDbConnection connection, WriteScheduler.WriteRequestStream requestStream, bool forCurrentMeasurement = true)
        {
            int count = requestStream.Count;

            if (requestStream.Timestamps.Count < 1)
            {
                Debug.LogError($"WriteData to sqlite: not enough values");
                return false;
            }

            if (requestStream.Timestamps.Count < count ||
                requestStream.Timestamps.Count != requestStream.Values.Count)
            {
                count = requestStream.Timestamps.Count;
            }

            if (forCurrentMeasurement)
            {
                count -= TryMergeWithPreviousSave(requestStream, count);
                if (count == 0)
                {
                    return true;
                }
            }


            IDbCommand dbCmd = connection.CreateCommand();
            var query = new StringBuilder(string.Format(QUERY_INSERT, requestStream.MeasurementID));

            long lastRecordedTimestamp = -1;

            try
            {
                for (int i = 0; i < count; i++)
                {
                    long nextTimestamp;
                    if (!requestStream.Timestamps.TryDequeue(out nextTimestamp))
                    {
                        Debug.LogError($"Error in data iteration for {requestStream.MeasurementID}. " +
                                       $"Failed to get timestamp");
                    }
                    float nextValue;
                    if (!requestStream.Values.TryDequeue(out nextValue))
                    {
                        Debug.LogError($"Error in data iteration for {requestStream.MeasurementID}. " +
                                       $"Failed to get value");
                    }

                    if (nextTimestamp == lastRecordedTimestamp)
                    {
                        query.Insert(query.Length - writeValueEndingLength, $"{VALUES_DELIMITER}{nextValue}");
                    }
                    else
                    {
                        query.Append($" ({nextTimestamp}, '{nextValue}{SQL_WRITE_VALUE_ENDING}");
                    }
                    
                    lastRecordedTimestamp = nextTimestamp;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while iterating values for {requestStream.MeasurementID}: {e.Message} {e}");
                throw;
            }

            if (forCurrentMeasurement)
            {
                SetLastTimestampForID(requestStream.MeasurementID, lastRecordedTimestamp);
            }

            --query.Length;
            dbCmd.CommandText = query.ToString();

            bool result = false;
            if (requestStream.CancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
            try
            {
                dbCmd.ExecuteNonQuery();
                result = true;
            }
            catch (SqliteException e)
            {
                Debug.LogError($"WriteData to DB {requestStream.MeasurementID} failed: {e}");
            }
            dbCmd.Dispose();

            return result;
        }

        private int TryMergeWithPreviousSave(WriteScheduler.WriteRequestStream requestStream, int count)
        {
            int mergedCount = 0;
            var valuesToAdd = new StringBuilder();

            while (requestStream.Timestamps.TryPeek(out long newestTimestamp) &&
                    newestTimestamp == GetLastTimestampForID(requestStream.MeasurementID) &&
                    mergedCount < count)
            {
                float newValue;
                requestStream.Timestamps.TryDequeue(out _);
                requestStream.Values.TryDequeue(out newValue);
                valuesToAdd.Append(VALUES_DELIMITER + newValue.ToString());
                mergedCount++;
            }

            if (mergedCount > 0)
            {
                using (IDbCommand dbCmd = currentConnection.CreateCommand())
                {
                    dbCmd.CommandText = string.Format(QUERY_SELECT_VALUE_WHERE_TIME, requestStream.MeasurementID,
                        GetLastTimestampForID(requestStream.MeasurementID));
                    if (requestStream.CancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                    try
                    {
                        string oldValue = dbCmd.ExecuteScalar().ToString();
                        dbCmd.CommandText = string.Format(QUERY_UPDATE_VALUE_FOR_TS, requestStream.MeasurementID,
                            oldValue + valuesToAdd, GetLastTimestampForID(requestStream.MeasurementID));
                        dbCmd.ExecuteNonQuery();
                    }
                    catch (SqliteException e)
                    {
                        Debug.LogError($"Error in TryMergeWithPreviousSave for {requestStream.MeasurementID}: {e}");
                    }
                }
            }

            return mergedCount;
        }

        private bool WriteDataPacket(IDbConnection connection, WriteScheduler.WriteRequestPacket requestPacket, bool forCurrentMeasurement = true)
        {
            if (requestPacket.Packets.Count < 1)
            {
                Debug.LogError($"WriteDataPacket to sqlite: not enough packets");
                return false;
            }

            IDbCommand dbCmd = connection.CreateCommand();
            StringBuilder query = new StringBuilder(string.Format(QUERY_INSERT, requestPacket.MeasurementID));

            try
            {
                while (requestPacket.Packets.TryDequeue(out SensorTimedPacket packet))
                {
                    long time = packet.Time;
                    List<float> values = packet.Values;
                    string valuesString = string.Join(VALUES_DELIMITER, values);
                    query.Append($" ({time}, '{valuesString}{SQL_WRITE_VALUE_ENDING}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while iterating values for {requestPacket.MeasurementID}: {e.Message} {e}");
                throw;
            }

            --query.Length;
            dbCmd.CommandText = query.ToString();

            bool result = false;
            if (requestPacket.CancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
            try
            {
                dbCmd.ExecuteNonQuery();
                result = true;
            }
            catch (SqliteException e)
            {
                Debug.LogError($"WriteData to DB {requestPacket.MeasurementID} failed: {e}");
            }
            dbCmd.Dispose();

            return result;
        }
        #endregion


        #region Getting
        public (List<long>, List<float>, List<long>) GetData(DataRepository.GetRequest request)
        {
            IDbConnection neededConnection;
            if (request.isForReport && TryGetReportedConnection(request.sessionID, request.measurementID, out neededConnection))
            {
                return GetData(neededConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
            }
            else
            {
                if (request.sessionID == currentDatabaseName)
                {
                    return GetData(currentConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
                }
                else
                {
                    return ExecuteInAnotherConnection(request.sessionID, (newConnection) =>
                    {
                        return GetData(newConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
                    });
                }
            }
        }

        private (List<long>, List<float>, List<long>) GetData(IDbConnection conn, string sensorID, int limit, long borderTimestamp, bool lessThanBorder, long optionalSecondBorder)
        {
            IDbCommand dbCommand = conn.CreateCommand();
            if (borderTimestamp < 0)
            {
                if (limit <= 0)
                {
                    dbCommand.CommandText = string.Format(QUERY_SELECT_ALL, sensorID);
                }
                else
                {
                    dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED, sensorID, limit);
                }
            }
            else if (lessThanBorder)
            {
                dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_CONDITION_LESS, sensorID, borderTimestamp, limit);
            }
            else if (optionalSecondBorder < 0)
            {
                 dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_CONDITION_MORE, sensorID, borderTimestamp, limit);
            }
            else 
            {
                 dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_BOTH_CONDITIONS, sensorID, borderTimestamp, optionalSecondBorder, limit);
            }

            List<long> timestampsForValues = new List<long>();
            List<float> values = new List<float>();
            List<long> pureTimestamps = new List<long>();

            try
            {
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        long dbTimestamp = dataReader.GetInt64(0);
                        string valueString = dataReader.GetString(1);

                        var rawValues = valueString.Split(VALUES_DELIMITER);
                        pureTimestamps.Add(dbTimestamp);
                        foreach (var rawValue in rawValues)
                        {
                            timestampsForValues.Add(dbTimestamp);
                            values.Add(float.Parse(rawValue));
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                Debug.LogError($"Failed to enumerate dataReader in GetData for {sensorID}: {e}");
            }

            dbCommand.Dispose();
            return (timestampsForValues, values, pureTimestamps);
        }

        public List<SensorTimedPacket> GetPackets(DataRepository.GetRequest request)
        {
            IDbConnection neededConnection;
            if (request.isForReport && TryGetReportedConnection(request.sessionID, request.measurementID, out neededConnection))
            {
                return GetPackets(neededConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
            }
            else
            {
                if (request.sessionID == currentDatabaseName)
                {
                    return GetPackets(currentConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
                }
                else
                {
                    return ExecuteInAnotherConnection(request.sessionID, (newConnection) =>
                    {
                        return GetPackets(newConnection, request.measurementID, request.limit, request.borderTimestamp, request.lessThanBorder, request.optionalSecondBorder);
                    });
                }
            }
        }

        private List<SensorTimedPacket> GetPackets(IDbConnection conn, string sensorID, int limit, long borderTimestamp, bool lessThanBorder, long optionalSecondBorder)
        {
            IDbCommand dbCommand = conn.CreateCommand();
            if (borderTimestamp < 0)
            {
                if (limit <= 0)
                {
                    dbCommand.CommandText = string.Format(QUERY_SELECT_ALL, sensorID);
                }
                else
                {
                    dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED, sensorID, limit);
                }
            }
            else if (lessThanBorder)
            {
                dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_CONDITION_LESS, sensorID, borderTimestamp, limit);
            }
            else if (optionalSecondBorder < 0)
            {
                dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_CONDITION_MORE, sensorID, borderTimestamp, limit);
            }
            else
            {
                dbCommand.CommandText = string.Format(QUERY_SELECT_LIMITED_WITH_BOTH_CONDITIONS,  sensorID, borderTimestamp, optionalSecondBorder, limit);
            }

            List<SensorTimedPacket> packets = new List<SensorTimedPacket>();

            try
            {
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        long dbTimestamp = dataReader.GetInt64(0);
                        string valueString = dataReader.GetString(1);

                        var rawValues = valueString.Split(VALUES_DELIMITER);
                        var floatValues = new List<float>();
                        foreach (var rawValue in rawValues)
                        {
                            floatValues.Add(float.Parse(rawValue));
                        }
                        SensorTimedPacket sensorTimedPacket = new SensorTimedPacket(floatValues, dbTimestamp);
                        packets.Add(sensorTimedPacket);
                    }
                }
            }
            catch (SqliteException e)
            {
                Debug.LogError($"Failed to enumerate dataReader in GetPackets for {sensorID}: {e}");
            }

            dbCommand.Dispose();
            return packets;
        }

        public int GetEntryCountInSession(string sessionID, string measurementIdentifier)
        {
            if (sessionID == currentDatabaseName)
            {
                return GetTotalRowCountInConnection(currentConnection, measurementIdentifier);
            }
            IDbConnection neededConnection;
            if (TryGetReportedConnection(sessionID, measurementIdentifier, out neededConnection))
            {
                return GetTotalRowCountInConnection(neededConnection, measurementIdentifier);
            }
            return ExecuteInAnotherConnection(sessionID, (newConnection) =>
            {
                return GetTotalRowCountInConnection(newConnection, measurementIdentifier);
            });
        }

        public List<MeasurementMetadata> GetMetadataList(string sessionID)
        {
            if (sessionID == currentDatabaseName)
            {
                return GetMetadataListInConnection(currentConnection);
            }
            return ExecuteInAnotherConnection<List<MeasurementMetadata>>(sessionID, GetMetadataListInConnection);
        }

        private T1 ExecuteInAnotherConnection<T1>(string sessionID, Func<IDbConnection, T1> request) where T1 : new()
        {
            string path = GetDBPath(sessionID) ?? "";
            FileInfo dbFile = new FileInfo(path);
            T1 result;
            if (dbFile.Exists)
            {
                using (var newConnection = new SqliteConnection("URI=file:" + path))
                {
                    newConnection.Open();
                    result = request(newConnection);
                }
            }
            else
            {
                Debug.Log($"no such session (db) {sessionID}");
                return new T1();
            }

            return result;
        }

        private List<MeasurementMetadata> GetMetadataListInConnection(IDbConnection connectionToDB)
        {
            List<MeasurementMetadata> metadataList = new List<MeasurementMetadata>();
            using (IDbCommand dbCmd = connectionToDB.CreateCommand())
            {
                dbCmd.CommandText = QUERY_SELECT_ALL_METADATA;
                try
                {
                    using (IDataReader dataReader = dbCmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string measurementID = dataReader.GetString(0);
                            string caption = dataReader.GetString(1);
                            string units = dataReader.GetString(2);
                            string label = dataReader.GetString(3);
                            float minValue = float.Parse(dataReader.GetString(4));
                            float maxValue = float.Parse(dataReader.GetString(5));
                            long sensorPeriod;
                            int packetSize;
                            try
                            {
                                sensorPeriod = long.Parse(dataReader.GetString(6));
                            }
                            catch (Exception e)
                            {
                                Debug.Log($"Failed to parse sensorPeriod from database: {e.Message}");
                                sensorPeriod = 1000000;
                            }
                            try
                            {
                                packetSize = int.Parse(dataReader.GetString(7));
                            }
                            catch (Exception e)
                            {
                                Debug.Log($"Failed to parse packetSize from database: {e.Message}");
                                packetSize = -1;
                            }
                            var newLine = new MeasurementMetadata(measurementID, caption, units, label, minValue, maxValue, sensorPeriod, packetSize);
                            metadataList.Add(newLine);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"Error in metadata for in {currentConnection}: {e}");
                }

                return metadataList;
            }
        }
        #endregion


        #region Deleting
        /// <summary>
        /// Delete data in database entity of given sensorID in given session
        /// If session equals to whole database, then drop table, else remove database
        /// If sensorID equal null, then remove all table in this session (whole database)
        /// </summary>
        public bool RemoveData(DataRepository.RemoveRequest request)
        {
            switch (request.entityType)
            {
                case DataRepository.RemoveRequestEntityType.ClearSession:
                    if (request.sessionID == currentDatabaseName)
                    {
                        var tableNames = GetTableNames(request.sessionID);
                        using (var deleteCommand = currentConnection.CreateCommand())
                        {
                            try
                            {
                                foreach (var nextName in tableNames)
                                {
                                    deleteCommand.CommandText = string.Format(QUERY_DROP_TABLE, nextName);
                                    deleteCommand.ExecuteNonQuery();
                                }
                                deleteCommand.CommandText = QUERY_VACUUM;
                                deleteCommand.ExecuteNonQuery();
                            }
                            catch (SqliteException e)
                            {
                                Debug.LogError($"error while removing session {request.sessionID}: {e}");
                                return false;
                            }

                            return true;
                        }
                    }
                    else
                    {
                        FileInfo deleteFile = new FileInfo(GetDBPath(request.sessionID) ?? "");
                        if (deleteFile.Exists)
                        {
                            deleteFile.Delete();
                        }
                        else
                        {
                            Debug.LogError($"Session to delete ({request.sessionID}) was not found");
                            return false;
                        }
                        return true;
                    }
                case DataRepository.RemoveRequestEntityType.SensorInSession:
                    if (request.sessionID == currentDatabaseName)
                    {
                        using (var deleteCommand = currentConnection.CreateCommand())
                        {
                            try
                            {
                                deleteCommand.CommandText = string.Format(QUERY_DROP_TABLE, request.sensorID);
                                deleteCommand.ExecuteNonQuery();
                                deleteCommand.CommandText = QUERY_VACUUM;
                                deleteCommand.ExecuteNonQuery();
                            }
                            catch (SqliteException e)
                            {
                                Debug.LogError($"error while removing sensor {request.sensorID} in session {request.sessionID}: {e}");
                                return false;
                            }

                            lastTimestamps.RemoveAll(ts => ts.SensorIdentifier == request.sensorID);
                            return true;
                        }
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                case DataRepository.RemoveRequestEntityType.DeleteSession:
                    string path = GetDBPath(request.sessionID) ?? "";
                    if (!File.Exists(path))
                    {
                        Debug.LogError($"No file such file to remove: {path}");
                        return false;
                    }
                    if (request.sessionID == currentDatabaseName)
                    {
                        Dispose();
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();
                    }
                    File.Delete(path);

                    return true;
                case DataRepository.RemoveRequestEntityType.Values:
                    throw new NotImplementedException();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Remove all empty database files
        /// </summary>
        public void TryRemoveEmptySessions()
        {
            if (!Directory.Exists(pathToSubfolder))
            {
                return;
            }
            string[] files = Directory.GetFiles(pathToSubfolder);
            foreach (string filePath in files)
            {
                FileInfo file = new FileInfo(filePath);
                if (file.Length == 0)
                {
                    Debug.Log($"Deleting empty session file: {filePath}");
                    File.Delete(filePath);
                }
            }
        }
        #endregion


        #region MetadataGetting
        public List<string> GetTableNames(string sessionID)
        {
            if (sessionID == currentDatabaseName)
            {
                return GetMeasurementIDsInConnection(currentConnection);
            }

            return ExecuteInAnotherConnection(sessionID, GetMeasurementIDsInConnection);
        }

        private List<string> GetMeasurementIDsInConnection(IDbConnection connectionToUse)
        {
            IDbCommand dbCommand = connectionToUse.CreateCommand();
            dbCommand.CommandText = QUERY_GET_TABLES;

            List<string> tableNames = new List<string>();
            try
            {
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        tableNames.Add(dataReader.GetString(0));
                    }

                    if (tableNames.Contains(METADATA_TABLE_NAME))
                    {
                        tableNames.Remove(METADATA_TABLE_NAME);
                    }
                }
            }
            catch (SqliteException e)
            {
                Debug.LogError($"Failed to enumerate dataReader in GetAllTableNames {e}");
            }

            dbCommand.Dispose();
            return tableNames;
        }

        /// <summary>
        /// Get names of all sessions (databases), ordered by creation time
        /// </summary>
        /// <returns></returns>
        public List<string> GetSessions()
        {
            List<string> sessions = new List<string>();
            if (Directory.Exists(pathToSubfolder))
            {
                sessions = new DirectoryInfo(pathToSubfolder).GetFiles("*" + SQLITE_EXTENSION).
                    OrderBy(p => p.CreationTime).
                    Select(p => p.Name.Split('.')[0]).ToList();
            }

            return sessions;
        }

        public int GetTotalRowCount(string sessionID, string measurementIdentifier)
        {
            if (sessionID == currentDatabaseName)
            {
                return GetTotalRowCountInConnection(currentConnection, measurementIdentifier);
            }
            IDbConnection neededConnection;
            if (TryGetReportedConnection(sessionID, measurementIdentifier, out neededConnection))
            {
                return GetTotalRowCountInConnection(neededConnection, measurementIdentifier);
            }
            return ExecuteInAnotherConnection(sessionID, (newConnection) =>
            {
                return GetTotalRowCountInConnection(newConnection, measurementIdentifier);
            });
        }

        public long GetEdgeAvailableTime(string sessionID, string measurementIdentifier, bool isMax)
        {
            if (sessionID == currentDatabaseName)
            {
                return GetEdgeAvailableTimeInConnection(currentConnection, measurementIdentifier, isMax);
            }
            IDbConnection neededConnection;
            if (TryGetReportedConnection(sessionID, measurementIdentifier, out neededConnection))
            {
                return GetEdgeAvailableTimeInConnection(neededConnection, measurementIdentifier, isMax);
            }
            return ExecuteInAnotherConnection(sessionID, (newConnection) =>
            {
                return GetEdgeAvailableTimeInConnection(newConnection, measurementIdentifier, isMax);
            });
        }

        private int GetTotalRowCountInConnection(IDbConnection connectionToDB, string sensorID)
        {
            using (IDbCommand dbCmd = connectionToDB.CreateCommand())
            {
                dbCmd.CommandText = string.Format(QUERY_SELECT_COUNT, sensorID);
                try
                {
                    return int.Parse(dbCmd.ExecuteScalar().ToString());
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"Error in getting count for {sensorID} in {currentConnection}: {e}");
                    return 0;
                }
            }
        }

        private long GetEdgeAvailableTimeInConnection(IDbConnection connectionToDB, string sensorID, bool isMax)
        {
            using (IDbCommand dbCmd = connectionToDB.CreateCommand())
            {
                if (isMax)
                {
                    dbCmd.CommandText = string.Format(QUERY_SELECT_LAST_TIME, sensorID);
                }
                else
                {
                    dbCmd.CommandText = string.Format(QUERY_SELECT_FIRST_TIME, sensorID);
                }
                try
                {
                    long parsedResult;
                    long.TryParse(dbCmd.ExecuteScalar()?.ToString(), out parsedResult);
                    return parsedResult;
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"Error in getting max time for {sensorID} in {currentConnection}: {e}");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Получить последнюю метку времени, в которой был записан конкретный датчик
        /// </summary>
        /// <param name="sensorID">ID датчика</param>
        /// <returns>Метка времени</returns>
        private long GetLastTimestampForID(string sensorID)
        {
            return lastTimestamps.Find(ts => ts.SensorIdentifier == sensorID).LastSavedTime;
        }

        /// <summary>
        /// Установить метку времени, на которой сейчас записан конкретный датчик
        /// </summary>
        /// <param name="sensorID">ID датчика</param>
        /// <param name="timestamp">Новая метка времени</param>
        private void SetLastTimestampForID(string sensorID, long timestamp)
        {
            lastTimestamps.Find(ts => ts.SensorIdentifier == sensorID).LastSavedTime = timestamp;
        }
        #endregion


        #region Report
        /// <summary>
        /// Подготавливает файл, необходимый для построения графиков.
        /// </summary>
        /// <param name="sessionID">имя файла исходной сессии</param>
        /// <param name="measurementID">id измерения, которое будем отображать</param>
        /// <returns> cтрока - путь к конечному файлу, 
        /// string - имя таблицы,
        /// bool - файл уже существует </returns>
        public (string, string, bool) CreateMeasurementFile(string sessionID, string measurementID)
        {
            string sessionFilePath = GetDBPath(sessionID);

            if (!File.Exists(sessionFilePath))
            {
#if UNITY_EDITOR
                Debug.LogError($"No such database exists {sessionFilePath}");
#endif
                return ("", "", false);
            }

            if(sessionID.Contains(measurementID))
            {
                Debug.Log($"{sessionID} db is already refined for single measurement");
                string filename = Path.GetFileNameWithoutExtension(sessionFilePath);
                return (sessionFilePath, filename, true);
            }

            CheckOrCreateDirectory(pathToSubfolder + $"/{TEMP}");
            var pathToCopiedFile = GetPathForCopiedMeasurement(sessionID, measurementID);

            bool alreadyExists;
            if (File.Exists(pathToCopiedFile))
            {
                alreadyExists = true;
            }
            else
            {
                alreadyExists = false;
                File.Copy(sessionFilePath, pathToCopiedFile, true);
                using (var tempConnection = new SqliteConnection("URI=file:" + pathToCopiedFile))
                {
                    tempConnection.Open();
                    RemoveExtraTables(tempConnection, measurementID);
                    RemoveExtraMetadata(tempConnection, measurementID);
                }
            }

            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(sessionFilePath);
            return (pathToCopiedFile, filenameWithoutExtension, alreadyExists);
        }

        public string GetMeasurementFilenameWithExtension(string filename)
        {
            return filename + SQLITE_EXTENSION;
        }
    
        public bool IsMeasurementFile(string fileName)
        {
            return fileName.EndsWith(SQLITE_EXTENSION);
        }

        /// <summary>
        /// Подключить другие измерения для построения графиков. <para/>
        /// Важно: подключаемые измерения должны быть построены для той же сессии, что и ныне работающая.
        /// </summary>
        /// <param name="measurementPaths">Пути к файлам измерения. Измерения должны быть построенны для текущей открытой сессии.</param>
        /// <param name="clearBeforeFilling">Очистить перед подключением?</param>
        public void PreloadReportMeasurements(List<string> measurementPaths, bool clearBeforeFilling, List<string> connectionNames)
        {
            if (clearBeforeFilling)
            {
                ClearReportMeasurements();
            }

            for (int i = 0; i < measurementPaths.Count; ++i)
            {
                string nextPath = measurementPaths[i];
                var tempConnection = new SqliteConnection("URI=file:" + nextPath);
                tempConnection.Open();

                string connectionName;

                if (connectionNames.Count == 0)
                {
                    connectionName = Path.GetFileNameWithoutExtension(nextPath);
                }
                else
                {
                    connectionName = connectionNames[i];
                }
                reportMeasurements.TryAdd(connectionName, tempConnection);
            }
        }

        public void PreloadLocalReportMeasurements(List<(bool, string)> measurements)
        {
            var paths = new List<string>();
            var connectionNames = new List<string>();
            foreach (var next in measurements)
            {
                if (next.Item1)
                {
                    var sessionID = next.Item2.Split("_")[0];
                    paths.Add(GetDBPath(sessionID));
                    connectionNames.Add(next.Item2);
                }
                else
                {
                    paths.Add(next.Item2);
                    connectionNames.Add(Path.GetFileNameWithoutExtension(next.Item2));
                }
            }
            PreloadReportMeasurements(paths, true, connectionNames);
        }

        /// <summary>
        /// Получить метаданные о конкретном измерении из уже созданного графика
        /// </summary>
        /// <returns>Метаданные</returns>
        public MeasurementMetadata GetMetadataForReportedMeasurement(string sessionID, string measurementID)
        {
            if (TryGetReportedConnection(sessionID, measurementID, out var neededConnection))
            {
                List<MeasurementMetadata> allMetadataRecords = GetMetadataListInConnection(neededConnection);
                if (allMetadataRecords.Count > 0)
                {
                    foreach (var nextMetadata in allMetadataRecords)
                    {
                        if (nextMetadata.MeasurementIdentifier == measurementID)
                        {
                            return nextMetadata;
                        }
                    }

                    return allMetadataRecords[0];
                }
            }
#if UNITY_EDITOR
            Debug.LogError("Failed to get metadata from reported measurement");
#endif
            throw new KeyNotFoundException("Failed to get metadata from reported measurement");
        }

        /// <summary>
        /// Minimal dependency stream export. Not recommended for high frequency entries.
        /// </summary>
        public (bool, string) ExportToCSV(string pathToFile, string outputDir)
        {
            string filename = Path.GetFileNameWithoutExtension(pathToFile);
            string outputPath = Path.Combine(outputDir, filename + CSV_EXTENSION);
            if (File.Exists(outputPath))
            {
                return (false, outputPath);
            }

            if (new FileInfo(pathToFile).Exists)
            {
                using (var connection = new SqliteConnection("URI=file:" + pathToFile))
                {
                    connection.Open();
                    var writer = new StreamWriter(outputPath, false, System.Text.Encoding.UTF8);
                    var splittedFilename = filename.Split("_");
                    string sensorIdentifier = filename.Substring(splittedFilename[0].Length);

                    (int index, SensorDataForWidget sensor, long startTime) = DataRepository.
                        DecodeMeasurementIdentifier(sensorIdentifier);

                    AddMetadataToCSV(connection, writer, sensor, startTime, filename);
                    writer.WriteLine();
                    AddValuesToCSV(connection, sensorIdentifier, writer, startTime);
                    writer.Close();
                    return (true, outputPath);
                }
            }
            else
            {
#if UNITY_EDITOR
                Debug.LogError($"no such session (db) {pathToFile}");
#endif
                return (false, string.Empty);
            }
        }

        private const string CSV_EXTENSION = ".csv";
        private const char CSV_SEPARATOR = ';';
        private const string DESCRIPTION_BLOCK_START = "Описание";
        private const string METADATA_BLOCK_START = "Блок метаданных";
        private const string METADATA_BLOCK_END = "Конец блока метаданных";
        private const string ABS_TIME = "Время";
        private const string REL_TIME = "Время измерения, мс";
        /// <summary>
        /// Полное имя бд, из которой было проведено измерение
        /// </summary>
        private const string FULL_NAME = "full_name"; 

        private void AddMetadataToCSV(SqliteConnection connection, StreamWriter csvFile, SensorDataForWidget sensor, long startTime, string fullname)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = QUERY_SELECT_ALL_METADATA;
                try
                {
                    using (IDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            csvFile.WriteLine(DESCRIPTION_BLOCK_START);
                            csvFile.WriteLine("Это файл, содержащий данные об измерении и значения, полученные в ходе этого измерения.");
                            csvFile.WriteLine("Если вы планируете позднее использовать этот файл для импорта измерения в программу,");
                            csvFile.WriteLine("не вносите изменения в блоки метаданных и значений.");
                            csvFile.WriteLine();
                            csvFile.WriteLine($"Датчик: {dataReader.GetString(3)}" + $"({sensor.Code})" +
                                              $", номер канала: {sensor.Channel}, ед. изм.: {dataReader.GetString(2)}");
                            DateTime startDate = DateTimeOffset.FromUnixTimeMilliseconds(startTime).DateTime.ToLocalTime();
                            csvFile.WriteLine($"Начало измерения: {startDate}");
                            csvFile.WriteLine();
                            csvFile.WriteLine(METADATA_BLOCK_START);
                            csvFile.WriteLine($"{FULL_NAME}{CSV_SEPARATOR}{fullname}");
                            csvFile.WriteLine($"{dataReader.GetName(0)}{CSV_SEPARATOR}{dataReader.GetString(0)}");
                            csvFile.WriteLine($"{dataReader.GetName(1)}{CSV_SEPARATOR}{dataReader.GetString(1)}");
                            csvFile.WriteLine($"{dataReader.GetName(2)}{CSV_SEPARATOR}{dataReader.GetString(2)}");
                            csvFile.WriteLine($"{dataReader.GetName(3)}{CSV_SEPARATOR}{dataReader.GetString(3)}");
                            csvFile.WriteLine($"{dataReader.GetName(4)}{CSV_SEPARATOR}{dataReader.GetString(4)}");
                            csvFile.WriteLine($"{dataReader.GetName(5)}{CSV_SEPARATOR}{dataReader.GetString(5)}");
                            csvFile.WriteLine($"{dataReader.GetName(6)}{CSV_SEPARATOR}{dataReader.GetString(6)}");
                            csvFile.WriteLine($"{dataReader.GetName(7)}{CSV_SEPARATOR}{dataReader.GetString(7)}");
                            csvFile.WriteLine(METADATA_BLOCK_END);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"Error in metadata for in {connection}: {e}");
                }
            }
        }

        private const string TIMESTAMP_LABEL = "_timestamp";
        private void AddValuesToCSV(IDbConnection connection, string measurementID, StreamWriter csvFile, long startTime)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format(QUERY_SELECT_ALL, measurementID);
                using (IDataReader dataReader = command.ExecuteReader())
                {
                    csvFile.WriteLine($"{dataReader.GetName(0)}{CSV_SEPARATOR}{dataReader.GetName(1)}{CSV_SEPARATOR}{ABS_TIME}{CSV_SEPARATOR}{REL_TIME}");
                    while (dataReader.Read())
                    {
                        long ts = dataReader.GetInt64(0);
                        string[] rawValues = dataReader.GetString(1).Split(VALUES_DELIMITER);
                        var timeFromTs = DateTimeOffset.FromUnixTimeMilliseconds(ts).ToLocalTime();
                        var formatedTime = timeFromTs.ToString("HH:mm:ss.fff");
                        long relativeTs = ts - startTime + 300;
                        csvFile.WriteLine($"{ts}{CSV_SEPARATOR}{rawValues[0]}{CSV_SEPARATOR}{formatedTime}{CSV_SEPARATOR}{relativeTs}");
                    }
                }
            }
        }
        
        /// <summary>
        /// New session will be created as singleMeasurement from this csv
        /// </summary>
        public void ImportCSV(string filePath)
        {
            using (var reader = new StreamReader(filePath))
            {
                string db_name = "";
                MeasurementMetadata metadata = null;

                while (!reader.EndOfStream)
                {
                   var row = reader.ReadLine();
                    if (row.Split(CSV_SEPARATOR)[0] == FULL_NAME)
                    {
                        db_name = row.Split(CSV_SEPARATOR)[1];
                        break;
                    }
                }

                //Read metadata
                string measurement_id = reader.ReadLine().Split(CSV_SEPARATOR)[1];
                if (string.IsNullOrEmpty(measurement_id) ||
                    !measurement_id.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$'))
                {
                    Debug.LogError($"Invalid measurement id in {filePath}");
                    return;
                }
                string caption = reader.ReadLine().Split(CSV_SEPARATOR)[1];
                string units = reader.ReadLine().Split(CSV_SEPARATOR)[1];
                string sensorLabel = reader.ReadLine().Split(CSV_SEPARATOR)[1];
                float minValue = float.Parse(reader.ReadLine().Split(CSV_SEPARATOR)[1]);
                float maxValue = float.Parse(reader.ReadLine().Split(CSV_SEPARATOR)[1]);
                long sensorPeriod = long.Parse(reader.ReadLine().Split(CSV_SEPARATOR)[1]);
                int packetSize = int.Parse(reader.ReadLine().Split(CSV_SEPARATOR)[1]);

                metadata = new MeasurementMetadata(measurement_id, caption, units, sensorLabel, minValue, maxValue, sensorPeriod, packetSize);
                while (!reader.EndOfStream)
                {
                    if (reader.ReadLine().Split(CSV_SEPARATOR)[0] == TIMESTAMP_LABEL)
                        break;
                }

                string sessionID = db_name;
                var (canCreate, newConnection) = CreateAndConnectToDatabase(sessionID);
                if (!canCreate)
                {
                   return;
                }

                using (newConnection)
                {
                    newConnection.Open();
                    AddMetadataInConnection(newConnection, metadata, true);
                    CreateMeasurementTable(newConnection, metadata.MeasurementIdentifier);

                    const int maxArraySize = 500;
                    int count = 0;
                    ConcurrentQueue<long> timestamps = new ConcurrentQueue<long>();
                    ConcurrentQueue<float> values = new ConcurrentQueue<float>();
                    while (!reader.EndOfStream)
                    {
                        var stringWithValues = reader.ReadLine().Split(CSV_SEPARATOR);
                        long nextTimestamp = long.Parse(stringWithValues[0]);
                        timestamps.Enqueue(nextTimestamp);
                        float nextValue = float.Parse(stringWithValues[1]);
                        values.Enqueue(nextValue);
                        
                        count++;

                        if(count >= maxArraySize)
                        {
                            var requestStream = new WriteScheduler.WriteRequestStream(metadata.MeasurementIdentifier, count,
                                values, timestamps, new CancellationTokenSource(), null);
                            count = 0;
                            WriteDataStream(newConnection, requestStream, false);
                        }
                    }

                    if(count > 0)
                    {
                        var requestStream = new WriteScheduler.WriteRequestStream(metadata.MeasurementIdentifier, count,
                                values, timestamps, new CancellationTokenSource(), null);
                        WriteDataStream(newConnection, requestStream, false);
                    }
                    LoadingProgress.instance.GreenProgramMessageShow(MEASUREMENT_IMPORT_SUCCESS_LABEL);
                }
            }
        }

        private bool TryGetReportedConnection(string sessionID, string measurementID, out IDbConnection neededConnection)
        {
            var keyName = sessionID + measurementID;
            return reportMeasurements.TryGetValue(keyName, out neededConnection);
        }

        private void ClearReportMeasurements()
        {
            foreach (var openConnection in reportMeasurements.Values)
            {
                openConnection.Close();
            }

            reportMeasurements.Clear();
        }

        private string GetPathForCopiedMeasurement(string sessionID, string measurementID)
        {
            return pathToSubfolder + $"/{TEMP}/" + sessionID + measurementID + SQLITE_EXTENSION;
        }

        private void RemoveExtraTables(IDbConnection tempConnection, string tableToSave)
        {
            var tableNames = GetMeasurementIDsInConnection(tempConnection);
            using (var deleteCommand = tempConnection.CreateCommand())
            {
                try
                {
                    foreach (var nextName in tableNames)
                    {
                        if (nextName == tableToSave)
                        {
                            continue;
                        }
                        deleteCommand.CommandText = string.Format(QUERY_DROP_TABLE, nextName);
                        deleteCommand.ExecuteNonQuery();
                    }
                    deleteCommand.CommandText = QUERY_VACUUM;
                    deleteCommand.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"error while removing extra tables: {e}");
                }
            }
        }

        private void RemoveExtraMetadata(IDbConnection tempConnection, string metadataToSave)
        {
            using (var deleteCommand = tempConnection.CreateCommand())
            {
                try
                {
                    deleteCommand.CommandText = QUERY_DELETE_METADATA_EXCEPT_MEASUREMENT;
                    AddParameter(deleteCommand, "@measurement_id", metadataToSave);
                    deleteCommand.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    Debug.LogError($"error while removing extra lines from metadata: {e}");
                }
            }
        }
        #endregion
    }
}
