using System;
using System.Data;
using System.Runtime.CompilerServices;

using Npgsql;
using Serilog.Events;

using AppBaseNs.Interfaces;
using AppBaseNs.Threads;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Helpers;

namespace AppBaseNs.TmServices
{
	// В С Е   В Р Е М Я -----------------------------------------------------

	// Этот класс должен быть строго однопоточным!!!


	public class ConnectionKeeper : ThreadLoopRunner
	{
		private readonly ServerService _serverService;


		public ConnectionKeeper(ServerService serverService) :
			base(serverService.Infr, "connectionKeeper", 500, 500)
		{
			_serverService = serverService;
		}


		//--- Методы ---------------------------------------------------------

		protected override void OnStartBegin()
		{
			// Stays uint.MaxValue until GetReconnectCount first returns, so a failure in the first
			// iteration reports this value.
			_reconnectCount = uint.MaxValue;
			_isInRecovery = false;
		}


		public void ForceValidation()
		{
			_orderValidation = true;
		}


		protected override void ProceedException(Exception exception)
		{
			if (JoLog.TestWrite(LogEventLevel.Information, 3, 1))
			{
				JoLog.Write(LogEventLevel.Error, exception, "ConnectionKeeper");

				var oException = exception as OikException;
				if (oException != null)
					JoLog.Write(LogEventLevel.Information, 3, 1, () => $"OikException.ErrorCode: {oException.ErrorCode}");
			}

			// Without AllowLimpConnection any failure reports NoConnection. With it, an SqlError
			// code gives PartialConnection_Sql and anything else, including an exception that is
			// not OikException, gives PartialConnection_Tm.
			var connectionState = OikConnectionState.NoConnection;
			if (ServerService.AllowLimpConnection)
			{
				var errorCode = OikErrorCode.Unknown;

				var oException = exception as OikException;
				if (oException != null)
					errorCode = oException.ErrorCode;

				connectionState = errorCode == OikErrorCode.SqlError ?
					OikConnectionState.PartialConnection_Sql : OikConnectionState.PartialConnection_Tm;
			}

			_serverService.UpdateConnectionState(connectionState, _reconnectCount, _isInRecovery);

			if (StopRequested) return;
			// The delay is cut into SleepStepInMilliseconds slices so a stop request ends the wait
			// early; with a step of 500 and a delay of 5000 there are ten slices. Integer division
			// drops any remainder.
			CoreUtils.SplittedSleep(SleepStepInMilliseconds, _serverService.GetDelay() / SleepStepInMilliseconds, () => StopRequested);
		}


		protected override void SleepAfterJob()
		{
			if (StopRequested) return;
			// Unlike the wait after an error, ForceValidation also ends this wait early.
			CoreUtils.SplittedSleep(SleepStepInMilliseconds, _serverService.GetDelay() / SleepStepInMilliseconds, () => StopRequested || _orderValidation);
		}


		//--- Данные ---------------------------------------------------------

		public int IterationNum { get; private set; }
		public DateTime IterationDt { get; private set; }
		public string WorkPoint { get; private set; }


		// С И Н Х Р О Н И З И Р У Е М Ы Е   Д А Н Н Ы Е -------------------

		private readonly object _infoSynchronizer = new object();


		// П Е Р С П Е К Т И В Н Ы Е   Д А Н Н Ы Е --------------------------
		// Это данные которые может читать и писать сам поток, а также читать другие только НЕ напрямую: через сервер с блокировкой.

		private bool _orderValidation;
		private uint _reconnectCount;
		private bool _isInRecovery;

		private bool _inJob;


		// П Р О М Е Ж У Т О Ч Н Ы Е   Д А Н Н Ы Е --------------------------
		// Это данные которые существуют только на время циклов и этапов. Они вычисляются внутри итераций.

		uint _fullJobCountdown;


		// Ф У Н К Ц И И ---------------------------------------------------------

