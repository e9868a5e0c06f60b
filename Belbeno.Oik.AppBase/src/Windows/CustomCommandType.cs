/*
 * Internal command kinds for applying a main or a backup server.
 */
namespace AppBaseNs.Windows
{
	internal enum CustomCommandType
	{
		ApplyMainServer,
		ApplyBackupServer
	}
}
