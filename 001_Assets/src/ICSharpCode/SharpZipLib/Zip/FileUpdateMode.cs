using System.Runtime.CompilerServices;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Safe performs complete updates and Direct updates in place where possible; Safe is the
	/// default.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>
		/// Perform complete updates when zipping using the default <see cref="Zip.FileUpdateMode"></see>
		/// </summary>
		Safe,

		/// <summary>
		/// Perform direct updates when zipping where possible using the <see cref="Zip.FileUpdateMode"></see>
		/// </summary>
		Direct,
	}
}
