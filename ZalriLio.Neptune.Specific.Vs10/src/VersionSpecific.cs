/*
 * Entry point for this Visual Studio version: each read of ExtensionManager builds a new manager,
 * which fetches the services again, and CreateMadHackz wraps the given component model in a
 * VsAdapter.
 */
using Microsoft.VisualStudio.ComponentModelHost;
using ZalriLio.Neptune.SpecificBase;
using ZalriLio.Neptune.Specific.Vs10.VsAdapters;

namespace ZalriLio.Neptune.Specific.Vs10
{
    public class VersionSpecific : IVersionSpecific
    {
        public IExtensionManager ExtensionManager
        {
            get { return new BookKeeping.ExtensionManager(); }
        }

        public IVsAdapter CreateMadHackz(IComponentModel componentModel)
        {
            return new VsAdapter(componentModel);
        }
    }
}
