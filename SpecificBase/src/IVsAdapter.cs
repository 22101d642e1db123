using System;
using System.ComponentModel;

namespace ZalriLio.Neptune
{
	/// <summary>
	/// The build events and the success override that the host-version wrappers share with the
	/// package.
	/// </summary>
	public interface IVsAdapter
	{
		/// <summary>
		/// When set, listeners see every finished build as succeeded.
		/// </summary>
		bool ForceBuildsToAppearSuccessful { get; set; }

		event EventHandler PretendBuildRequested;

		/// <summary>
		/// Tells every listener advised through the wrapper that a build has succeeded.
		/// </summary>
		void PretendTheresBeenABuild();

		/// <summary>
		/// Raised before a build starts; a handler that sets Cancel keeps it from starting.
		/// </summary>
		event EventHandler<CancelEventArgs> SolutionBuildStarted;

		void FireSolutionBuildStarted(object o, CancelEventArgs cancelEventArgs);
	}
}
