using System;

namespace ZalriLio.Neptune.SpecificBase
{
	/// <summary>
	/// The installed copy of this product's extension, or a NotInstalled placeholder.
	/// </summary>
	public interface ILocalExtension
	{
		ExtensionState State { get; }
		Version Version { get; }
		string Name { get; }
		string Author { get; }
		void Uninstall();
	}
}
