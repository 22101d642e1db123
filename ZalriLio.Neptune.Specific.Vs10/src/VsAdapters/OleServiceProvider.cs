using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
    internal class OleServiceProvider : IServiceProvider
    {
        private readonly IServiceProvider m_UnderlyingServiceProvider;
        private readonly IVsAdapter m_Parent;

        public OleServiceProvider(IServiceProvider underlyingServiceProvider, IVsAdapter parent)
        {
            m_UnderlyingServiceProvider = underlyingServiceProvider;
            m_Parent = parent;
        }

        /// <summary>
        /// The underlying HRESULT is returned unchanged, even when the out pointer is replaced with
        /// the wrapper.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            var res = m_UnderlyingServiceProvider.QueryService(ref guidService, ref riid, out ppvObject);

            // The service GUID and every build manager interface version are listed, so a request
            // for any of them returns the intercepting wrapper. A failed query leaves a null pointer,
            // which is handed back as it is.
            if (ppvObject != IntPtr.Zero &&
                (guidService == typeof (SVsSolutionBuildManager).GUID 
                || guidService == typeof (IVsSolutionBuildManager).GUID
                || guidService == typeof (IVsSolutionBuildManager2).GUID
                || guidService == typeof (IVsSolutionBuildManager3).GUID
                || guidService == typeof (IVsSolutionBuildManager4).GUID))
            {
                var underlyingService = Marshal.GetObjectForIUnknown(ppvObject);
                var interceptor = new SolutionBuildManager(underlyingService, m_Parent);
                ppvObject = Marshal.GetIUnknownForObject(interceptor);
            }

            return res;
        }
    }
}
