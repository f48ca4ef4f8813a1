namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// INameFilter is a strategy for filtering file system names.
	/// </summary>
	public interface IScanFilter
	{
		/// <summary>
		/// Test a name to see if it "matches" the filter.
		/// </summary>
		/// <param name="name">The name to test.</param>
		/// <returns>Returns true if the name matches the filter, false otherwise.</returns>
		bool IsMatch(string name);
	}
}
