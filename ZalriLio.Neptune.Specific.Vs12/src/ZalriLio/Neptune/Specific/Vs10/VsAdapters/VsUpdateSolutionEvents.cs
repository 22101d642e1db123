/*
 * Wraps one update-solution listener and forwards every event to it unchanged, except
 * UpdateSolution_Done, which reads the parent adapter's ForceBuildsToAppearSuccessful flag on each
 * call.
 */
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
	internal class VsUpdateSolutionEvents : IVsUpdateSolutionEvents
	{
		private readonly IVsUpdateSolutionEvents m_UnderlyingUpdateSolutionEvents;
		private readonly IVsAdapter m_Parent;

		public VsUpdateSolutionEvents(IVsUpdateSolutionEvents underlyingUpdateSolutionEvents, IVsAdapter parent)
		{
			m_UnderlyingUpdateSolutionEvents = underlyingUpdateSolutionEvents;
			m_Parent = parent;
		}

		public int UpdateSolution_Begin(ref int pfCancelUpdate)
		{
			// The listener writes straight into pfCancelUpdate, so a cancel it sets reaches the caller.
			return m_UnderlyingUpdateSolutionEvents.UpdateSolution_Begin(ref pfCancelUpdate);
		}

		public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
		{
			// When the flag is set, a failed or cancelled build is reported as succeeded and not
			// cancelled while fModified is kept, so Done(0, 1, 1) reaches the listener as Done(1,
			// 1, 0).
			if (m_Parent.ForceBuildsToAppearSuccessful)
			{
				fSucceeded = 1;
				fCancelCommand = 0;
			}
			return m_UnderlyingUpdateSolutionEvents.UpdateSolution_Done(fSucceeded, fModified, fCancelCommand);
		}

		public int UpdateSolution_StartUpdate(ref int pfCancelUpdate)
		{
			return m_UnderlyingUpdateSolutionEvents.UpdateSolution_StartUpdate(ref pfCancelUpdate);
		}

		public int UpdateSolution_Cancel()
		{
			return m_UnderlyingUpdateSolutionEvents.UpdateSolution_Cancel();
		}

		public int OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy)
		{
			return m_UnderlyingUpdateSolutionEvents.OnActiveProjectCfgChange(pIVsHierarchy);
		}
	}
}
