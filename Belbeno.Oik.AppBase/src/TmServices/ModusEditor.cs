using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using Belbeno.Oik.Utils;


namespace AppBaseNs.TmServices
{
	public static class ModusEditor
	{
		/// <summary>
		/// On .NET 8 code page 1251 exists only after CodePagesEncodingProvider is registered;
		/// otherwise this initializer throws.
		/// </summary>
		public static readonly Encoding ModusEncoding = Encoding.GetEncoding(1251);
		public static readonly string JsonConverter = "Modus2Json";
		public static readonly string ModusEditorRunner = "EditXSDE";


		public static bool IsSafeToCloseApplication => _openProcessesCount == 0;


		public static async Task StartModusProcessAsync(string filename)
		{
			// Raised before the editor starts and lowered in finally, so closing is unsafe while
			// any editor runs, even one that fails.
			_openProcessesCount++;

			string arguments = $@"{filename} <EDITOR_KEY>";

			try
			{
				await Task.Run(() =>
				{
					ProcessUtil.StartAndWaitForExit(ModusEditorRunner, arguments);
				})
				.ConfigureAwait(false);
			}
			finally
			{
				_openProcessesCount--;
			}
		}


		/// <summary>
		/// The converter must write its JSON beside the input, so a/b.xsde gives a/b.json; returns
		/// both texts (the XSDE, then the JSON), and a failed run throws with the converter output.
		/// </summary>
		public static async Task<(string, string)> ConvertXsdeToJson(string xsdeFilename)
		{
			var (success, output) = await Task.Run(() => 
				ProcessUtil.StartAndWaitForExit(JsonConverter, xsdeFilename));

			if (!success)
			{
				Log.Error("Ошибка конвертации XSDE->JSON: {Output}", output);
				throw new BelbenoException(output);
			}

			var json = Path.ChangeExtension(xsdeFilename, ".json");

			var xsde = File.ReadAllText(xsdeFilename, ModusEncoding);

			return (xsde, File.ReadAllText(json, ModusEncoding));
		}


		static int _openProcessesCount = 0;
	}
}
