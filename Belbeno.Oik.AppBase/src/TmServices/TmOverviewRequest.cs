/*
 * Connection states: PartialConnection_Sql aliases WithoutSqlConnection (value 2), and
 * PartialConnection_Tm is 4.
 */
namespace AppBaseNs.TmServices
{
	public enum OikConnectionState
	{
		Undefined,
		FullConnection,
		WithoutSqlConnection,
		NoConnection,
		PartialConnection_Sql = WithoutSqlConnection,
		PartialConnection_Tm = 4,
	}

	public enum SqlConnectionState
	{
		NoConnection,
		Normal,
		ReadOnly
	}
}