		protected override void DoJob()
		{
			// ЭТАП 0. Начало итерации.
			lock (_infoSynchronizer)
			{
				// Start time and flag change under the same lock so IsPended never sees one
				// without the other.
				IterationDt = DateTime.Now;
				_inJob = true;
			}

			try
			{
				MainIteration();
			}
			finally
			{
				// Cleared in finally so a failed iteration is not later reported as stalled.
				lock (_infoSynchronizer)
				{
					_inJob = false;
				}
			}
		}


		void MainIteration()
		{
			// Any state other than FullConnection forces the full check on this iteration.
			if (_serverService.ConnectionState != OikConnectionState.FullConnection)
				_fullJobCountdown = 0;


			// Server time is refreshed on every iteration, skipped ones included; a null result
			// throws and goes through ProceedException.
			var systemTime = Tms.GetSystemTime(Infr.TmCid);
			if (!systemTime.HasValue) throw new Exception("Tms.GetSystemTime() == null");

			_serverService.UpdateServerTime(systemTime.Value);


			// After a full check the countdown is 4, so the next four iterations only refresh the
			// time and the fifth checks again; ForceValidation overrides the countdown.
			if (!_orderValidation && _fullJobCountdown > 0)
			{
				_fullJobCountdown--;
				return;
			}


			// WorkPoint names the last step reached, so a stalled iteration shows where it
			// stopped.
			WorkPoint = "1-beg";
			_reconnectCount = Tms.GetReconnectCount(Infr.TmCid);
			WorkPoint = "1-end";

			// Reset before querying so a failed query never reports the previous recovery flag.
			_isInRecovery = false;

			using (var sqlConnection = Infr.CreateOikSqlConnection())
			{
				WorkPoint = "2";

				sqlConnection.Label = "ConnectionKeeper";
				sqlConnection.IsPrintNotification = false;
				sqlConnection.IsPrintNotice = false;

				int stage = 0;
				try
				{
					WorkPoint = "3-beg";
					sqlConnection.Open();
					WorkPoint = "3-end";

					stage++;
					using (var command = sqlConnection.CreateCommand())
					{
						stage++;


						// П Р О В Е Р К А   Р Е П Л И К И
						if (JoFeature.SupportSqlMode.IsEnabled)
						{
							command.CommandText = "SELECT pg_is_in_recovery()";
							using (var reader = command.ExecuteReader(CommandBehavior.Default))
							{
								WorkPoint = "4";

								stage++;
								if (!reader.Read())
									throw new BelbenoException("ConnectionKeeper: ERROR: pg_is_in_recovery");

								_isInRecovery = reader.GetBoolean(0);
							}
						}
						else
						{
							// П Р О В Е Р К А   С О Е Д И Н Е Н И Я
							command.CommandText = "SELECT CURRENT_TIMESTAMP";
							using (var reader = command.ExecuteReader(CommandBehavior.Default))
							{
								WorkPoint = "4";

								stage++;
								if (!reader.Read())
									throw new BelbenoException("ConnectionKeeper: ERROR: NO SQL TIME!!");


								WorkPoint = "5";

								WorkPoint = "6";
							}
						}
					}
				}
				catch (Exception exception)
				{
					// Every failure while opening or querying becomes SqlError, which
					// ProceedException maps to PartialConnection_Sql.
					throw new OikException(OikErrorCode.SqlError, exception);
				}
			}

			// Cleared only after success, so a forced validation that fails is repeated on the
			// next iteration.
			_orderValidation = false;

			_serverService.UpdateConnectionState(OikConnectionState.FullConnection, _reconnectCount, _isInRecovery);
			_fullJobCountdown = SkipFullJobCount;
		}

		private const int SkipFullJobCount = 4;


		/// <summary>
		/// True only while an iteration is running and it began more than the given seconds ago;
		/// the gap between iterations never counts.
		/// </summary>
		internal bool IsPended(int seconds = 30)
		{
			lock (_infoSynchronizer)
			{
				if (!_inJob) return false;
				return DateTime.Now.Subtract(IterationDt).TotalSeconds > seconds;
			}
		}
	}
}
