// Stand-in for a build listener of Visual Studio's (a tool window, say): it records what it is
// told about builds.
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.HostStandIn
{
	public class BuildListener : IVsUpdateSolutionEvents
	{
		public bool Begun { get; private set; }
		public bool UserInitiatedBuild { get; private set; }

		/// <summary>
		/// UpdateSolution_Done's succeeded flag; null until Done is heard.
		/// </summary>
		public int? Succeeded { get; private set; }

		public void Reset()
		{
			Begun = UserInitiatedBuild = false;
			Succeeded = null;
		}

		private void OnUserInitiatedBuild(object sender, EventArgs e)
		{
			UserInitiatedBuild = true;
		}

		public int UpdateSolution_Begin(ref int pfCancelUpdate)
		{
			Begun = true;
			return VSConstants.S_OK;
		}

		public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
		{
			Succeeded = fSucceeded;
			return VSConstants.S_OK;
		}

		public int UpdateSolution_StartUpdate(ref int pfCancelUpdate) { return VSConstants.S_OK; }
		public int UpdateSolution_Cancel() { return VSConstants.S_OK; }
		public int OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy) { return VSConstants.S_OK; }
	}
}
