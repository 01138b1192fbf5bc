/*
 * Transfer protocols numbered 1 to 4, each carrying a Description attribute with its display text.
 */
using System.ComponentModel;

namespace Rebex.Net
{
	public enum FileTransferMode
	{
		[Description("FTP")]
		Ftp = 1,
		[Description("FTP/SSL implicit")]
		FtpSslImplicit = 2,
		[Description("FTP/SSL explicit")]
		FtpSslExplicit = 3,
		[Description("SFTP")]
		Sftp = 4
	}
}
