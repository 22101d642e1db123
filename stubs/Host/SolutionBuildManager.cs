// Stand-in for Visual Studio's solution build manager: it keeps build listeners by cookie and
// builds the solution's projects, a project building when its project file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.HostStandIn
{
	public class SolutionBuildManager : SVsSolutionBuildManager, IVsSolutionBuildManager2, IVsSolutionBuildManager3,
		IVsSolutionBuildManager4, IVsSolutionBuildManager5
	{
		private readonly string[] m_ProjectFiles;
		private readonly Dictionary<uint, IVsUpdateSolutionEvents> m_Listeners = new Dictionary<uint, IVsUpdateSolutionEvents>();
		private uint m_LastCookie;

		public SolutionBuildManager(string[] projectFiles)
		{
			m_ProjectFiles = projectFiles;
		}

		public int AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents pIVsUpdateSolutionEvents, out uint pdwCookie)
		{
			pdwCookie = ++m_LastCookie;
			m_Listeners.Add(pdwCookie, pIVsUpdateSolutionEvents);
			return VSConstants.S_OK;
		}

		public int UnadviseUpdateSolutionEvents(uint dwCookie)
		{
			return m_Listeners.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
		}

		/// <summary>
		/// Tells every listener UpdateSolution_Begin, then, unless it cancelled there,
		/// UpdateSolution_StartUpdate; when none cancels, builds the projects and tells each
		/// UpdateSolution_Done with the result, else tells each that the build was cancelled.
		/// </summary>
		public int StartUpdateProjectConfigurations(uint cProjs, IVsHierarchy[] rgpHierProjs, uint dwFlags, int fSuppressUI)
		{
			// The project count, hierarchies, flags and UI flag are ignored: this stub runs over
			// every project file given to its constructor, unlike Visual Studio's manager, which
			// builds the hierarchies passed in.
			var listeners = m_Listeners.Values.ToList();
			var cancel = 0;
			foreach (var listener in listeners)
			{
				var cancelUpdate = 0;
				listener.UpdateSolution_Begin(ref cancelUpdate);
				if (cancelUpdate == 0)
					listener.UpdateSolution_StartUpdate(ref cancelUpdate);
				cancel |= cancelUpdate;
			}
			// A project counts as built when its file exists, and nothing is compiled, unlike
			// Visual Studio, which runs the real build. For example, with two project files where
			// one is missing, succeeded is 0 even though no listener cancelled.
			var succeeded = cancel == 0 && m_ProjectFiles.All(File.Exists) ? 1 : 0;
			foreach (var listener in listeners)
				listener.UpdateSolution_Done(succeeded, 0, cancel != 0 ? 1 : 0);
			return VSConstants.S_OK;
		}

		/// <summary>
		/// From here on, each member only returns E_NOTIMPL or throws NotSupportedException, where
		/// Visual Studio's build manager carries out the call.
		/// </summary>
		public int DebugLaunch(uint grfLaunch) { return VSConstants.E_NOTIMPL; }
		public int StartSimpleUpdateSolutionConfiguration(uint dwFlags, uint dwDefQueryResults, int fSuppressUI) { return VSConstants.E_NOTIMPL; }
		public int UpdateSolutionConfigurationIsActive(out int pfIsActive) { pfIsActive = 0; return VSConstants.E_NOTIMPL; }
		public int CanCancelUpdateSolutionConfiguration(out int pfCanCancel) { pfCanCancel = 0; return VSConstants.E_NOTIMPL; }
		public int CancelUpdateSolutionConfiguration() { return VSConstants.E_NOTIMPL; }
		public int QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch) { pfCanLaunch = 0; return VSConstants.E_NOTIMPL; }
		public int QueryBuildManagerBusy(out int pfBuildManagerBusy) { pfBuildManagerBusy = 0; return VSConstants.E_NOTIMPL; }
		public int FindActiveProjectCfg(IntPtr pvReserved1, IntPtr pvReserved2, IVsHierarchy pIVsHierarchy_RequestedProject, IVsProjectCfg[] ppIVsProjectCfg_Active) { return VSConstants.E_NOTIMPL; }
		public int get_IsDebug(out int pfIsDebug) { pfIsDebug = 0; return VSConstants.E_NOTIMPL; }
		public int put_IsDebug(int fIsDebug) { return VSConstants.E_NOTIMPL; }
		public int get_CodePage(out uint puiCodePage) { puiCodePage = 0; return VSConstants.E_NOTIMPL; }
		public int put_CodePage(uint uiCodePage) { return VSConstants.E_NOTIMPL; }
		public int StartSimpleUpdateProjectConfiguration(IVsHierarchy pIVsHierarchyToBuild, IVsHierarchy pIVsHierarchyDependent, string pszDependentConfigurationCanonicalName, uint dwFlags, uint dwDefQueryResults, int fSuppressUI) { return VSConstants.E_NOTIMPL; }
		public int get_StartupProject(out IVsHierarchy ppHierarchy) { ppHierarchy = null; return VSConstants.E_NOTIMPL; }
		public int set_StartupProject(IVsHierarchy pHierarchy) { return VSConstants.E_NOTIMPL; }
		public int GetProjectDependencies(IVsHierarchy pHier, uint celt, IVsHierarchy[] rgpHier, uint[] pcActual) { return VSConstants.E_NOTIMPL; }
		public int CalculateProjectDependencies() { return VSConstants.E_NOTIMPL; }
		public int QueryProjectDependency(IVsHierarchy pHier, IVsHierarchy pHierDependentOn, out int pfIsDependentOn) { pfIsDependentOn = 0; return VSConstants.E_NOTIMPL; }
		public int SaveDocumentsBeforeBuild(IVsHierarchy pHier, uint itemid, uint docCookie) { return VSConstants.E_NOTIMPL; }
		public int StartUpdateSpecificProjectConfigurations(uint cProjs, IVsHierarchy[] rgpHier, IVsCfg[] rgpcfg, uint[] rgdwCleanFlags, uint[] rgdwBuildFlags, uint[] rgdwDeployFlags, uint dwFlags, int fSuppressUI) { return VSConstants.E_NOTIMPL; }
		public int AdviseUpdateSolutionEvents3(IVsUpdateSolutionEvents3 pIVsUpdateSolutionEvents3, out uint pdwCookie) { pdwCookie = 0; return VSConstants.E_NOTIMPL; }
		public int UnadviseUpdateSolutionEvents3(uint dwCookie) { return VSConstants.E_NOTIMPL; }
		public int AreProjectsUpToDate(uint dwOptions) { return VSConstants.E_NOTIMPL; }
		public int HasHierarchyChangedSinceLastDTEE() { return VSConstants.E_NOTIMPL; }
		public int QueryBuildManagerBusyEx(out uint pdwBuildManagerOperation) { pdwBuildManagerOperation = 0; return VSConstants.E_NOTIMPL; }
		public int UpdateProjectDependencies(IVsHierarchy pHier) { return VSConstants.E_NOTIMPL; }
		public void AdviseUpdateSolutionEvents4(IVsUpdateSolutionEvents4 pIVsUpdateSolutionEvents4, out uint pdwCookie) { throw new NotSupportedException(); }
		public void UnadviseUpdateSolutionEvents4(uint dwCookie) { throw new NotSupportedException(); }
		public void AdviseUpdateSolutionEventsAsync(IVsUpdateSolutionEventsAsync pIVsUpdateSolutionEventsAsync, out uint pdwCookie) { throw new NotSupportedException(); }
		public void UnadviseUpdateSolutionEventsAsync(uint dwCookie) { throw new NotSupportedException(); }
		public int FindActiveProjectCfgName(ref Guid rguidProjectID, out string pbstrProjectCfgCanonicalName) { pbstrProjectCfgCanonicalName = null; return VSConstants.E_NOTIMPL; }
	}
}
