/*
 * Links a loaded measurement's metadata with its session and identifier.
 */
namespace Assets.Scripts.CL.UI
{
	public class LoadedMeasurementInfoData
    {
        public string MeasurementIdentifier{ get; private set; }

        public string Session { get; private set; }

	    public MeasurementMetadata Metadata { get; private set; }

	    public LoadedMeasurementInfoData(MeasurementMetadata metadata, string session)
	    {
		    // This constructor takes the identifier from the metadata.
		    MeasurementIdentifier = metadata.MeasurementIdentifier;
		    Session = session;
		    Metadata = metadata;
		}

	    public LoadedMeasurementInfoData(MeasurementMetadata metadata, string session, string measurementIdentifier)
	    {
	        // This one uses the passed identifier, which may differ from the metadata's own.
	        MeasurementIdentifier = measurementIdentifier;
	        Session = session;
	        Metadata = metadata;
	    }
	}
}
