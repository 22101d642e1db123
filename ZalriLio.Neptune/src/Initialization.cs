namespace ZalriLio.Neptune
{
	using System;
	using System.Globalization;

	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.ComponentModelHost;
	using Microsoft.VisualStudio.Shell.Interop;

	using ZalriLio.Neptune.SpecificBase;
	using ZalriLio.Neptune.VsAdapters;

	/// <summary>Starts the host-version part for the package, once the package is sited.</summary>
	internal sealed class Initialization : IDisposable
	{
		readonly ServiceGivingPackage m_Package;
		IVersionSpecific m_VersionSpecific;
		IVsAdapter m_VsAdapter;

		/// <summary>The package is not sited yet here, so no service is asked for.</summary>
		public Initialization(ServiceGivingPackage package)
		{
			m_Package = package;
		}

		internal IVersionSpecific VersionSpecific
		{
			get { return m_VersionSpecific; }
		}

		internal IVsAdapter VsAdapter
		{
			get { return m_VsAdapter; }
		}

		/// <summary>Picks the part for the shell's release version and installs its adapter.</summary>
		public void Initialize()
		{
			var shell = (IVsShell)m_Package.GetPackageService(typeof(SVsShell));
			object releaseVersion;
			ErrorHandler.ThrowOnFailure(shell.GetProperty((int)__VSSPROPID5.VSSPROPID_ReleaseVersion, out releaseVersion));
			// The release version reads like "12.0.21005.1 REL"; its major number picks the part.
			var majorVersion = int.Parse(releaseVersion.ToString().Split('.')[0], CultureInfo.InvariantCulture);
			if (majorVersion >= 12)
				m_VersionSpecific = new Specific.Vs12.VersionSpecific();
			else
				m_VersionSpecific = new Specific.Vs10.VersionSpecific();

			var componentModel = (IComponentModel)m_Package.GetPackageService(typeof(SComponentModel));
			m_VsAdapter = m_VersionSpecific.CreateMadHackz(componentModel);
		}

		public void Dispose()
		{
			m_VsAdapter = null;
			m_VersionSpecific = null;
		}
	}
}
