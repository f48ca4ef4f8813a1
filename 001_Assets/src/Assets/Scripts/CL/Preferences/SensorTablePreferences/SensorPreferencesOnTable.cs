/*
 * Sensor-table preference that adds a per-sensor Frequency to the base code and channel. Frequency
 * is 500 unless it is set through the three-argument constructor or the setter.
 */
using CL.Preferences;

namespace Assets.Scripts.CL.Preferences.SensorTablePreferences
{
	public class SensorPreferencesOnTable : SensorPreferences
	{
		public int Frequency { get; set; } = DEFAULT_UPDATE_PERIOD;
		private const int DEFAULT_UPDATE_PERIOD = 500;

		public SensorPreferencesOnTable()
		{ }
		
		public SensorPreferencesOnTable(string sensorCode, int channel, int frequency) : base(sensorCode, channel)
		{
			Frequency = frequency;
		}
	}
}
