/*
 * Wraps a managed service provider so that the shell comes back as a VsShell and the solution
 * build manager as a SolutionBuildManager, both tied to the parent VsAdapter; every other request
 * returns the underlying service unchanged.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
    internal class InterceptingServiceProvider : IServiceProvider
    {
        private readonly IServiceProvider m_UnderlyingServiceProvider;
        private readonly VsAdapter m_Parent;

        public InterceptingServiceProvider(IServiceProvider underlyingServiceProvider, VsAdapter parent)
        {
            m_UnderlyingServiceProvider = underlyingServiceProvider;
            m_Parent = parent;
        }

        public object GetService(Type serviceType)
        {
            // The underlying provider is always asked first, because the wrappers need the real
            // service to forward to.
            var underlyingService = m_UnderlyingServiceProvider.GetService(serviceType);

            if (serviceType == typeof (SVsShell))
            {
                return new VsShell((IVsShell)underlyingService, m_Parent);
            }
            // The check compares GUIDs rather than Type objects, so any type that carries the same
            // GUID is also wrapped.
            if (serviceType.GUID == typeof (SVsSolutionBuildManager).GUID)
            {
                return new SolutionBuildManager(underlyingService, m_Parent);
            }

            return underlyingService;
        }
    }
}
