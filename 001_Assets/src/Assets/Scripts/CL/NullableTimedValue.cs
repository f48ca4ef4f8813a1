/*
 * Immutable pair of a time and an optional float; HasValue tells whether the float is present, and
 * GetZero gives time 0 with value 0.
 */
namespace Assets.Scripts.CL {
    public readonly struct NullableTimedValue {
        public float Time { get; }
        public float? Value { get; }

        public NullableTimedValue(float time, float? value) {
            Time = time;
            Value = value;
        }

        public bool HasValue() {
            return Value != null;
        }

        public static NullableTimedValue GetZero() {
            return new NullableTimedValue(0, 0);
        }
    }
}
