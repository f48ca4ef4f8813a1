/*
 * Bundles one selected measurement of a sensor: its value type, session, measurement index,
 * identifier string, widget sensor data and metadata. Four constructors fill the same properties
 * from different sources. After construction only Type can change, through SetType. Two
 * constructors compute the identifier through DataRepository from the index, the sensor data and
 * the window start time, while the other two take the identifier ready-made.
 */
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.GraphRendering;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class ChosenSensorData
    {
        public ValueTypes Type { get; private set; }
        public string Session { get; private set; }
        public int MeasurementIndex { get; private set; }
        public string MeasurementIdentifier { get; private set; }
        public SensorDataForWidget SensorData { get; private set; }
        public MeasurementMetadata Metadata { get; private set; }

        public void SetType(ValueTypes type)
        {
            Type = type;
        }

        /// <summary>
        /// Builds fresh metadata from the computed identifier and the sensor that SensorsController
        /// returns for sensorData.ID, so each use of this overload performs that sensor lookup.
        /// </summary>
        public ChosenSensorData(ValueTypes type, string session, SensorDataForWidget sensorData, MeasurementInWindowInfo measurementInWindowInfo)
        {
            Type = type;
            MeasurementIndex = measurementInWindowInfo.Index;
            Session = session;
            SensorData = sensorData;
            MeasurementIdentifier = DataRepository.GetMeasurementIdentifier(MeasurementIndex, sensorData, measurementInWindowInfo.StartTime);
            Metadata = new MeasurementMetadata(MeasurementIdentifier, SensorsController.Instance.GetSensor(sensorData.ID), sensorData);
        }
        
        /// <summary>
        /// Derives the identifier the same way as the overload above, but keeps the caller's
        /// metadata instead of looking the sensor up.
        /// </summary>
        public ChosenSensorData(ValueTypes type, string session, SensorDataForWidget sensorData, MeasurementInWindowInfo measurementInWindowInfo, MeasurementMetadata measurementMetadata)
        {
            Type = type;
            MeasurementIndex = measurementInWindowInfo.Index;
            Session = session;
            SensorData = sensorData;
            MeasurementIdentifier = DataRepository.GetMeasurementIdentifier(MeasurementIndex, sensorData, measurementInWindowInfo.StartTime);
            Metadata = measurementMetadata;
        }
        
        /// <summary>
        /// Takes the session, identifier and metadata from the loaded record; only the index and
        /// the sensor data are passed separately.
        /// </summary>
        public ChosenSensorData(ValueTypes type, LoadedMeasurementInfoData loadedSensorData, int measurementIndex, SensorDataForWidget sensorData)
        {
            Type = type;
            MeasurementIndex = measurementIndex;
            Session = loadedSensorData.Session;
            SensorData = sensorData;
            MeasurementIdentifier = loadedSensorData.MeasurementIdentifier;
            Metadata = loadedSensorData.Metadata;
        }
        
        public ChosenSensorData(ValueTypes type, string session, SensorDataForWidget sensorData, int measurementIndex, string measurementIdentifier, MeasurementMetadata metadata)
        {
            Type = type;
            MeasurementIndex = measurementIndex;
            Session = session;
            SensorData = sensorData;
            MeasurementIdentifier = measurementIdentifier;
            Metadata = metadata;
        }
    }
}
