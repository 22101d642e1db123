/*
 * Hands out the version-specific pieces: a new ExtensionManager, which resolves its services
 * again, on every property read, and a VsAdapter built from the given component model.
 */
using Microsoft.VisualStudio.ComponentModelHost;
using ZalriLio.Neptune.Specific.Vs10.BookKeeping;
using Microsoft.VisualStudio.Shell.Interop;
using ZalriLio.Neptune.Specific.Vs10.VsAdapters;
using ZalriLio.Neptune.SpecificBase;

namespace ZalriLio.Neptune.Specific.Vs12
{
	public class VersionSpecific : IVersionSpecific
	{
		public IExtensionManager ExtensionManager
		{
			get { return new ExtensionManager(); }
		}

		public IVsAdapter CreateMadHackz(IComponentModel componentModel)
		{
			return new VsAdapter(componentModel);
		}
	}
}
