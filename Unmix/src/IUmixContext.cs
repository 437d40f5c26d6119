using System;
using System.Collections.Generic;

namespace RaldaRix.Unmix
{
	/// <summary>
	/// Progress of one job; Percent is in tenths of a percent (0..1000).
	/// </summary>
	internal interface IUmixProgress : IDisposable
	{
		void OnFileStarted(string sFileName);
		void OnFileFinished(bool lSuccess);

		int Percent { get; set; }
	} // interface IUmixProgress

	/// <summary>
	/// Output of the program (ConsoleContext, ComputerContext, SilentContext) with the options
	/// and the filter of the command line.
	/// </summary>
	internal interface IUmixContext
	{
		string GetOption(string sOptionName);

		void Exception(ExitCode exitCode, Exception innerException, params object[] args);
		void Information(string sLine);

		void WriteFiles(IEnumerable<UmixContextFileItem> files);
		void WriteProperties(KeyValuePair<string, string>[] properties);
		void WriteProducts(UmixContextProductItem[] products);

		IUmixProgress CreateProgress(string sName);

		string[] Filter { get; }
	} // interface IUmixContext
} // namespace RaldaRix.Unmix
