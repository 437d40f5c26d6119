using System;
using System.IO;

namespace RaldaRix.Unmix
{
	/// <summary>
	/// One entry of a source: OpenStream may return null when a not vital file cannot be read;
	/// CheckFinish is asked after the copy whether the stream was read completely.
	/// </summary>
	internal interface ISourceItem
	{
		Stream OpenStream();
		bool CheckFinish(Stream src);

		string Id { get; }
		long Size { get; }
		DateTime Stamp { get; }
	} // interface ISourceItem
} // namespace RaldaRix.Unmix
