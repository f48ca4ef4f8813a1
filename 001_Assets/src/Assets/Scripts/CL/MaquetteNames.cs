namespace Assets.Scripts.CL
{
    /// <summary>
    /// The demo maquettes, by their place in the maquettes repository list.
    /// </summary>
    public enum MaquetteNames
    {
        Measurement = 0,
        MeasurementWithOscilloscope = 1
    }
}
