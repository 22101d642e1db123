using Microsoft.VisualStudio.ComponentModelHost;

namespace ZalriLio.Neptune.SpecificBase
{
	/// <summary>
	/// The parts that differ between host versions; the package picks one implementation at start.
	/// </summary>
	public interface IVersionSpecific
	{
		IExtensionManager ExtensionManager { get; }

		/// <summary>
		/// Installs the intercepting wrappers into the host's service provider.
		/// </summary>
		IVsAdapter CreateMadHackz(IComponentModel componentModel);
	}
}
