/*
 * Connects the unpacking code to an output context. UmixContextFileItem and UmixContextProductItem
 * are read-only views handed to the Write methods. Context wraps an IUmixContext that may be null,
 * and in that case turns each call into a no-op or a fallback. ContextProgress does the same for
 * progress and limits how often percent updates reach the wrapped progress. ContextBase is the
 * default IUmixContext: it stores options and the filter, writes nothing, and ends the process on
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaldaRix.Unmix
{
	public class UmixContextFileItem
	{
		private ISourceItem item;

		internal UmixContextFileItem(ISourceItem item)
		{
			this.item = item;
		}

		/// <summary>
		/// Values are read from the wrapped item on every access rather than stored.
		/// </summary>
		public string Id { get { return item.Id; } }
		public long Size { get { return item.Size; } }
		public DateTime Stamp { get { return item.Stamp; } }
	} // class UmixContextFileItem

	public class UmixContextProductItem
	{
		private Guid productId;
		private string sName;
		private bool lHidden;
		private string sLicense;
		private Version version;
		private int iScriptVersion;

		internal UmixContextProductItem(Guid productId, string sName, bool lHidden, string sLicense, Version version, int iScriptVersion)
		{
			this.productId = productId;
			this.sName = sName;
			this.lHidden = lHidden;
			this.sLicense = sLicense;
			this.version = version;
			this.iScriptVersion = iScriptVersion;
		} // ctor

		public Guid ProductId { get { return productId; } }
		public string Name { get { return sName; } }
		public bool Hidden { get { return lHidden; } }
		public string License { get { return sLicense; } }
		public Version Version { get { return version; } }
		public int ScriptVersion { get { return iScriptVersion; } }
	} // class UmixContextProductItem

	internal class ContextProgress : IUmixProgress, IDisposable
	{
		private IUmixProgress progress;
		private int iLastPercent = -1;
		private int iLastUpdate = 0;

		internal ContextProgress(IUmixProgress progress)
		{
			this.progress = progress;
		} // ctor

		public void Dispose()
		{
			if (progress != null)
				progress.Dispose();
		} // proc Dispose

		public void OnFileStarted(string sFileName)
		{
			if (progress != null)
				progress.OnFileStarted(sFileName);
		} // proc OnFileStarted

		public void OnFileFinished(bool lSuccess)
		{
			if (progress != null)
				progress.OnFileFinished(lSuccess);
		} // proc OnFileFinished

		public int Percent
		{
			get
			{
				return progress == null ? 0 : progress.Percent;
			}
			set
			{
				if (progress != null)
				{
					// Percent runs from 0 to 1000 in tenths; for example, 1200 becomes 1000 and -5
					// becomes 0.
					if (value > 1000)
						value = 1000;
					else if (value < 0)
						value = 0;

					// A value is passed on only when it differs from the last one sent and more
					// than 500 ms of TickCount have passed since the last send. Values arriving in
					// between are not forwarded.
					if (value != iLastPercent && Math.Abs(iLastUpdate - Environment.TickCount) > 500) // Alle 500 ms updaten
					{
						progress.Percent = iLastPercent = value;
						iLastUpdate = Environment.TickCount;
					}
				}
			}
		} // prop Percent
	} // class ContextProgress

	internal class Context
	{
		private IUmixContext ctx;

		public Context(IUmixContext ctx)
		{
			this.ctx = ctx;
		} // ctor

		public string GetOption(string sOptionName)
		{
			return ctx == null ? null : ctx.GetOption(sOptionName);
		} // func GetOption

		public T GetOption<T>(string sOptionName, T def)
		{
			string sValue = GetOption(sOptionName);
			if (sValue == null)
				return def;

			// Conversion uses the type's TypeConverter with the invariant culture. For an int
			// option, "42" gives 42, while "abc" or any other failing conversion returns def.
			TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));
			try
			{
				return (T)conv.ConvertFromInvariantString(sValue);
			}
			catch
			{
				return def;
			}
		} // func GetOption

		public void Exception(ExitCode exitCode, Exception innerException, params object[] args)
		{
			// With no context, the error surfaces as an ExitCodeException. With a context, the
			// context decides what happens, and ContextBase ends the process.
			if (ctx != null)
				ctx.Exception(exitCode, innerException, args);
			else
				throw new ExitCodeException(exitCode, innerException);
		} // proc Exception

		public void Information(string sLine, params object[] args)
		{
			if (ctx == null)
				return;

			if (args.Length > 0)
				sLine = String.Format(sLine, args);

			// Line breaks are flattened so that each call yields one line; for example, "a\r\nb"
			// becomes "a b".
			ctx.Information(sLine.Replace('\n', ' ').Replace("\r", ""));
		} // proc Information

		public void WriteFiles(IEnumerable<UmixContextFileItem> files)
		{
			if (ctx == null)
				return;

			ctx.WriteFiles(files);
		} // proc WriteFiles

		public void WriteProperties(KeyValuePair<string, string>[] properties)
		{
			if (ctx == null)
				return;

			ctx.WriteProperties(properties);
		} // proc WriteProperties

		public void WriteProducts(UmixContextProductItem[] products)
		{
			if (ctx == null)
				return;

			ctx.WriteProducts(products);
		} // proc WriteProducts

		public ContextProgress CreateProgress(string sName)
		{
			if (ctx == null)
				return new ContextProgress(null);

			// A context that throws NotImplementedException, or no context at all, yields a
			// wrapper around null, so callers always get an object they can update and dispose.
			try
			{
				return new ContextProgress(ctx.CreateProgress(sName));
			}
			catch (NotImplementedException)
			{
				return new ContextProgress(null);
			}
		}

		public string[] Filter
		{
			get { return ctx == null ? null : ctx.Filter; }
		} // prop Filter
	} // class Context

	internal class ContextBase : IUmixContext
	{
		private Dictionary<string, string> options = null;
		private string[] filter = null;

		public ContextBase()
		{
		} // ctor

		public ContextBase(ContextBase copy)
		{
			// Options are copied into a new dictionary, so later SetOption calls on either context
			// do not affect the other. The filter array reference is shared.
			if (copy.options != null)
			{
				options = new Dictionary<string, string>(Program.IgnoreCaseEqualityComparer);
				foreach (KeyValuePair<string, string> p in copy.options)
					options.Add(p.Key, p.Value);
			}

			filter = copy.filter;
		} // ctor

		public void SetOption(string sOptionName, string sValue)
		{
			if (options == null)
				options = new Dictionary<string, string>(Program.IgnoreCaseEqualityComparer);

			// Setting a name that already exists overwrites its value.
			options[sOptionName] = sValue;
		} // func SetOption
		
		public string GetOption(string sOptionName)
		{
			string sOptionValue;
			
			if (options != null && options.TryGetValue(sOptionName, out sOptionValue))
				return sOptionValue;
			else
				return null;
		} // func GetOption

		public virtual void Exception(ExitCode exitCode, Exception innerException, params object[] args)
		{
			// Overrides write their message first and call this last, because Environment.Exit
			// ends the process with the exit code as its status.
			Environment.Exit((int)exitCode);
		} // proc Exception

		public virtual void Information(string sLine)
		{
		} // proc Information

		public virtual void WriteFiles(IEnumerable<UmixContextFileItem> files)
		{
		} // proc WriteFiles

		public virtual void WriteProperties(KeyValuePair<string, string>[] properties)
		{
		} // proc WriteProperties

		public virtual void WriteProducts(UmixContextProductItem[] products)
		{
		} // proc WriteProducts

		public virtual IUmixProgress CreateProgress(string sName)
		{
			return null;
		} // func CreateProgress

		public string[] Filter
		{
			get { return filter; }
			set { filter = value; }
		} // prop Filter
	} // class ContextBase
} // namespace RaldaRix.Unmix
