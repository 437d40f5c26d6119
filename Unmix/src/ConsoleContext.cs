/*
 * Writes unpacking output to an interactive console with colors, fixed column layouts and a live
 * progress line. The nested Progress reserves one console row. It rewrites the left part of that
 * row with the task name or the current file, and its rightmost seven columns with a percent or a
 * result mark. After each write it restores the cursor and color, so other output continues where
 * it was. Progress writes and Information share a lock on the ConsoleContext, which keeps their
 * cursor moves from interleaving. CreateProgress allows one Progress at a time, and that
 * Progress's Dispose shows the final percent and clears current.
 */
using System;
using System.Collections.Generic;
using RaldaRix.Unmix.Properties;

namespace RaldaRix.Unmix
{
	internal class ConsoleContext : ContextBase
	{
		#region -- class Progress -------------------------------------------------------

		private class Progress : IUmixProgress, IDisposable
		{
			private ConsoleContext owner;
			private string sName;
			private string sCurrentFile;
			private int iPercent;

			/// <summary>
			/// Row reserved for this display; the width is the console window width captured when
			/// the row was reserved.
			/// </summary>
			private int iProgressLine;
			private int iProgressWidth;

			public Progress(ConsoleContext owner, string sName)
			{
				this.owner = owner;
				this.sName = String.IsNullOrEmpty(sName) ? String.Empty : sName;

				ResetProgress();
			}

			public void Dispose()
			{
				// Percent is kept in tenths, so 1000 displays as 100.0% before the display is
				// released.
				iPercent = 1000;
				UpdateProgressPercent();
				owner.current = null;
			} // proc Dispose

			private void ResetProgress()
			{
				lock (owner)
				{
					// On the last buffer row, writing a newline scrolls the buffer up one row, so
					// the row just above the bottom becomes the reserved line. Otherwise the
					// current row is reserved and the cursor moves below it.
					if (Console.BufferHeight <= Console.CursorTop + 1)
					{
						iProgressLine = Console.BufferHeight - 2;
						Console.CursorTop = Console.BufferHeight - 1;
						Console.WriteLine();
					}
					else
					{
						iProgressLine = Console.CursorTop;
						Console.WriteLine();
					}
					iProgressWidth = Console.WindowWidth;
					UpdateProgressText();
					UpdateProgressPercent();
				}
			} // proc ResetProgress

			/// <summary>
			/// Runs the writer at the given column of the reserved row, then restores the cursor
			/// position and foreground color even if the writer throws.
			/// </summary>
			private void WriteText(int iLeft, Action writeText)
			{
				lock (owner)
				{
					// save cursor
					int iCol = Console.CursorLeft;
					int iRow = Console.CursorTop;
					ConsoleColor color = Console.ForegroundColor;
					try
					{
						Console.SetCursorPosition(iLeft, iProgressLine);
						writeText();
					}
					finally
					{
						// restore cursor
						Console.SetCursorPosition(iCol, iRow);
						Console.ForegroundColor = color;
					}
				} // lock owner
			} // proc WriteText

			private void UpdateProgressText()
			{
				// The last seven columns belong to the percent. For example, an 80-column window
				// leaves 73 columns for text: a name is cut to 72 characters and then padded with
				// spaces to 73, so longer earlier text is overwritten.
				int iMyWidth = iProgressWidth - 7;

				string sStatus;
				ConsoleColor color;

				if (String.IsNullOrEmpty(sCurrentFile))
				{
					if (sName.Length > iMyWidth - 1)
						sStatus = sName.Substring(0, iMyWidth - 1);
					else
						sStatus = sName;

					color = ConsoleColor.DarkGray;
				}
				else
				{
					sStatus = Program.TrimId(sCurrentFile, iMyWidth - 1);
					color = ConsoleColor.Gray;
				}

				sStatus += new string(' ', iMyWidth - sStatus.Length);

				WriteText(0, () =>
				{
					Console.ForegroundColor = color;
					Console.Write(sStatus);
				});
			} // proc UpdateProgress

			private void UpdateProgressPercent()
			{
				WriteText(iProgressWidth - 7, () =>
				{
					Console.ForegroundColor = ConsoleColor.Gray;
					// Tenths are divided by 10 as a decimal, so 455 prints as " 45.5% ", exactly
					// the seven reserved columns.
					Console.Write("{0,5:N1}% ", ((decimal)iPercent) / 10);
				});
			} // proc UpdateProgress

			#region -- IUmixProgress Member -------------------------------------------

			void IUmixProgress.OnFileStarted(string sFileName)
			{
				sCurrentFile = sFileName;
				UpdateProgressText();
			} // proc IUmixProgress.OnFileStarted

			void IUmixProgress.OnFileFinished(bool lSuccess)
			{
				// "[ OK ] " and "[FAIL] " are both seven characters, so the mark replaces the
				// percent on the finished file's line.
				WriteText(iProgressWidth - 7, () =>
				{
					Console.ForegroundColor = ConsoleColor.Gray;
					Console.Write("[");
					if (lSuccess)
					{
						Console.ForegroundColor = ConsoleColor.DarkGreen;
						Console.Write(" OK ");
					}
					else
					{
						Console.ForegroundColor = ConsoleColor.DarkRed;
						Console.Write("FAIL");
					}
					Console.ForegroundColor = ConsoleColor.Gray;
					Console.Write("] ");
				});

				sCurrentFile = null;
				// A fresh row is reserved for the next file, leaving the finished line and its
				// mark in the console history.
				ResetProgress();
			} // proc IUmixProgress.OnFileFinished

