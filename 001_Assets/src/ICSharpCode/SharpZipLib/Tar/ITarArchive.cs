/*
 * Delegate that carries a TarArchive, one of its entries and a message.
 */
namespace ICSharpCode.SharpZipLib.Tar
{
	public delegate void ProgressMessageHandler (TarArchive archive, TarEntry entry, string message);
}
