/*
 * Wraps Visual Studio service providers so that requests for the shell and the solution build
 * manager return wrapping objects tied to a VsAdapter, while other services pass through
 * untouched. InterceptingServiceProvider handles managed GetService calls; VsShell forwards calls
 * to the real shell except LoadPackage, which reaches into each loaded package's private provider
 * and swaps its inner COM provider for an OleServiceProvider. That OleServiceProvider then wraps
 * build-manager results from QueryService in a SolutionBuildManager, so packages loaded through
 * the wrapped shell get the wrapped build manager too.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
    internal class InterceptingServiceProvider : IServiceProvider
    {
        readonly IServiceProvider m_UnderlyingServiceProvider;
        readonly VsAdapter m_Parent;

        public InterceptingServiceProvider(IServiceProvider underlyingServiceProvider, VsAdapter parent)
        {
            m_UnderlyingServiceProvider = underlyingServiceProvider;
            m_Parent = parent;
        }

        /// <summary>
        /// The real service is fetched first, so the wrappers receive the underlying object and
        /// unrecognised types are returned as they are.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service = m_UnderlyingServiceProvider.GetService(serviceType);
            // Matched by exact Type here, whereas the build manager below is matched by GUID, so
            // any type carrying that service GUID is caught.
            if (serviceType == typeof(SVsShell))
            {
                // The cast expects an IVsShell; a null result is wrapped as null, and an object of
                // another type throws InvalidCastException.
                return new VsShell((IVsShell)service, m_Parent);
            }

            if (serviceType.GUID == typeof(SVsSolutionBuildManager).GUID)
            {
                return new SolutionBuildManager(service, m_Parent);
            }
            return service;
        }
    }

    class OleServiceProvider : IOleServiceProvider
    {
        readonly IOleServiceProvider m_UnderlyingServiceProvider;
        readonly IVsAdapter m_Parent;

        public OleServiceProvider(IOleServiceProvider underlyingServiceProvider, IVsAdapter parent)
        {
            m_UnderlyingServiceProvider = underlyingServiceProvider;
            m_Parent = parent;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            // The underlying HRESULT is returned unchanged even when the pointer below is
            // replaced.
            int ret = m_UnderlyingServiceProvider.QueryService(ref guidService, ref riid, out ppvObject);
            // The service GUID and each build-manager interface GUID are listed, so a request for
            // any of them gets the wrapper. A failed query leaves a null pointer, which is handed
            // back as it is.
            if (ppvObject != IntPtr.Zero && (
                guidService == typeof(SVsSolutionBuildManager).GUID ||
                guidService == typeof(IVsSolutionBuildManager).GUID ||
                guidService == typeof(IVsSolutionBuildManager2).GUID ||
                guidService == typeof(IVsSolutionBuildManager3).GUID ||
                guidService == typeof(IVsSolutionBuildManager5).GUID ||
                guidService == typeof(IVsSolutionBuildManager4).GUID
                ))
            {
                //this is our best chance / last chance to
                //get the build manager, override it 
                object underlyingService = Marshal.GetObjectForIUnknown(ppvObject);
                var interceptor = new SolutionBuildManager(underlyingService, m_Parent);
                // The caller receives a COM pointer to the managed wrapper in place of the
                // original interface pointer.
                ppvObject = Marshal.GetIUnknownForObject(interceptor);
            }
            return ret;
        }
    }

    class VsShell : IVsShell
    {
        readonly IVsShell m_UnderlyingShell;
        readonly IVsAdapter m_Parent;

        public VsShell(IVsShell underlyingShell, IVsAdapter parent)
        {
            m_UnderlyingShell = underlyingShell;
            m_Parent = parent;
        }

        /// <summary>
        /// Except for LoadPackage, every member forwards to the real shell without change.
        /// </summary>
        public int GetPackageEnum(out IEnumPackages ppenum)
        {
            return m_UnderlyingShell.GetPackageEnum(out ppenum);
        }

        public int GetProperty(int propid, out object pvar)
        {
            return m_UnderlyingShell.GetProperty(propid, out pvar);
        }

        public int SetProperty(int propid, object var)
        {
            return m_UnderlyingShell.SetProperty(propid, var);
        }

        public int AdviseBroadcastMessages(IVsBroadcastMessageEvents pSink, out uint pdwCookie)
        {
            return m_UnderlyingShell.AdviseBroadcastMessages(pSink, out pdwCookie);
        }

        public int UnadviseBroadcastMessages(uint dwCookie)
        {
            return m_UnderlyingShell.UnadviseBroadcastMessages(dwCookie);
        }

        public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie)
        {
            return m_UnderlyingShell.AdviseShellPropertyChanges(pSink, out pdwCookie);
        }

        public int UnadviseShellPropertyChanges(uint dwCookie)
        {
            return m_UnderlyingShell.UnadviseShellPropertyChanges(dwCookie);
        }

        public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            // The real load happens first; the patching below only touches the package it
            // returned.
            int ret = m_UnderlyingShell.LoadPackage(ref guidPackage, out ppPackage);

            // A failed load leaves ppPackage null, which skips the loop entirely.
            Type packageType = ppPackage != null ? ppPackage.GetType() : null;
            // GetField does not return private fields declared on base classes, so the loop walks
            // up through BaseType and checks each level in turn.
            while (packageType != null)
            {
                var packageProviderField = packageType.GetField("_provider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (packageProviderField != null)
                {
                    // Expects the field to hold an IServiceProvider whose type declares a private
                    // serviceProvider field holding the COM provider.
                    var packageProvider = (IServiceProvider)packageProviderField.GetValue(ppPackage);
                    var packageProviderType = packageProviderField.FieldType;
                    var serviceProviderField = packageProviderType.GetField("serviceProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var serviceProvider = (IOleServiceProvider)serviceProviderField.GetValue(packageProvider);
                    var handler = new OleServiceProvider(serviceProvider, m_Parent);
                    // With the inner COM provider replaced, later QueryService calls made through
                    // this package's provider go through OleServiceProvider.
                    serviceProviderField.SetValue(packageProvider, handler);
                }
                packageType = packageType.BaseType;
            }
            return ret;
        }

        public int LoadPackageString(ref Guid guidPackage, uint resid, out string pbstrOut)
        {
            return m_UnderlyingShell.LoadPackageString(ref guidPackage, resid, out pbstrOut);
        }

        public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut)
        {
            return m_UnderlyingShell.LoadUILibrary(ref guidPackage, dwExFlags, out phinstOut);
        }

        public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled)
        {
            return m_UnderlyingShell.IsPackageInstalled(ref guidPackage, out pfInstalled);
        }

        public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            return m_UnderlyingShell.IsPackageLoaded(ref guidPackage, out ppPackage);
        }
    }
}
