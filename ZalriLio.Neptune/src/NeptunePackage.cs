namespace ZalriLio.Neptune
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;

	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using System.Globalization;

	using ZalriLio.Neptune.Utils;
	using ZalriLio.Neptune.VsAdapters;
	using ZalriLio.Neptune.TestExplorer;

	/// <summary>This is the class that implements the package exposed by this assembly.</summary>
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[ProvideOptionPage(typeof(Settings), ".NET Demon", "General", 0, 0, true)]
	[ProvideAutoLoad(UIContextGuids80.NoSolution)]
	[Guid("f24f7b36-d9bc-4669-b6ef-1330e3631cc1")]
	[ProvideToolWindow(typeof(TestExplorerWindowPane), MultiInstances=false)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
	public sealed class NeptunePackage : ServiceGivingPackage
	{
		readonly Initialization m_Initialization;
		
		public NeptunePackage()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this));
			// The package is not sited yet here, so service-dependent startup waits for
			// Initialize.
			m_Initialization = new Initialization(this);
		}

		/// <summary>
		/// Initialization of the package; this method is called right after the package is sited, so this is the place
		/// where you can put all the initialization code that rely on services provided by VisualStudio.
		/// </summary>
		protected override void Initialize()
		{
			Trace.WriteLine (string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));
			// Base initialization runs first, so the package is fully set up before the helper's
			// startup work, which may depend on Visual Studio services.
			base.Initialize();
            m_Initialization.Initialize();
		}
		#region Package Members
		protected override void Dispose(bool disposing)
		{
			// The helper shuts down before the base disposes, while the package it was given is
			// still intact.
			m_Initialization.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		internal Initialization Initialization
		{
			get { return m_Initialization; }
		}
	}
}
