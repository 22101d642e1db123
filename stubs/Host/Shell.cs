// Stand-in for Visual Studio's shell and for a package that it loads. The loaded package keeps
// its services as the SDK's packages do: a private field _provider whose type holds the OLE
// service provider in a private field serviceProvider.
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ZalriLio.Neptune.HostStandIn
{
	/// <summary>
	/// Loads the one package it knows, LoadedPackage, sited on the host's OLE service provider.
	/// </summary>
	public class Shell : SVsShell, IVsShell
	{
		private readonly IOleServiceProvider m_Site;
		private LoadedPackage m_Package;

		public Shell(IOleServiceProvider site)
		{
			m_Site = site;
		}

		public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
		{
			ppPackage = null;
			if (guidPackage != typeof(LoadedPackage).GUID)
				return VSConstants.E_INVALIDARG;
			if (m_Package == null)
				m_Package = new LoadedPackage(m_Site);
			ppPackage = m_Package;
			return VSConstants.S_OK;
		}

		public int GetPackageEnum(out IEnumPackages ppenum) { ppenum = null; return VSConstants.E_NOTIMPL; }
		public int GetProperty(int propid, out object pvar) { pvar = null; return VSConstants.E_NOTIMPL; }
		public int SetProperty(int propid, object var) { return VSConstants.E_NOTIMPL; }
		public int AdviseBroadcastMessages(IVsBroadcastMessageEvents pSink, out uint pdwCookie) { pdwCookie = 0; return VSConstants.E_NOTIMPL; }
		public int UnadviseBroadcastMessages(uint dwCookie) { return VSConstants.E_NOTIMPL; }
		public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie) { pdwCookie = 0; return VSConstants.E_NOTIMPL; }
		public int UnadviseShellPropertyChanges(uint dwCookie) { return VSConstants.E_NOTIMPL; }
		public int LoadPackageString(ref Guid guidPackage, uint resid, out string pbstrOut) { pbstrOut = null; return VSConstants.E_NOTIMPL; }
		public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut) { phinstOut = IntPtr.Zero; return VSConstants.E_NOTIMPL; }
		public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled) { pfInstalled = 0; return VSConstants.E_NOTIMPL; }
		public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage) { ppPackage = null; return VSConstants.E_NOTIMPL; }
	}

	/// <summary>
	/// The host's OLE service provider; it serves the solution build manager.
	/// </summary>
	public class OleServiceProvider : IOleServiceProvider
	{
		private readonly SolutionBuildManager m_BuildManager;

		public OleServiceProvider(SolutionBuildManager buildManager)
		{
			m_BuildManager = buildManager;
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (guidService != typeof(SVsSolutionBuildManager).GUID)
				return VSConstants.E_NOINTERFACE;
			ppvObject = Marshal.GetIUnknownForObject(m_BuildManager);
			return VSConstants.S_OK;
		}
	}

	[Guid("0b7d6c7e-3f0a-4d55-9a8e-6c2d1f4b9e21")]
	public class LoadedPackage : IVsPackage
	{
		private readonly PackageServiceProvider _provider;

		public LoadedPackage(IOleServiceProvider site)
		{
			_provider = new PackageServiceProvider(site);
		}

		/// <summary>
		/// The package's own query for the build manager, through its service provider.
		/// </summary>
		public object GetBuildManager()
		{
			return _provider.GetService(typeof(SVsSolutionBuildManager));
		}

		public int SetSite(IOleServiceProvider psp) { return VSConstants.E_NOTIMPL; }
		public int QueryClose(out int pfCanClose) { pfCanClose = 1; return VSConstants.E_NOTIMPL; }
		public int Close() { return VSConstants.E_NOTIMPL; }
		public int GetAutomationObject(string pszPropName, out object ppDisp) { ppDisp = null; return VSConstants.E_NOTIMPL; }
		public int CreateTool(ref Guid rguidPersistenceSlot) { return VSConstants.E_NOTIMPL; }
		public int ResetDefaults(uint grfFlags) { return VSConstants.E_NOTIMPL; }
		public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage) { return VSConstants.E_NOTIMPL; }
	}

	/// <summary>
	/// Turns service types into QueryService calls on the OLE provider it holds.
	/// </summary>
	public class PackageServiceProvider : IServiceProvider
	{
		private IOleServiceProvider serviceProvider;

		public PackageServiceProvider(IOleServiceProvider site)
		{
			serviceProvider = site;
		}

		public object GetService(Type serviceType)
		{
			var guidService = serviceType.GUID;
			var iidUnknown = VSConstants.IID_IUnknown;
			IntPtr unknown;
			if (serviceProvider.QueryService(ref guidService, ref iidUnknown, out unknown) < 0 || unknown == IntPtr.Zero)
				return null;
			try
			{
				return Marshal.GetObjectForIUnknown(unknown);
			}
			finally
			{
				Marshal.Release(unknown);
			}
		}
	}
}
