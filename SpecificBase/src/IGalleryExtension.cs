using System;

namespace ZalriLio.Neptune.SpecificBase
{
	/// <summary>
	/// This product's gallery entry, which is downloaded and then installed.
	/// </summary>
	public interface IGalleryExtension
	{
		Version Version { get; }
		void Download();
		void Install();
	}
}
