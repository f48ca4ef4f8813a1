namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Enumeration of values that <see cref="ZipFile.TestArchive(bool, TestStrategy, ZipTestResultHandler)"/> can return for an entry being tested.
	/// </summary>
	public enum TestOperation
	{
		/// <summary>
		/// Setting up testing.
		/// </summary>
		Initialising,

		/// <summary>
		/// Testing an individual entries header
		/// </summary>
		EntryHeader,

		/// <summary>
		/// Testing an individual entries data
		/// </summary>
		EntryData,

		/// <summary>
		/// Testing an individual entry has completed.
		/// </summary>
		EntryComplete,

		/// <summary>
		/// Running miscellaneous tests
		/// </summary>
		MiscellaneousTests,

		/// <summary>
		/// Testing is complete
		/// </summary>
		Complete
	}

	/// <summary>
	/// Status returned returned by <see cref="ZipTestResultHandler"/> during testing.
	/// </summary>
	public class TestStatus
	{
		#region Constructors

		/// <summary>
		/// Initialise a new instance of <see cref="TestStatus"/>
		/// </summary>
		/// <param name="file"><see cref="ZipFile"/> this status applies to.</param>
		public TestStatus(ZipFile file)
		{
			file_ = file;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get the current <see cref="TestOperation"/> in progress.
		/// </summary>
		public TestOperation Operation
		{
			get { return operation_; }
		}

		/// <summary>
		/// Get the <see cref="ZipFile"/> this status is applicable to.
		/// </summary>
		public ZipFile File
		{
			get { return file_; }
		}

		/// <summary>
		/// Get the current/last entry tested.
		/// </summary>
		public ZipEntry Entry
		{
			get { return entry_; }
		}

		/// <summary>
		/// Get the number of errors detected so far.
		/// </summary>
		public int ErrorCount
		{
			get { return errorCount_; }
		}

		/// <summary>
		/// Get the number of bytes tested so far for the current entry.
		/// </summary>
		public long BytesTested
		{
			get { return bytesTested_; }
		}

		/// <summary>
		/// Get a value indicating wether the last entry test was valid.
		/// </summary>
		public bool EntryValid
		{
			get { return entryValid_; }
		}
		#endregion

		#region Internal API
		/// <summary>
		/// Marks the current entry invalid until the next SetEntry. ErrorCount keeps growing across
		/// entries and is never reset.
		/// </summary>
		internal void AddError()
		{
			errorCount_++;
			entryValid_ = false;
		}

		internal void SetOperation(TestOperation operation)
		{
			operation_ = operation;
		}

		/// <summary>
		/// Starting a new entry assumes it is valid and restarts the byte count at 0. Errors from
		/// the previous entry remain in ErrorCount.
		/// </summary>
		internal void SetEntry(ZipEntry entry)
		{
			entry_ = entry;
			entryValid_ = true;
			bytesTested_ = 0;
		}

		/// <summary>
		/// Overwrites rather than adds, so the caller passes the running total for the current
		/// entry.
		/// </summary>
		internal void SetBytesTested(long value)
		{
			bytesTested_ = value;
		}

		#endregion

		#region Instance Fields
		/// <summary>
		/// Set only by the constructor. Every other field changes only through the internal API
		/// above.
		/// </summary>
		ZipFile file_;
		ZipEntry entry_;
		bool entryValid_;
		int errorCount_;
		long bytesTested_;
		TestOperation operation_;
		#endregion
	}

	/// <summary>
	/// The strategy to apply to testing.
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Find the first error only.
		/// </summary>
		FindFirstError,

		/// <summary>
		/// Find all possible errors.
		/// </summary>
		FindAllErrors
	}

	/// <summary>
	/// The operation handler called during testing.
	/// </summary>
	/// <param name="status">The current status for this operation.</param>
	/// <param name="message">The message for this operation if any.  null if no message.</param>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
