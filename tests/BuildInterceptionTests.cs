/*
 * Checks the build interception that the Vs12 part's CreateMadHackz installs into a Host whose one
 * project, missing.csproj, fails to build. xUnit makes a new instance for each test, so every test
 * gets a fresh host, a fresh wrapper installation and an adapter of its own. Tests fetch the build
 * manager through the wrapped provider, advise BuildListener or PlainListener through it, and
 * drive it with Build or with the adapter. The results are read from what those listeners
 * recorded. Two tests also reach the Vs10 part, one for its handling of a failed query and one for
 * a real successful build.
 */
extern alias Vs10;
extern alias Vs12;

using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;
using ZalriLio.Neptune.HostStandIn;
using Vs10Adapters = Vs10::ZalriLio.Neptune.Specific.Vs10.VsAdapters;
using Vs12Adapters = Vs12::ZalriLio.Neptune.Specific.Vs10.VsAdapters;

namespace ZalriLio.Neptune.Tests
{
	/// <summary>
	/// The build interception, installed by CreateMadHackz into the host stand-in, whose one
	/// project file is missing, so that its builds fail.
	/// </summary>
	public class BuildInterceptionTests
	{
		private readonly Host m_Host = new Host("missing.csproj");
		private readonly IVsAdapter m_Adapter;
		private readonly SVsServiceProvider m_Services;

		public BuildInterceptionTests()
		{
			m_Adapter = new Vs12::ZalriLio.Neptune.Specific.Vs12.VersionSpecific().CreateMadHackz(m_Host.ComponentModel);
			m_Services = m_Host.ComponentModel.GetService<SVsServiceProvider>();
		}

		/// <summary>
		/// Fetched anew on each use from the wrapped provider, so it is the wrapper and not
		/// m_Host.BuildManager.
		/// </summary>
		private IVsSolutionBuildManager2 BuildManager
		{
			get { return (IVsSolutionBuildManager2)m_Services.GetService(typeof(SVsSolutionBuildManager)); }
		}

		/// <summary>
		/// Returns the listener so that a test can create and advise it in one line.
		/// </summary>
		private T Advise<T>(T listener) where T : IVsUpdateSolutionEvents
		{
			uint cookie;
			BuildManager.AdviseUpdateSolutionEvents(listener, out cookie);
			return listener;
		}

		/// <summary>
		/// Takes object because LoadedPackage.GetBuildManager returns object.
		/// </summary>
		private static void Build(object buildManager)
		{
			((IVsSolutionBuildManager2)buildManager).StartUpdateProjectConfigurations(0, null, 0, 0);
		}

		[Fact]
		public void ShellAndBuildManagerAreWrappedAndOtherServicesHandedOn()
		{
			Assert.IsType<Vs12Adapters.VsShell>(m_Services.GetService(typeof(SVsShell)));
			Assert.IsType<Vs12Adapters.SolutionBuildManager>(m_Services.GetService(typeof(SVsSolutionBuildManager)));
			// Any other service type comes from the host's own container; a ServiceContainer
			// answers IServiceContainer with itself.
			Assert.Same(m_Host.Services, m_Services.GetService(typeof(IServiceContainer)));
		}

		[Fact]
		public void SolutionBuildStartedHandlerThatCancelsKeepsTheBuildFromStarting()
		{
			var listener = Advise(new BuildListener());
			var raised = false;
			m_Adapter.SolutionBuildStarted += (sender, e) => { raised = true; e.Cancel = true; };

			Build(BuildManager);

			Assert.True(raised);
			// Begun false and Succeeded null show that no update event reached the listener once
			// the handler cancelled.
			Assert.False(listener.Begun);
			Assert.Null(listener.Succeeded);
		}

		[Fact]
		public void PretendTheresBeenABuildTellsEveryAdvisedListener()
		{
			var listener = Advise(new BuildListener());
			var plain = Advise(new PlainListener());

			m_Adapter.PretendTheresBeenABuild();

			// BuildListener's flag is set only by its private OnUserInitiatedBuild; PlainListener
			// has no such method and still receives Done.
			Assert.True(listener.UserInitiatedBuild);
			Assert.Equal(1, listener.Succeeded);
			// The values are fSucceeded, fModified and fCancelCommand: a success, nothing
			// modified, no cancel.
			Assert.Equal(new[] { 1, 0, 0 }, plain.Done);
		}

		[Fact]
		public void ForceBuildsToAppearSuccessfulTurnsAFailedBuildIntoASuccess()
		{
			var listener = Advise(new BuildListener());
			Build(BuildManager);
			// The first build fails and reports 0; with the override on, the same failing build
			// reports 1.
			Assert.Equal(0, listener.Succeeded);

			m_Adapter.ForceBuildsToAppearSuccessful = true;
			Build(BuildManager);

			Assert.Equal(1, listener.Succeeded);
		}

