namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Encryption method for ZipEntries
	/// </summary>
	public enum ZipEncryptionMethod
	{
		/// <summary>
		/// Entry is not encrypted
		/// </summary>
		None,

		/// <summary>
		/// Entry is encrypted using standard ZipCrypto encryption
		/// </summary>
		ZipCrypto,

		/// <summary>
		/// Entry is encrypted using AES 128 bit
		/// </summary>
		AES128,

		/// <summary>
		/// Entry is encrypted using AES 256 bit
		/// </summary>
		AES256
	}
}
