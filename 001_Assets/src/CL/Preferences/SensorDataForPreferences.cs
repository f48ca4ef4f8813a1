/*
 * Read-only pair of sensor code and channel with value equality. Two instances are equal when both
 * Code and Channel match, and the hash combines the same two fields, so it can serve as a
 * dictionary or set key. Equals(object) turns any other type into null, which compares unequal.
 * ToString gives the code and the channel separated by a space.
 */
using System;

namespace CL.Preferences
{
    public class SensorDataForPreferences : IEquatable<SensorDataForPreferences>
    {
        public string Code { get; }
        public int Channel { get; }

        public SensorDataForPreferences()
        {
        }

        public SensorDataForPreferences(string code, int channel)
        {
            Code = code;
            Channel = channel;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SensorDataForPreferences);
        }

        public bool Equals(SensorDataForPreferences other)
        {
            if (other == null)
                return false;
            
            return Code == other.Code &&
                   Channel == other.Channel;
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(Code, Channel);
        }

        public override string ToString()
        {
            return $"{Code} {Channel}";
        }
    }
}