		[Theory]
		[InlineData("Begin")]
		[InlineData("StartUpdate")]
		public void ListenerCancelReachesTheHost(string cancelIn)
		{
			var plain = Advise(new PlainListener { CancelIn = cancelIn });

			Build(BuildManager);

			// Cancelling in either callback ends in {0, 0, 1}: not succeeded, nothing modified,
			// cancelled, so the listener's cancel flag got through the wrapper to the host.
			Assert.Equal(new[] { 0, 0, 1 }, plain.Done);
		}

		[Fact]
		public void UnadvisedListenerIsNotToldOfAPretendBuild()
		{
			var plain = new PlainListener();
			uint cookie;
			BuildManager.AdviseUpdateSolutionEvents(plain, out cookie);
			// Unadvising through the wrapper also drops the listener from those the pretend build
			// tells, so Done stays null.
			BuildManager.UnadviseUpdateSolutionEvents(cookie);

			m_Adapter.PretendTheresBeenABuild();

			Assert.Null(plain.Done);
		}

		[Fact]
		public void BuildManagerQueryThatTheHostFailsReturnsTheFailure()
		{
			var hostProvider = new HostStandIn.OleServiceProvider(m_Host.BuildManager);
			// This asks for IVsSolutionBuildManager2's GUID instead of SVsSolutionBuildManager's,
			// which the host provider refuses with E_NOINTERFACE; both parts' wrappers return that
			// code unchanged.
			var guidService = typeof(IVsSolutionBuildManager2).GUID;
			var iid = VSConstants.IID_IUnknown;
			IntPtr unknown;

			Assert.Equal(VSConstants.E_NOINTERFACE, new Vs12Adapters.OleServiceProvider(hostProvider, m_Adapter).QueryService(ref guidService, ref iid, out unknown));
			Assert.Equal(VSConstants.E_NOINTERFACE, new Vs10Adapters.OleServiceProvider(hostProvider, m_Adapter).QueryService(ref guidService, ref iid, out unknown));
		}

		[Fact]
		public void LoadedPackageGetsTheWrapperForItsOwnQueries()
		{
			var shell = (IVsShell)m_Services.GetService(typeof(SVsShell));
			var guid = typeof(LoadedPackage).GUID;
			IVsPackage package;
			// The wrapped shell loads the package, so the package's own query through its private
			// provider yields the wrapper, and a build through it raises SolutionBuildStarted.
			shell.LoadPackage(ref guid, out package);
			var raised = false;
			m_Adapter.SolutionBuildStarted += (sender, e) => raised = true;

			var buildManager = ((LoadedPackage)package).GetBuildManager();
			Build(buildManager);

			Assert.IsType<Vs12Adapters.SolutionBuildManager>(buildManager);
			Assert.True(raised);
		}

		[Fact]
		public void Vs10WrapperPassesTheRealBuildResult()
		{
			// An existing file as the one project gives a build that reports success, so this
			// checks that the Vs10 wrapper passes Begin and succeeded=1 through without any
			// override.
			var host = new Host(typeof(BuildInterceptionTests).Assembly.Location);
			new Vs10::ZalriLio.Neptune.Specific.Vs10.VersionSpecific().CreateMadHackz(host.ComponentModel);
			var buildManager = host.ComponentModel.GetService<SVsServiceProvider>().GetService(typeof(SVsSolutionBuildManager));
			var listener = new BuildListener();
			uint cookie;
			((IVsSolutionBuildManager2)buildManager).AdviseUpdateSolutionEvents(listener, out cookie);

			Build(buildManager);

			Assert.IsType<Vs10Adapters.SolutionBuildManager>(buildManager);
			Assert.True(listener.Begun);
			Assert.Equal(1, listener.Succeeded);
		}

		/// <summary>
		/// A listener without OnUserInitiatedBuild, which can cancel in UpdateSolution_Begin or
		/// UpdateSolution_StartUpdate.
		/// </summary>
		private sealed class PlainListener : IVsUpdateSolutionEvents
		{
			public string CancelIn { get; set; }
			public int[] Done { get; private set; }

			public int UpdateSolution_Begin(ref int pfCancelUpdate)
			{
				// Any CancelIn other than "Begin" or "StartUpdate", null included, cancels
				// nothing.
				pfCancelUpdate = CancelIn == "Begin" ? 1 : 0;
				return VSConstants.S_OK;
			}

			public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
			{
				// Stays null until Done is heard, which is what the unadvise test relies on.
				Done = new[] { fSucceeded, fModified, fCancelCommand };
				return VSConstants.S_OK;
			}

			public int UpdateSolution_StartUpdate(ref int pfCancelUpdate)
			{
				pfCancelUpdate = CancelIn == "StartUpdate" ? 1 : 0;
				return VSConstants.S_OK;
			}

			public int UpdateSolution_Cancel() { return VSConstants.S_OK; }
			public int OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy) { return VSConstants.S_OK; }
		}
	}
}
