/*
 * Wraps a real solution build manager and passes almost every call on its five interfaces straight
 * to that object, changing behaviour in three places. A listener advised through
 * IVsSolutionBuildManager2 is handed to the real manager inside a VsUpdateSolutionEvents wrapper
 * tied to the parent adapter. It is also subscribed to the adapter's PretendBuildRequested event,
 * so a pretend build can make it see a finished, successful build. Unadvising through the same
 * interface drops that subscription, found by adapter and cookie. StartUpdateProjectConfigurations
 * first raises the adapter's SolutionBuildStarted event and skips the real build if a handler
 * cancels.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
	/// <summary>
	/// DebugLaunch and the other members shared by IVsSolutionBuildManager and
	/// IVsSolutionBuildManager2 are implemented explicitly once per interface, and both versions
	/// reach the same real object.
	/// </summary>
	internal class SolutionBuildManager : SVsSolutionBuildManager, IVsSolutionBuildManager2, IVsSolutionBuildManager,
		IVsSolutionBuildManager3, IVsSolutionBuildManager4, IVsSolutionBuildManager5
	{
		/// <summary>
		/// All five fields hold the same object, each cast to one interface, so forwarding needs no
		/// cast per call.
		/// </summary>
		private readonly IVsSolutionBuildManager m_VsSolutionBuildManager;
		private readonly IVsSolutionBuildManager2 m_VsSolutionBuildManager2;
		private readonly IVsSolutionBuildManager3 m_VsSolutionBuildManager3;
		private readonly IVsSolutionBuildManager4 m_VsSolutionBuildManager4;
		private readonly IVsSolutionBuildManager5 m_VsSolutionBuildManager5;

		/// <summary>
		/// This adapter supplies the events this wrapper subscribes to and raises, is passed to
		/// each VsUpdateSolutionEvents wrapper for its ForceBuildsToAppearSuccessful flag, and is
		/// half of each key in m_PretendBuildHandlers.
		/// </summary>
		private readonly IVsAdapter m_Parent;

		/// <summary>
		/// The PretendBuildRequested handler of each listener advised through
		/// IVsSolutionBuildManager2, by adapter and cookie. It is shared because each service
		/// lookup gives a new wrapper, and a listener may unadvise through another one.
		/// </summary>
		private static readonly ConcurrentDictionary<Tuple<IVsAdapter, uint>, EventHandler> m_PretendBuildHandlers =
			new ConcurrentDictionary<Tuple<IVsAdapter, uint>, EventHandler>();

		/// <summary>
		/// For a COM object each cast is a QueryInterface, so the constructor throws
		/// InvalidCastException unless the object supports all five interfaces.
		/// </summary>
		public SolutionBuildManager(object realSolutionBuildManager, IVsAdapter parent)
		{
			m_Parent = parent;
			m_VsSolutionBuildManager = (IVsSolutionBuildManager)realSolutionBuildManager;
			m_VsSolutionBuildManager2 = (IVsSolutionBuildManager2)realSolutionBuildManager;
			m_VsSolutionBuildManager3 = (IVsSolutionBuildManager3)realSolutionBuildManager;
			m_VsSolutionBuildManager4 = (IVsSolutionBuildManager4)realSolutionBuildManager;
			m_VsSolutionBuildManager5 = (IVsSolutionBuildManager5)realSolutionBuildManager;
		}

		int IVsSolutionBuildManager.DebugLaunch(uint grfLaunch)
		{
			return m_VsSolutionBuildManager.DebugLaunch(grfLaunch);
		}

		int IVsSolutionBuildManager2.StartSimpleUpdateSolutionConfiguration(uint dwFlags, uint dwDefQueryResults, int fSuppressUI)
		{
			return m_VsSolutionBuildManager2.StartSimpleUpdateSolutionConfiguration(dwFlags, dwDefQueryResults, fSuppressUI);
		}

		int IVsSolutionBuildManager2.AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents pIVsUpdateSolutionEvents, out uint pdwCookie)
		{
			// The reflection lookup runs once per advise, not once per pretend build. GetMethod
			// gives null when the listener's runtime type has no non-public instance method of
			// that name, and the handler then only reports completion.
			var listenerType = pIVsUpdateSolutionEvents.GetType();
			var onUserInitiatedBuildMethod = listenerType.GetMethod("OnUserInitiatedBuild",
				BindingFlags.NonPublic | BindingFlags.Instance);
			// The delegate holds this listener and this adapter. Each advise call adds one more
			// subscription, which unadvising with the cookie removes.
			EventHandler pretendBuildHandler = delegate
			{
				// The method is invoked with this wrapper as sender and EventArgs.Empty, so its
				// parameters must accept those two arguments or Invoke throws.
				if (onUserInitiatedBuildMethod != null)
				{
					onUserInitiatedBuildMethod.Invoke(pIVsUpdateSolutionEvents, new object[] { this, EventArgs.Empty });
				}
				// Calls the listener directly, not through VsUpdateSolutionEvents, with fSucceeded
				// 1, fModified 0 and fCancelCommand 0. The listener therefore sees a successful,
				// uncancelled build whatever ForceBuildsToAppearSuccessful holds, and no
				// UpdateSolution_Begin comes before it.
				pIVsUpdateSolutionEvents.UpdateSolution_Done(1, 0, 0);
			};
			// The handler needs no cookie, so it can be subscribed before the real advise; it is
			// recorded only once pdwCookie is known.
			m_Parent.PretendBuildRequested += pretendBuildHandler;

			// The real manager gets the wrapper, not the listener, so every UpdateSolution_Done it
			// raises passes through ForceBuildsToAppearSuccessful. The cookie it returns is the
			// one the caller later unadvises with.
			IVsUpdateSolutionEvents theirUpdateSolutionEvents = new VsUpdateSolutionEvents(pIVsUpdateSolutionEvents, m_Parent);
			var result = m_VsSolutionBuildManager2.AdviseUpdateSolutionEvents(theirUpdateSolutionEvents, out pdwCookie);
			// Keying by adapter as well as cookie keeps equal cookies from different adapters
			// apart, and an existing entry for the same key is overwritten.
			m_PretendBuildHandlers[Tuple.Create(m_Parent, pdwCookie)] = pretendBuildHandler;
			return result;
		}

		int IVsSolutionBuildManager2.UnadviseUpdateSolutionEvents(uint dwCookie)
		{
			EventHandler pretendBuildHandler;
			// Nothing is found for cookies from IVsSolutionBuildManager.AdviseUpdateSolutionEvents
			// or from a wrapper with another adapter, and then the call is only forwarded.
			// Removing the entry means a repeated unadvise detaches nothing more.
			if (m_PretendBuildHandlers.TryRemove(Tuple.Create(m_Parent, dwCookie), out pretendBuildHandler))
			{
				m_Parent.PretendBuildRequested -= pretendBuildHandler;
			}
			return m_VsSolutionBuildManager2.UnadviseUpdateSolutionEvents(dwCookie);
		}

		int IVsSolutionBuildManager2.UpdateSolutionConfigurationIsActive(out int pfIsActive)
		{
			return m_VsSolutionBuildManager2.UpdateSolutionConfigurationIsActive(out pfIsActive);
		}

		int IVsSolutionBuildManager2.CanCancelUpdateSolutionConfiguration(out int pfCanCancel)
		{
			return m_VsSolutionBuildManager2.CanCancelUpdateSolutionConfiguration(out pfCanCancel);
		}

		int IVsSolutionBuildManager2.CancelUpdateSolutionConfiguration()
		{
			return m_VsSolutionBuildManager2.CancelUpdateSolutionConfiguration();
		}

		int IVsSolutionBuildManager2.QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch)
		{
			return m_VsSolutionBuildManager2.QueryDebugLaunch(grfLaunch, out pfCanLaunch);
		}

		int IVsSolutionBuildManager2.QueryBuildManagerBusy(out int pfBuildManagerBusy)
		{
			return m_VsSolutionBuildManager2.QueryBuildManagerBusy(out pfBuildManagerBusy);
		}

		int IVsSolutionBuildManager2.FindActiveProjectCfg(IntPtr pvReserved1, IntPtr pvReserved2, IVsHierarchy pIVsHierarchy_RequestedProject, IVsProjectCfg[] ppIVsProjectCfg_Active)
		{
			return m_VsSolutionBuildManager2.FindActiveProjectCfg(pvReserved1, pvReserved2, pIVsHierarchy_RequestedProject, ppIVsProjectCfg_Active);
		}

		int IVsSolutionBuildManager2.get_IsDebug(out int pfIsDebug)
		{
			return m_VsSolutionBuildManager2.get_IsDebug(out pfIsDebug);
		}

		int IVsSolutionBuildManager2.put_IsDebug(int fIsDebug)
		{
			return m_VsSolutionBuildManager2.put_IsDebug(fIsDebug);
		}

		int IVsSolutionBuildManager2.get_CodePage(out uint puiCodePage)
		{
			return m_VsSolutionBuildManager2.get_CodePage(out puiCodePage);
		}

		int IVsSolutionBuildManager2.put_CodePage(uint uiCodePage)
		{
			return m_VsSolutionBuildManager2.put_CodePage(uiCodePage);
		}

		int IVsSolutionBuildManager2.StartSimpleUpdateProjectConfiguration(IVsHierarchy pIVsHierarchyToBuild, IVsHierarchy pIVsHierarchyDependent, string pszDependentConfigurationCanonicalName, uint dwFlags, uint dwDefQueryResults, int fSuppressUI)
		{
			return m_VsSolutionBuildManager2.StartSimpleUpdateProjectConfiguration(pIVsHierarchyToBuild, pIVsHierarchyDependent, pszDependentConfigurationCanonicalName, dwFlags, dwDefQueryResults, fSuppressUI);
		}

		int IVsSolutionBuildManager2.get_StartupProject(out IVsHierarchy ppHierarchy)
		{
			return m_VsSolutionBuildManager2.get_StartupProject(out ppHierarchy);
		}

		int IVsSolutionBuildManager2.set_StartupProject(IVsHierarchy pHierarchy)
		{
			return m_VsSolutionBuildManager2.set_StartupProject(pHierarchy);
		}

		int IVsSolutionBuildManager2.GetProjectDependencies(IVsHierarchy pHier, uint celt, IVsHierarchy[] rgpHier, uint[] pcActual)
		{
			return m_VsSolutionBuildManager2.GetProjectDependencies(pHier, celt, rgpHier, pcActual);
		}
		/// <summary>
		/// SolutionBuildStarted runs synchronously with this wrapper as sender and a new
		/// CancelEventArgs whose Cancel starts false. Every handler runs in turn on the same
		/// arguments, so the value left after the last one decides whether the real build starts.
		/// </summary>
		public int StartUpdateProjectConfigurations(uint cProjs, IVsHierarchy[] rgpHierProjs, uint dwFlags, int fSuppressUI)
		{
			var cancelArgs = new CancelEventArgs();
			m_Parent.FireSolutionBuildStarted(this, cancelArgs);
			if (cancelArgs.Cancel)
			{
				return VSConstants.S_OK; // That's how Cancellation seems to work, judging from the source of other solution build managers
			}
			return m_VsSolutionBuildManager2.StartUpdateProjectConfigurations(cProjs, rgpHierProjs, dwFlags, fSuppressUI);
		}

		public int CalculateProjectDependencies()
		{
			return m_VsSolutionBuildManager2.CalculateProjectDependencies();
		}

		public int QueryProjectDependency(IVsHierarchy pHier, IVsHierarchy pHierDependentOn, out int pfIsDependentOn)
		{
			return m_VsSolutionBuildManager2.QueryProjectDependency(pHier, pHierDependentOn, out pfIsDependentOn);
		}

		public int SaveDocumentsBeforeBuild(IVsHierarchy pHier, uint itemid, uint docCookie)
		{
			return m_VsSolutionBuildManager2.SaveDocumentsBeforeBuild(pHier, itemid, docCookie);
		}

		public int StartUpdateSpecificProjectConfigurations(uint cProjs, IVsHierarchy[] rgpHier, IVsCfg[] rgpcfg, uint[] rgdwCleanFlags, uint[] rgdwBuildFlags, uint[] rgdwDeployFlags, uint dwFlags, int fSuppressUI)
		{
			return m_VsSolutionBuildManager2.StartUpdateSpecificProjectConfigurations(cProjs, rgpHier, rgpcfg, rgdwCleanFlags, rgdwBuildFlags,
				rgdwDeployFlags, dwFlags, fSuppressUI);
		}

		int IVsSolutionBuildManager2.DebugLaunch(uint grfLaunch)
		{
			return m_VsSolutionBuildManager2.DebugLaunch(grfLaunch);
		}

		int IVsSolutionBuildManager.StartSimpleUpdateSolutionConfiguration(uint dwFlags, uint dwDefQueryResults, int fSuppressUI)
		{
			return m_VsSolutionBuildManager.StartSimpleUpdateSolutionConfiguration(dwFlags, dwDefQueryResults, fSuppressUI);
		}

		/// <summary>
		/// Listeners advised through this older interface reach the real manager unwrapped. They
		/// get no pretend-build subscription and no forced-success reporting, and their cookies
		/// have no entry in m_PretendBuildHandlers.
		/// </summary>
		int IVsSolutionBuildManager.AdviseUpdateSolutionEvents(IVsUpdateSolutionEvents pIVsUpdateSolutionEvents, out uint pdwCookie)
		{
			return m_VsSolutionBuildManager.AdviseUpdateSolutionEvents(pIVsUpdateSolutionEvents, out pdwCookie);
		}

		int IVsSolutionBuildManager.UnadviseUpdateSolutionEvents(uint dwCookie)
		{
			return m_VsSolutionBuildManager.UnadviseUpdateSolutionEvents(dwCookie);
		}

		int IVsSolutionBuildManager.UpdateSolutionConfigurationIsActive(out int pfIsActive)
		{
			return m_VsSolutionBuildManager.UpdateSolutionConfigurationIsActive(out pfIsActive);
		}

		int IVsSolutionBuildManager.CanCancelUpdateSolutionConfiguration(out int pfCanCancel)
		{
			return m_VsSolutionBuildManager.CanCancelUpdateSolutionConfiguration(out pfCanCancel);
		}

		int IVsSolutionBuildManager.CancelUpdateSolutionConfiguration()
		{
			return m_VsSolutionBuildManager.CancelUpdateSolutionConfiguration();
		}

		int IVsSolutionBuildManager.QueryDebugLaunch(uint grfLaunch, out int pfCanLaunch)
		{
			return m_VsSolutionBuildManager.QueryDebugLaunch(grfLaunch, out pfCanLaunch);
		}

		int IVsSolutionBuildManager.QueryBuildManagerBusy(out int pfBuildManagerBusy)
		{
			return m_VsSolutionBuildManager.QueryBuildManagerBusy(out pfBuildManagerBusy);
		}

		int IVsSolutionBuildManager.FindActiveProjectCfg(IntPtr pvReserved1, IntPtr pvReserved2, IVsHierarchy pIVsHierarchy_RequestedProject, IVsProjectCfg[] ppIVsProjectCfg_Active)
		{
			return m_VsSolutionBuildManager.FindActiveProjectCfg(pvReserved1, pvReserved2, pIVsHierarchy_RequestedProject, ppIVsProjectCfg_Active);
		}

		int IVsSolutionBuildManager.get_IsDebug(out int pfIsDebug)
		{
			return m_VsSolutionBuildManager.get_IsDebug(out pfIsDebug);
		}

		int IVsSolutionBuildManager.put_IsDebug(int fIsDebug)
		{
			return m_VsSolutionBuildManager.put_IsDebug(fIsDebug);
		}

		int IVsSolutionBuildManager.get_CodePage(out uint puiCodePage)
		{
			return m_VsSolutionBuildManager.get_CodePage(out puiCodePage);
		}

		int IVsSolutionBuildManager.put_CodePage(uint uiCodePage)
		{
			return m_VsSolutionBuildManager.put_CodePage(uiCodePage);
		}

		int IVsSolutionBuildManager.StartSimpleUpdateProjectConfiguration(IVsHierarchy pIVsHierarchyToBuild, IVsHierarchy pIVsHierarchyDependent, string pszDependentConfigurationCanonicalName, uint dwFlags, uint dwDefQueryResults, int fSuppressUI)
		{
			return m_VsSolutionBuildManager.StartSimpleUpdateProjectConfiguration(pIVsHierarchyToBuild, pIVsHierarchyDependent, pszDependentConfigurationCanonicalName, dwFlags, dwDefQueryResults, fSuppressUI);
		}

		int IVsSolutionBuildManager.get_StartupProject(out IVsHierarchy ppHierarchy)
		{
			return m_VsSolutionBuildManager.get_StartupProject(out ppHierarchy);
		}

		int IVsSolutionBuildManager.set_StartupProject(IVsHierarchy pHierarchy)
		{
			return m_VsSolutionBuildManager.set_StartupProject(pHierarchy);
		}

		int IVsSolutionBuildManager.GetProjectDependencies(IVsHierarchy pHier, uint celt, IVsHierarchy[] rgpHier, uint[] pcActual)
		{
			return m_VsSolutionBuildManager.GetProjectDependencies(pHier, celt, rgpHier, pcActual);
		}

		/// <summary>
		/// The IVsSolutionBuildManager3 to 5 members forward unchanged, and their listeners are not
		/// wrapped, so pretend builds and ForceBuildsToAppearSuccessful don't reach them.
		/// </summary>
		public int AdviseUpdateSolutionEvents3(IVsUpdateSolutionEvents3 pIVsUpdateSolutionEvents3, out uint pdwCookie)
		{
			return m_VsSolutionBuildManager3.AdviseUpdateSolutionEvents3(pIVsUpdateSolutionEvents3, out pdwCookie);
		}

		public int UnadviseUpdateSolutionEvents3(uint dwCookie)
		{
			return m_VsSolutionBuildManager3.UnadviseUpdateSolutionEvents3(dwCookie);
		}

		public int AreProjectsUpToDate(uint dwOptions)
		{
			return m_VsSolutionBuildManager3.AreProjectsUpToDate(dwOptions);
		}

		public int HasHierarchyChangedSinceLastDTEE()
		{
			return m_VsSolutionBuildManager3.HasHierarchyChangedSinceLastDTEE();
		}

		public int QueryBuildManagerBusyEx(out uint pdwBuildManagerOperation)
		{
			return m_VsSolutionBuildManager3.QueryBuildManagerBusyEx(out pdwBuildManagerOperation);
		}

		public int UpdateProjectDependencies(IVsHierarchy pHier)
		{
			return m_VsSolutionBuildManager4.UpdateProjectDependencies(pHier);
		}

		/// <summary>
		/// No exception is caught here, so one thrown by the real object for a failing HRESULT
		/// passes straight to the caller.
		/// </summary>
		public void AdviseUpdateSolutionEvents4(IVsUpdateSolutionEvents4 pIVsUpdateSolutionEvents4, out uint pdwCookie)
		{
			m_VsSolutionBuildManager5.AdviseUpdateSolutionEvents4(pIVsUpdateSolutionEvents4, out pdwCookie);
		}

		public void UnadviseUpdateSolutionEvents4(uint dwCookie)
		{
			m_VsSolutionBuildManager5.UnadviseUpdateSolutionEvents4(dwCookie);
		}

		public void AdviseUpdateSolutionEventsAsync(IVsUpdateSolutionEventsAsync pIVsUpdateSolutionEventsAsync, out uint pdwCookie)
		{
			m_VsSolutionBuildManager5.AdviseUpdateSolutionEventsAsync(pIVsUpdateSolutionEventsAsync, out pdwCookie);
		}

		public void UnadviseUpdateSolutionEventsAsync(uint dwCookie)
		{
			m_VsSolutionBuildManager5.UnadviseUpdateSolutionEventsAsync(dwCookie);
		}

		public int FindActiveProjectCfgName(ref Guid rguidProjectID, out string pbstrProjectCfgCanonicalName)
		{
			return m_VsSolutionBuildManager5.FindActiveProjectCfgName(ref rguidProjectID, out pbstrProjectCfgCanonicalName);
		}
	}
}
