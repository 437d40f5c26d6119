/*
 * Wraps one script entry of an archive as a line-oriented scanner buffer. The constructor opens a
 * text reader over the entry and derives a version from its file name. InternalRead hands out
 * characters one at a time and raises the end flag, and each character read advances the owning
 * task's CurrentPosition. Script files sort by version.
 */
using System;
using System.IO;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Core;
using RaldaRix.Core.Compile;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;

namespace RaldaRix.Admin
{
	#region -- class ScriptFile ---------------------------------------------------------

	internal class ScriptFile : ScannerBuffer, IComparable<ScriptFile>
	{
		public ScriptFile(ModulTask owner, ArchiveItem file)
			: base(ScannerBufferFlag.Line, 1, 0L, file.ID)
		{
			this.owner = owner;

			this.length = (int)file.SizeUnpacked;
			this.tr = new StreamReader(src = file.OpenRead(), System.Text.Encoding.Unicode, true, 1024 * 1024);

			string sName = Path.GetFileNameWithoutExtension(file.ID);

			// Name "all" maps to version 0 and "unins" to -1, so sorting puts unins before all
			// before numbered scripts; any other non-numeric name throws.
			if (sName == "all")
				this.version = 0;
			else if (sName == "unins")
				this.version = -1;
			else
			{
				if (!Int32.TryParse(sName, out version))
					throw new InternalException("Script hat ungültige Version.");
			}
		} // ctor

		protected override void Dispose(bool lDisposing)
		{
			base.Dispose(lDisposing);

			if (lDisposing)
			{
				Procs.FreeAndNil(ref tr);
				Procs.FreeAndNil(ref src);
			}
		} // proc Dispose
		public int CompareTo(ScriptFile other)
		{
			return version.CompareTo(other.version);
		} // func ICompare<ScriptFile>.CompareTo

		protected override char InternalRead()
		{
			int c = tr.Read();
			if (c == -1)
			{
				lEof = true;
				return '\0';
			}
			else
			{
				// Counts 2 per character, the width of one UTF-16 code unit.
				owner.CurrentPosition += 2;
				return (char)c;
			}
		} // func InternalRead

		public override bool Eof { get { return lEof; } }
		public int Version { get { return version; } }
		public int Length { get { return length; } }

		private ModulTask owner;
		private bool lEof;
		private int length;

		private Stream src;
		private TextReader tr;
		private int version;
	} // class ScriptFile

	#endregion
}
