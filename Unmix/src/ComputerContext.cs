/*
 * Reports unpacking output on standard output as one tagged line per event, for another program to
 * parse rather than a person to read. Information, errors, file listings, properties and products
 * each get their own prefix. The nested Progress object reports the start and end of each file and
 * the percent. Only one Progress can be open at a time: CreateProgress stores it in current, and
 * its Dispose clears that field again, so it must be disposed before the next one is created.
 */
using System;
using System.Collections.Generic;

namespace RaldaRix.Unmix
{
	internal class ComputerContext : ContextBase
	{
		private class Progress : IUmixProgress, IDisposable
		{
			#region -- Member ---------------------------------------------------------------

			private ComputerContext owner;

			#endregion

			public Progress(ComputerContext owner, string sName)
			{
				this.owner = owner;
				Console.WriteLine("P>" + sName);
			} // ctor

			#region -- IUmixProgress Member -------------------------------------------------
			public void Dispose()
			{
				owner.current = null;
			} // proc Dispose

			public void OnFileStarted(string sFileName)
			{
				Console.WriteLine("S>" + sFileName);
			} // proc OnFileStarted

			public void OnFileFinished(bool lSuccess)
			{
				Console.WriteLine("F>" + (lSuccess ? "T" : "F"));
			} // proc OnFileFinished

			/// <summary>
			/// Percent is written only when the value changes, so assigning the same number again
			/// produces no output.
			/// </summary>
			private int iPercent = 0;

			public int Percent
			{
				get
				{
					return iPercent;
				}
				set
				{
					if (iPercent != value)
					{
						iPercent = value;
						Console.WriteLine("%>{0}", iPercent);
					}
				}
			} // prop Percent

			#endregion
		}

		private Progress current = null;

		public ComputerContext(ContextBase copy)
			: base(copy)
		{
		} // ctor


		public override void Information(string sLine)
		{
			Console.WriteLine("I>" + sLine);
		} // proc Information

		/// <summary>
		/// The message is written first because base.Exception ends the process with the exit code,
		/// so nothing after that call runs.
		/// </summary>
		public override void Exception(ExitCode exitCode, Exception innerException, params object[] args)
		{
			string sMessage = ExitCodeException.GetErrorMessage(exitCode);
			if (args.Length > 0)
				sMessage = String.Format(sMessage, args);

			Console.WriteLine("E>" + sMessage);

			base.Exception(exitCode, innerException, args);
		} // proc Exception

		public override void WriteFiles(IEnumerable<UmixContextFileItem> files)
		{
			foreach (UmixContextFileItem item in files)
				Console.WriteLine("L>\"{0}\";{1};{2:G}",
					item.Id,
					Program.FormatFileSize(item.Size),
					item.Stamp);
		} // proc WriteFiles

		public override void WriteProperties(KeyValuePair<string, string>[] properties)
		{
			// Newlines in a value become the two characters \n and carriage returns are dropped,
			// so each property stays on a single output line.
			foreach (KeyValuePair<string, string> item in properties)
				Console.WriteLine("X>{0}={1}", item.Key, (item.Value ?? String.Empty).Replace("\n", "\\n").Replace("\r", ""));
		} // proc WriteProperties

		public override void WriteProducts(UmixContextProductItem[] products)
		{
			// Fields are joined with the \x1 control character rather than a printable separator,
			// so ordinary punctuation inside a name or license does not split a field.
			foreach (UmixContextProductItem item in products)
				Console.WriteLine("Y>{0}\x1{1}\x1{2}\x1{3}\x1{4}\x1{5}",
					item.ProductId.ToString("D"),
					item.Name,
					item.Hidden ? "1" : "0",
					item.License,
					item.Version,
					item.ScriptVersion);
		} // proc WriteProducts

		public override IUmixProgress CreateProgress(string sName)
		{
			if (current == null)
				return current = new Progress(this, sName);
			else
				throw new InvalidOperationException(); // void nesting
		} // proc CreateProgress
	} // class ComputerContext
} // namespace RaldaRix.Unmix
