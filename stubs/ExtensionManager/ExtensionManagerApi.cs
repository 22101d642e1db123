// Stand-in for the API of the host's extension manager (Visual Studio's, not served on any
// package registry): the types and members that this product's ExtensionManager classes call.
// Types only; the host implements them, and nothing here does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.VisualStudio.ExtensionManager
{
	/// <summary>
	/// Service type of the extension manager.
	/// </summary>
	public interface SVsExtensionManager
	{
	}

	/// <summary>
	/// Service type of the online extension repository.
	/// </summary>
	public interface SVsExtensionRepository
	{
	}

	public interface IVsExtensionManager
	{
		IEnumerable<IInstalledExtension> GetInstalledExtensions();
		void Install(IInstallableExtension installable, bool perMachine);
		void Uninstall(IInstalledExtension installed);
	}

	public interface IVsExtensionRepository
	{
		IQueryable<T> CreateQuery<T>(bool includeTypeInQuery, bool includeSkuInQuery);
		IInstallableExtension Download(VSGalleryEntry entry);
	}

	public interface IExtensionHeader
	{
		string Identifier { get; }
		Version Version { get; }
		string Name { get; }
		string Author { get; }
	}

	public interface IExtension
	{
		IExtensionHeader Header { get; }
	}

	public interface IInstallableExtension : IExtension
	{
	}

	public interface IInstalledExtension : IExtension
	{
		EnabledState State { get; }
		bool InstalledPerMachine { get; }
		string InstallPath { get; }
	}

	public enum EnabledState
	{
		Enabled,
		Disabled,
		PendingEnable,
		PendingDisable
	}

	/// <summary>
	/// An entry of the online gallery.
	/// </summary>
	public class VSGalleryEntry
	{
		public string VsixID { get; set; }
		public Version NonNullVsixVersion { get; set; }
	}
}
