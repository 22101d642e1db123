/*
 * Passes every IVsShell call through to the real shell, with one exception. After LoadPackage, it
 * reaches into the loaded package by reflection and replaces the OLE service provider the package
 * holds with an OleServiceProvider tied to the parent adapter. Services the package requests later
 * then go through that wrapper. The other members only forward their arguments, out values and
 * return codes.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
    internal class VsShell : IVsShell
    {
        private readonly IVsShell m_UnderlyingShell;
        private readonly IVsAdapter m_Parent;

        public VsShell(IVsShell underlyingShell, IVsAdapter parent)
        {
            m_UnderlyingShell = underlyingShell;
            m_Parent = parent;
        }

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
            var result = m_UnderlyingShell.LoadPackage(ref guidPackage, out ppPackage);

            // Walks from the package's runtime type up through its base types, because a private
            // field is found only on the class that declares it; when no package was loaded, the
            // loop does not run.
            for (var packageType = ppPackage != null ? ppPackage.GetType() : null; packageType != null; packageType = packageType.BaseType)
            {
                var packageProviderField = packageType.GetField("_provider",
                                                                System.Reflection.BindingFlags.NonPublic |
                                                                System.Reflection.BindingFlags.Instance);
                // The loop keeps going after a match, so each class in the chain that declares
                // "_provider" has its provider patched.
                if (packageProviderField != null)
                {
                    var packageProvider = (IServiceProvider)packageProviderField.GetValue(ppPackage);
                    var packageProviderType = packageProviderField.FieldType;
                    // "serviceProvider" is looked up on the field's declared type, and its current
                    // value becomes the inner provider of the wrapper.
                    var serviceProviderField = packageProviderType.GetField("serviceProvider",
                                                                            System.Reflection.BindingFlags.NonPublic |
                                                                            System.Reflection.BindingFlags.Instance);
                    var serviceProvider =
                        (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderField.GetValue(packageProvider);
                    var handler = new OleServiceProvider(serviceProvider, m_Parent);
                    // The wrapper is written back into the same provider object the package holds,
                    // so later service queries through that object reach the OleServiceProvider.
                    serviceProviderField.SetValue(packageProvider, handler);
                }
            }

            // The shell's result code is returned as it came back, whether or not any field was
            // replaced.
            return result;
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