			int IUmixProgress.Percent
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
						UpdateProgressPercent();
					}
				}
			} // prop IUmixProgress.Percent

			#endregion
		} // class Progress

		#endregion

		private static readonly string sSpaces = new string(' ', 20);

		private Progress current = null;

		public ConsoleContext()
		{
		} // ctor

		public override void  Exception(ExitCode exitCode, Exception innerException, params object[] args)
		{
			// Starts on a clean line if the cursor is mid-line, then leaves a blank line before
			// the red message.
			if (Console.CursorLeft > 0)
				Console.WriteLine();
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.Red;

			// Write MSG/Help
			Console.WriteLine(String.Format(ExitCodeException.GetErrorMessage(exitCode), args));

			// InnerException
			if (innerException != null)
				Console.WriteLine(innerException.StackTrace);

			// Exit
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.WriteLine();
			
			// Called last because the base implementation ends the process.
			base.Exception(exitCode, innerException, args);
		} // proc Exception

		public override void  Information(string sLine)
		{
			// Takes the same lock as the Progress writes, so a line is not printed while the
			// progress row is being redrawn with the cursor moved.
			lock(this)
				Console.WriteLine(sLine);
		} // proc Information

		public override void WriteFiles(IEnumerable<UmixContextFileItem> files)
		{
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine(Resources.rsOuputContent);
			Console.ForegroundColor = ConsoleColor.Gray;

			// Ids are trimmed to 39 characters inside a 48-wide left-aligned column, followed by
			// the size right-aligned in 8 columns.
			foreach (UmixContextFileItem item in files)
				Console.WriteLine("  {0,-48} {1,8} {2:G}",
					Program.TrimId(item.Id, 39),
					Program.FormatFileSize(item.Size),
					item.Stamp);
			Console.WriteLine();
		} // proc WriteFiles

		public override void WriteProperties(KeyValuePair<string, string>[] properties)
		{
			Console.ForegroundColor = ConsoleColor.White;

			Console.WriteLine();
			Console.WriteLine(Resources.rsOutputProperties);

			Console.ForegroundColor = ConsoleColor.Gray;

			foreach (KeyValuePair<string, string> item in properties)
			{
				string sName = item.Key;
				string sValue = item.Value;

				if (sValue != null)
					sValue = sValue.Replace("\t", "    ");

				// Environment.NewLine comes first among the separators so that, where it is \r\n,
				// the pair splits once instead of leaving an empty piece. A null or empty value
				// gives no lines and prints <null>.
				string[] sValueLines = String.IsNullOrEmpty(sValue) ? null : sValue.Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.None);

				// Names over 16 characters keep their first 13 and gain "...", filling the 16-wide
				// column exactly.
				if (sName.Length > 16)
					sName = sName.Substring(0, 13) + "...";
				Console.Write("  {0,-16}: ", sName);

				if (sValueLines == null || sValueLines.Length == 0)
					Console.WriteLine("<null>");
				else
				{
					bool lWriteResult = true;
					foreach (string sLine in sValueLines)
					{
						// Each source line is printed in chunks of at most 59 characters; for
						// example, 130 characters print as 59, 59 and 12. An empty line still
						// prints once, because the loop body runs before its test.
						int iIndex = 0;

						do
						{
							string sMyLine;
							if (sLine.Length - iIndex > 59)
								sMyLine = sLine.Substring(iIndex, 59);
							else
								sMyLine = sLine.Substring(iIndex);

							// Only the very first chunk follows the name label. Later chunks are
							// indented by sSpaces, whose 20 spaces match the two-space margin, the
							// 16-wide name and ": ".
							if (lWriteResult)
							{
								Console.WriteLine(sMyLine);
								lWriteResult = false;
							}
							else
								Console.WriteLine(sSpaces + sMyLine);

							iIndex += sMyLine.Length;
						} while (iIndex < sLine.Length);
					}
				}
			}
		} // proc WriteProperties

		public override void WriteProducts(UmixContextProductItem[] products)
		{
			// The header and rows appear only when there are products, but the closing blank line
			// is always written.
			if (products.Length > 0)
			{
				Console.ForegroundColor = ConsoleColor.White;
				Console.WriteLine();
				Console.WriteLine(Resources.rsOutputProducts);

				foreach (UmixContextProductItem item in products)
				{
					Console.ForegroundColor = item.Hidden ? ConsoleColor.DarkGray : ConsoleColor.Gray;

					string sName = item.Name;
					if (sName.Length > 16)
						sName = sName.Substring(0, 13) + "...";
					Console.WriteLine("  {0,-16} {1,14} {2,8} {3}",
						sName,
						item.Version,
						item.ScriptVersion,
						item.ProductId.ToString("D"));
				}
				Console.ForegroundColor = ConsoleColor.Gray;
			}
			Console.WriteLine();
		} // proc WriteProducts

		public override IUmixProgress CreateProgress(string sName)
		{
			if (current == null)
				return current = new Progress(this, sName);
			else
				throw new InvalidOperationException(); // void nesting
		} // proc CreateProgress
	} // class ConsoleContext
} // namespace RaldaRix.Unmix
