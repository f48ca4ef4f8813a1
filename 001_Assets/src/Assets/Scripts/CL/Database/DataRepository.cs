/*
 * Keeps one repository per scene that opens an SQLite-backed storage for a new session in Awake
 * and sends reads, writes and removals to it. Writes go through a WriteScheduler built on that
 * same storage. Reads and removals run the storage call on a worker task with Task.Run and hand
 * the result to a callback or a returned Task. Measurement identifiers are built and parsed here
 * as underscore-separated strings, and DecodeMeasurementIdentifier reads only the field layout
 * that GetMeasurementIdentifier writes. The storage, the scheduler and the in-flight request table
 * are created only in Awake, so other members need Awake to have run on this instance first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.CL.Database
{
    public class DataRepository : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake to the first repository. A later one replaces it only when
        /// PreloaderContent.outOfAccount is true; otherwise the later one destroys its own
        /// GameObject.
        /// </summary>
        public static DataRepository Instance;

        /// <summary>
        /// Local time at Awake in the form ddMMyy-HH-mm-ss, so it has one-second resolution. The
        /// same string is passed to storage.Init as the session name.
        /// </summary>
        public string CurrentSessionID { get; private set; }

        /// <summary>
        /// Unix time in milliseconds, taken right after the session ID is built in Awake.
        /// </summary>
        public long SessionStartTime { get; private set; }

        private IStorage storage;

        private WriteScheduler writeScheduler;

        /// <summary>
        /// this constat is used to indicate that this sensor id represents not an actual sensor, but a virtual one
        /// </summary>
        private const char VIRTUAL_PREFIX = 'v';

        /// <summary>
        /// Last identifier field. P means packet mode and S means stream mode; decoding treats a
        /// missing or unknown seventh field as stream mode.
        /// </summary>
        private const string PACKET_MODE_MARK = "P";

        private const string STREAM_MODE_MARK = "S";

        /// <summary>
        /// Milliseconds that EndSession waits before it disposes storage and removes empty
        /// sessions.
        /// </summary>
        private const int DELAY_BEFORE_SESSION_REMOVAL_TRY = 1000;

        /// <summary>
        /// Loads that are still running, keyed by LoadValuesRequestInfo equality. While a key is
        /// present, a matching value or packet request returns without loading and without calling
        /// back. Value loads and packet loads share this one table.
        /// </summary>
        private ConcurrentDictionary<LoadValuesRequestInfo, GetRequest> loadValuesForSensorInfos;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {

                // if loaded new scene Data Repo
                if(PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    // A duplicate returns here before storage is created, so its storage stays
                    // null. The null check in DisposeStorage is what lets its OnDestroy pass
                    // without error.
                    Destroy(gameObject);
                    return;
                }

            }
   

            storage = new SQLiteAdapter();

            CurrentSessionID = System.DateTime.Now.ToString("ddMMyy-HH-mm-ss");
            SessionStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            // Init receives the new session ID before the WriteScheduler is given the same storage
            // object.
            storage.Init(CurrentSessionID);

            writeScheduler = new WriteScheduler(storage);

            loadValuesForSensorInfos = new ConcurrentDictionary<LoadValuesRequestInfo, GetRequest>();
        }

        private void OnDestroy()
        {
            DisposeStorage();
        }

        private void DisposeStorage()
        {
            storage?.Dispose();
        }

        public string GetDatabasesFolder()
        {
            return storage.GetDatabasesFolder();
        }


        public static string GetMeasurementIdentifier(WidgetValuesHolderReal valuesHolder) {
            // Takes the code, ID, channel and packet mode from the holder's SensorData, and the
            // index and start time from the holder itself.
            return GetMeasurementIdentifier(valuesHolder.MeasurementIndex, valuesHolder.SensorData.Code, valuesHolder.SensorData.ID, valuesHolder.SensorData.Channel, valuesHolder.MeasurementStartTime, valuesHolder.SensorData.PacketMode);
        }
        
        /// <summary>
        /// Decodes the measurement identifier, that looks like this: "_{measurementIndex.ToString()}_{sensorCode}_{hashCodeOfSensorID}_{activeChannel.ToString()}_{measurementStartTime}", into an index of a measurement inside current session, sensor code, sensor id and measurement start time
        /// </summary>
        /// <param name="measurementIdentifier"></param>
        /// <returns></returns>
        public static (int measurementIndex, SensorDataForWidget sensorData, long measurementStartTime) DecodeMeasurementIdentifier(string measurementIdentifier)
        {
            // The identifier starts with '_', so splitted[0] is empty and the fields begin at
            // index 1. The sensor code must contain no '_', because one would shift every later
            // field.
            string[] splitted = measurementIdentifier.Split('_');

            int measurementIndex = int.Parse(splitted[1]);
            string sensorCode = splitted[2];
            // Only the absolute hash of the sensor ID is stored in the identifier. The ID handed
            // back inside SensorDataForWidget is therefore this hash text, not the original ID.
            string hashCodeOfSensorID = splitted[3];
            string channelString = splitted[4];
            int channel = 0;

            // Virtual channels are negative and are written as 'v' plus their absolute value. For
            // example, "v3" becomes Substring "3", which is then negated to -3. Plain digits are
            // parsed as they stand.
            if (channelString.Contains(VIRTUAL_PREFIX))
            {
                channel = int.Parse(channelString.Substring(1)) * -1;
            }
            else
            {
               channel = int.Parse(splitted[4]);
            }

            long measurementStartTime = long.Parse(splitted[5]);

            bool isInPacketMode = false;

            // With only six fields (indices 0 to 5) there is no mode mark, and the result stays
            // stream mode. Any mark other than P or S gives stream mode too.
            if (splitted.Length > 6)
            {
                string mode = splitted[6];
                if (mode == PACKET_MODE_MARK)
                {
                    isInPacketMode = true;
                }
                else if (mode == STREAM_MODE_MARK)
                {
                    isInPacketMode = false;
                }
            }

            return (measurementIndex, new SensorDataForWidget(hashCodeOfSensorID, sensorCode, channel, isInPacketMode), measurementStartTime);
        }

        public static string GetMeasurementIdentifier(int measurementIndex, SensorDataForWidget sensorDataForWidget, long measurementStartTime)
        {
            return GetMeasurementIdentifier(measurementIndex, sensorDataForWidget.Code, sensorDataForWidget.ID, sensorDataForWidget.Channel, measurementStartTime, sensorDataForWidget.PacketMode);
        }

        /// <summary>
        /// Builds _index_code_hash_channel_start_mode. Example: index 3, code "T", channel -2,
        /// start 1700 and packet mode give "_3_T_&lt;hash&gt;_v2_1700_P".
        /// DecodeMeasurementIdentifier turns that back into 3, "T", the hash text, -2, 1700 and
        /// true.
        /// </summary>
        private static string GetMeasurementIdentifier(int measurementIndex, string sensorCode, string sensorID, int activeChannel, long measurementStartTime, bool isInPacketMode)
        {
            int hashCodeOfSensorID = Mathf.Abs(sensorID.GetHashCode());
            string channelString = activeChannel >= 0 ? activeChannel.ToString() : String.Format("{0}{1}", VIRTUAL_PREFIX, -activeChannel);
            string packetModeString = isInPacketMode ? PACKET_MODE_MARK : STREAM_MODE_MARK;

            
            return String.Format("_{0}_{1}_{2}_{3}_{4}_{5}", measurementIndex.ToString(), sensorCode, hashCodeOfSensorID, channelString, measurementStartTime, packetModeString);
        }

        public void ScheduleValuesSave(MeasurementMetadata metadata, ConcurrentQueue<long> times, ConcurrentQueue<float> values, Action callback)
        {
            // times.Count is read at call time and passed along with the queues. Items enqueued
            // after this call are not part of that count.
            writeScheduler.ScheduleValuesSave(metadata, times.Count, times, values, callback);
        }

        public void SchedulePacketsSave(MeasurementMetadata metadata, ConcurrentQueue<SensorTimedPacket> packets, Action callback)
        {
            writeScheduler.SchedulePacketsSave(metadata, packets.Count, packets, callback);
        }

        public (string, string, bool) CreateMeasurementFile(string sessionID, string measurementID)
        {
            return storage.CreateMeasurementFile(sessionID, measurementID);
        }


        /// <summary>
        /// This is async void, so the caller cannot await it. The callback runs after the await
        /// resumes on the caller's synchronization context, which on Unity's main thread is the
        /// main thread.
        /// </summary>
        public async void GetSessions(Action<List<string>> callback)
        {

            List<string> sessionIDs = await Task.Run(() => {
                return storage.GetSessions();
            });

            callback(sessionIDs);

        }

        /// <summary>
        /// Task-returning twin of the callback version. Both read the same storage.GetSessions on a
        /// worker task.
        /// </summary>
        public async Task<List<string>> GetSessions() {

            return await Task.Run(() => {
                return storage.GetSessions();
            });
        }


        /// <summary>
        /// Table names are checked first. When there are none, the metadata query is skipped and
        /// the callback gets an empty list.
        /// </summary>
        public async void GetMeasurementListAsync(string sessionID, Action<List<MeasurementMetadata>> callback)
        {
            List<MeasurementMetadata> metadataList = new List<MeasurementMetadata>();

            List<string> tableNames = await Task.Run(() => {
                return storage.GetTableNames(sessionID);
            });

            if(tableNames.Count == 0) {
                callback(metadataList); //return empty list
                return;
            }


            metadataList = await Task.Run(() => {
                return storage.GetMetadataList(sessionID);
            });

            callback(metadataList);

        }

        /// <summary>
        /// Same rule as the callback version: if the session has no tables, an empty list is
        /// returned without querying metadata.
        /// </summary>
        public async Task<List<MeasurementMetadata>> GetMeasurementListAsync(string sessionID) {

            List<string> tableNames = await Task.Run(() => {
                return storage.GetTableNames(sessionID);
            });

            if (tableNames.Count == 0) {
                return new List<MeasurementMetadata>(); //return empty list
            }


            return await Task.Run(() => {
                return storage.GetMetadataList(sessionID);
            });
        }

        private void GetMeasurementListInCurrentSessionAsync(Action<List<MeasurementMetadata>> callback)
        {
            GetMeasurementListAsync(CurrentSessionID, callback);
        }

        /// <summary>
        /// Builds a request with Less set to false, lowestTime as the border and the default -1 as
        /// the second border. It then goes through the loader that drops duplicate requests.
        /// </summary>
        public void GetLastValuesForMeasurementInCurrentSessionAsync(string measurementID, Action<List<long>, List<float>, List<long>, long, long> callback, long lowestTime, bool isReport, int limit)
        {
            GetValuesForMeasurementWithConditionAsync(CurrentSessionID, new LoadValuesRequestInfo(false, lowestTime, measurementID, isReport), callback, limit);
        }

        public void GetValuesInCurrentSessionAsync(string measurementID, Action<List<long>, List<float>, List<long>, long, long> callback, long lowestTime, long largestTime, bool isReport, int limit)
        {
            GetValuesForMeasurementAsync(CurrentSessionID, measurementID, callback, lowestTime, largestTime, isReport, limit);
        }

        public void GetValuesForMeasurementAsync(string sessionID, string measurementID, Action<List<long>, List<float>, List<long>, long, long> callback, long lowestTime, long largestTime, bool isReport, int limit)
        {
            // largestTime becomes OptionalSecondBorder. LoadValuesRequestInfo equality ignores
            // that field, so two loads that differ only in largestTime count as the same in-flight
            // request.
            GetValuesForMeasurementWithConditionAsync(sessionID, new LoadValuesRequestInfo(false, lowestTime, measurementID, isReport, largestTime), callback, limit);
        }

        public void GetLastValuesForMeasurementInCurrentSessionAsync(string measurementID, Action<List<long>, List<float>, List<long>> callback, bool isReport, int limit)
        {
            GetValuesForMeasurementAsync(CurrentSessionID, measurementID, callback, isReport, limit);
        }

        /// <summary>
        /// This path has no border and no duplicate check: the short GetRequest constructor sets
        /// both borders to -1 and lessThanBorder to false.
        /// </summary>
        private async void GetValuesForMeasurementAsync(string sessionID, string measurementID, Action<List<long>, List<float>, List<long>> callback, bool isReport, int limit)
        {

            GetRequest request = new GetRequest(sessionID, measurementID, limit, isReport);

            (List<long> times, List<float> values, List<long> packetTimes) = await Task.Run(() => {
                return storage.GetData(request);
            });

            callback(times, values, packetTimes);
        }

        public async void GetValuesForMeasurementWithConditionAsync(string sessionID, LoadValuesRequestInfo requestInfo, Action<List<long>, List<float>, List<long>, long, long> callback, int limit)
        {
            // If an equal request is already loading, the method returns at once and never invokes
            // this callback. Equality covers Less, the border, the identifier and IsReport, but
            // not sessionID or OptionalSecondBorder. So the same measurement requested for two
            // sessions at once also counts as a duplicate.
            if (loadValuesForSensorInfos.ContainsKey(requestInfo))
            {
                return;
            }

            GetRequest request = new GetRequest(sessionID, requestInfo.Identifier, limit, requestInfo.MyBorderTimestamp, requestInfo.Less, requestInfo.IsReport, requestInfo.OptionalSecondBorder);

            // Marked before the first await. The entry stays until finally removes it, whether the
            // load succeeded or threw.
            loadValuesForSensorInfos.TryAdd(requestInfo, request);

            try {

                (List<long> times, List<float> values, List<long> packetTimes) = await Task.Run(() => {
                    return storage.GetData(request);
                });

                callback(times, values, packetTimes, requestInfo.MyBorderTimestamp, requestInfo.OptionalSecondBorder);
            }
            catch(Exception e) {

                // The error is logged and rethrown, and the callback is skipped. In an async void
                // method the rethrow cannot reach the caller and goes to the synchronization
                // context instead.
                Debug.LogError(e.ToString());
                throw ;
            }
            finally {

                // Without this removal, a failed load would keep its key and block every later
                // equal request.
                loadValuesForSensorInfos.TryRemove(requestInfo, out _); //removes info that the data was loaded
            }

        }

        public async void GetPacketsWithConditionAsync(string sessionID, LoadValuesRequestInfo requestInfo, Action<List<SensorTimedPacket>> callback, int limit)
        {

            // Uses the same guard and the same table as the values loader, so a packet request
            // equal to a running value request is skipped as well.
            if (loadValuesForSensorInfos.ContainsKey(requestInfo))
            {
                return;
            }

            GetRequest request = new GetRequest(sessionID, requestInfo.Identifier, limit, requestInfo.MyBorderTimestamp, requestInfo.Less, requestInfo.IsReport, requestInfo.OptionalSecondBorder);

            loadValuesForSensorInfos.TryAdd(requestInfo, request);

            try {

                List<SensorTimedPacket> packet = await Task.Run(() => {
                    return storage.GetPackets(request);
                });

                callback(packet);
            }
            catch (Exception e) {

                Debug.LogError(e.ToString());
                throw;
            }
            finally {

                loadValuesForSensorInfos.TryRemove(requestInfo, out _); //removes info that the data was loaded
            }
        }

        public async void GetValuesCountForSensorAsync(string sessionID, string measurementIdentifier, Action<int> callback)
        {
            int count = await Task.Run(() => {
                return storage.GetTotalRowCount(sessionID, measurementIdentifier);
            });

            callback(count);
        }

        /// <summary>
        /// Returns a Task but still reports the count through the callback. Awaiting it completes
        /// only after the callback has run.
        /// </summary>
        public async Task GetValuesCountForSensorInCurrentSessionAsync(string measurementIdentifier, Action<int> callback)
        {
            int count = await Task.Run(() => {
                return storage.GetTotalRowCount(CurrentSessionID, measurementIdentifier);
            });

            callback(count);
        }


        public async Task<long> GetMaxAvailableTimeInCurrentSession(string measurementIdentifier)
        {
            return await GetMaxAvailableTimeInSession(CurrentSessionID, measurementIdentifier);
        }


        /// <summary>
        /// The flag passed to GetEdgeAvailableTime picks the edge: false here for the minimum, true
        /// in GetMaxAvailableTimeInSession for the maximum.
        /// </summary>
        public async Task<long> GetMinAvailableTimeInSession(string sessionID, string measurementIdentifier) {
            return await Task.Run(() => {
                return storage.GetEdgeAvailableTime(sessionID, measurementIdentifier, false);
            });
        }

        public async Task<long> GetMaxAvailableTimeInSession(string sessionID, string measurementIdentifier)
        {
            return await Task.Run(() => {
                return storage.GetEdgeAvailableTime(sessionID, measurementIdentifier, true);
            });
        }


        public async Task<int> GetEntryCountInSession(string sessionID, string measurementIdentifier) {
            return await Task.Run(() => {
                return storage.GetTotalRowCount(sessionID, measurementIdentifier);
            });
        }


        /// <summary>
        /// Removes data in the specified session (doesn't remove the session)
        /// </summary>
        /// <param name="sessionID">session ID to clear</param>
        /// <param name="callback">callback fired after data removal</param>
        private async void ClearSession(string sessionID, Action<bool> callback = null)
        {
            RemoveRequest request = new RemoveRequest(RemoveRequestEntityType.ClearSession, sessionID);

            // Holds the result of RemoveData. The WriteScheduler below is notified for the current
            // session whatever this value is.
            bool operationIsAffectingCurrentSession = await Task.Run(() => {
                return storage.RemoveData(request);
            });

            if (sessionID == CurrentSessionID)
            {
                writeScheduler.OnCurrentSessionRemoved();
            }

            callback?.Invoke(operationIsAffectingCurrentSession);
        }

        /// <summary>
        /// Removes data in the current sessions (doesn't remove the session)
        /// </summary>
        /// <param name="callback">callback fired after data removal</param>
        public void ClearCurrentSession(Action<bool> callback = null)
        {
            ClearSession(CurrentSessionID, callback);
        }

        /// <summary>
        /// Removes the session
        /// </summary>
        /// <param name="sessionID">ID of the session to be removed</param>
        /// <param name="callback">callback fired after data removal</param>
        public async void DeleteSession(string sessionID, Action<bool> callback = null)
        {
            RemoveRequest request = new RemoveRequest(RemoveRequestEntityType.DeleteSession, sessionID);


            // Unlike ClearSession, this gives no WriteScheduler notification, even when sessionID
            // is the current session.
            bool success = await Task.Run(() => {
                return storage.RemoveData(request);
            });


            

            callback?.Invoke(success);
        }

        /// <summary>
        /// Ends the session: disposes the storage and tries to remove empty sessions
        /// </summary>
        public async void EndSession()
        {
            // Waits DELAY_BEFORE_SESSION_REMOVAL_TRY (1000 ms), disposes storage, and only then
            // asks the storage to remove empty sessions. It is async void, so callers cannot wait
            // for it to finish.
            await Task.Delay(DELAY_BEFORE_SESSION_REMOVAL_TRY);
            DisposeStorage();
            storage.TryRemoveEmptySessions();
        }

        /// <summary>
        /// Performs a soft remove of a sensor in specified session. 
        /// What this means is that if there are more sensors in the session, the data of this sensor would be kept there, but the sensor would removed.
        /// If the last remaining sensor was removed in the session, the session would be removed alltogether
        /// </summary>
        /// <param name="sessionID">ID of the session to clear</param>
        /// <param name="identifier">identifier of the sensor to remove</param>
        /// <param name="callback">callback fired after removal</param>
        public async void RemoveSensorInSession(string sessionID, string identifier, Action<bool> callback = null)
        {
            RemoveRequest request = new RemoveRequest(RemoveRequestEntityType.SensorInSession, sessionID, identifier);

            bool operationIsAffectingCurrentSession = await Task.Run(() => {
                return storage.RemoveData(request);
            });

            // Both conditions must hold. & evaluates both bool operands without short-circuiting,
            // and is true only if the session is the current one and RemoveData returned true.
            if (sessionID == CurrentSessionID & operationIsAffectingCurrentSession)
            {
                writeScheduler.OnSensorInCurrentSessionRemoved(identifier);
            }

            callback?.Invoke(operationIsAffectingCurrentSession);
        }



        /// <summary>
        /// Performs a soft remove of a sensor in current session. 
        /// What this means is that if there are more sensors in the session, the data of this sensor would be kept there, but the sensor would removed.
        /// If the last remaining sensor was removed in the session, the session would be removed alltogether
        /// </summary>
        /// <param name="sensorID">ID of the sensor to remove</param>
        /// <param name="callback">callback fired after removal</param>
        public void RemoveSensorInCurrentSession(string sensorID, Action<bool> callback = null)
        {
            RemoveSensorInSession(CurrentSessionID, sensorID, callback);
        }

        public string GetMeasurementFilenameWithExtension(string filename)
        {
            return storage.GetMeasurementFilenameWithExtension(filename);
        }

        public bool IsMeasurementFile(string fileName)
        {
            return storage.IsMeasurementFile(fileName);
        }

        public void PreloadReportMeasurements(List<string> measurementPaths, bool clearBeforeFilling)
        {
            // A new empty list is passed as the third argument on every call.
            storage.PreloadReportMeasurements(measurementPaths, clearBeforeFilling, new List<string>());
        }

        public void PreloadLocalReportMeasurements(List<(bool, string)> measurements)
        {
            storage.PreloadLocalReportMeasurements(measurements);
        }

        public MeasurementMetadata GetMetadataForReportedMeasurement(string sessionID, string measurementID)
        {
            return storage.GetMetadataForReportedMeasurement(sessionID, measurementID);
        }

        public (bool, MeasurementMetadata) TryGetMetadataForMeasurement(string sessionID, string measurementID)
        {

            // Runs synchronously on the calling thread, unlike the list loaders. Returns the first
            // metadata whose identifier equals measurementID, or (false, null) when none does.
            List<MeasurementMetadata> measurementMetadatas = storage.GetMetadataList(sessionID);

            foreach (MeasurementMetadata metadata in measurementMetadatas)
            {
                if (metadata.MeasurementIdentifier == measurementID) return (true, metadata);
            }

            return (false, null);
        }

        public (bool, string) ExportToCSV(string pathToFile, string outputDir) {
            return storage.ExportToCSV(pathToFile, outputDir);
        }

        public void ImportCSV(string file) {
            storage.ImportCSV(file);
        }


        public string GetFileExtension() {
            return storage.GetFileExtension();
        }

        /// <summary>
        /// Struct describing request to get load data for specific sensors, with info about time borders etc
        /// </summary>
        public struct LoadValuesRequestInfo
        {
            public bool Less;
            public long MyBorderTimestamp;
            public string Identifier;
            /// <summary>
            /// Defaults to -1 when no second border is given. Equals and GetHashCode both ignore
            /// it.
            /// </summary>
            public long OptionalSecondBorder;
            public bool IsReport;

            public LoadValuesRequestInfo(bool less, long myBorderTimestamp, string identifier, bool isReport, long optionalSecondBorder = -1)
            {
                Less = less;
                MyBorderTimestamp = myBorderTimestamp;
                Identifier = identifier;
                IsReport = isReport;
                OptionalSecondBorder = optionalSecondBorder;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;

                else if (obj is LoadValuesRequestInfo)
                {
                    LoadValuesRequestInfo request = (LoadValuesRequestInfo)obj;
                    // OptionalSecondBorder is left out, so requests that differ only there are
                    // equal.
                    return request.Less == this.Less && request.MyBorderTimestamp == this.MyBorderTimestamp && request.Identifier == this.Identifier && request.IsReport == this.IsReport;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                // IsReport is left out of the hash even though Equals checks it. Equal values
                // still hash alike, so dictionary lookups stay consistent.
                return HashCode.Combine(Less, MyBorderTimestamp, Identifier);
            }
        }

        /// <summary>
        /// Query handed to storage.GetData or storage.GetPackets. The four-argument constructor
        /// leaves both borders at -1 and lessThanBorder false.
        /// </summary>
        public struct GetRequest
        {
            public string sessionID;
            public string measurementID;

            public long borderTimestamp;
            public long optionalSecondBorder;
            public bool lessThanBorder;

            public int limit;

            public bool isForReport;

            public GetRequest(string sessionID, string measurementID, int limit, bool isForReport)
            {
                this.sessionID = sessionID;
                this.measurementID = measurementID;
                this.limit = limit;
                this.borderTimestamp = -1;
                this.optionalSecondBorder = -1;
                this.lessThanBorder = false;
                this.isForReport = isForReport;
            }

            public GetRequest(string sessionID, string measurementID, int limit, long borderTimestamp, bool lessThanBorder, bool isForReport, long optionalSecondBorder = -1)
            {
                this.sessionID = sessionID;
                this.measurementID = measurementID;
                this.limit = limit;
                this.borderTimestamp = borderTimestamp;
                this.lessThanBorder = lessThanBorder;
                this.optionalSecondBorder = optionalSecondBorder;
                this.isForReport = isForReport;
            }
        }


        /// <summary>
        /// Each constructor accepts only its own entity types and throws ArgumentException for any
        /// other. Fields that a type does not use are set to an empty string or 0.
        /// </summary>
        public struct RemoveRequest
        {
            public RemoveRequestEntityType entityType;

            public string sessionID;
            public string sensorID;
            public long fromTimestamp;
            public long toTimestamp;


            public RemoveRequest(RemoveRequestEntityType entityType, string sessionID)
            {
                if (entityType != RemoveRequestEntityType.ClearSession && entityType != RemoveRequestEntityType.DeleteSession) throw new ArgumentException("wrong RemoveRequest type used");

                this.entityType = entityType;
                this.sessionID = sessionID;
                sensorID = "";
                fromTimestamp = 0;
                toTimestamp = 0;
            }

            public RemoveRequest(RemoveRequestEntityType entityType, string sessionID, string sensorID)
            {
                if (entityType != RemoveRequestEntityType.SensorInSession) throw new ArgumentException("wrong RemoveRequest type used");

                this.entityType = entityType;
                this.sessionID = sessionID;
                this.sensorID = sensorID;
                fromTimestamp = 0;
                toTimestamp = 0;
            }

            public RemoveRequest(RemoveRequestEntityType entityType, string sessionID, string sensorID, long fromTimestamp, long toTimestamp)
            {
                if (entityType != RemoveRequestEntityType.Values) throw new ArgumentException("wrong RemoveRequest type used");

                this.entityType = entityType;
                this.sessionID = sessionID;
                this.sensorID = sensorID;
                this.fromTimestamp = fromTimestamp;
                this.toTimestamp = toTimestamp;
            }
        }

        /// <summary>
        /// Each member goes with one RemoveRequest constructor. ClearSession and DeleteSession use
        /// the two-argument one, SensorInSession the sensor one, and Values the one with
        /// timestamps.
        /// </summary>
        public enum RemoveRequestEntityType
        {
            ClearSession = 0,
            DeleteSession = 1,
            SensorInSession = 2,
            Values = 3
        }

    }
}
