/*
 * Drives one host-version part's build interception against the Host class from the command line
 * and prints what an advised BuildListener heard in five scenarios. CreateMadHackz wraps the
 * host's services first, and every later lookup of the shell or build manager goes through those
 * wrappers. The scenarios share one listener, which Build resets. The override and the
 * SolutionBuildStarted handlers are set and removed around single builds, so no scenario carries
 * into the next.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using ZalriLio.Neptune.HostStandIn;
using ZalriLio.Neptune.SpecificBase;

namespace ZalriLio.Neptune.Example
{
	/// <summary>
	/// Plays the host's part for the build interception of one host-version part, over the host
	/// stand-in, and prints what a build listener sees.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			IVersionSpecific versionSpecific;
			// Only "Vs10" or "Vs12" as the first argument is accepted; anything else, or no
			// argument at all, prints usage and returns 2.
			if (args.Length > 0 && args[0] == "Vs10")
				versionSpecific = new Specific.Vs10.VersionSpecific();
			else if (args.Length > 0 && args[0] == "Vs12")
				versionSpecific = new Specific.Vs12.VersionSpecific();
			else
			{
				Console.Error.WriteLine("usage: ZalriLio.Neptune.Example.exe Vs10|Vs12 PROJECTFILE...");
				return 2;
			}

			var host = new Host(args.Skip(1).ToArray());
			// This runs before the build manager is fetched, so the provider hands out the wrapper
			// rather than the host's own manager.
			var adapter = versionSpecific.CreateMadHackz(host.ComponentModel);
			var services = host.ComponentModel.GetService<SVsServiceProvider>();
			var buildManager = (IVsSolutionBuildManager2)services.GetService(typeof(SVsSolutionBuildManager));
			var listener = new BuildListener();
			uint cookie;
			// The listener is advised through the wrapper, which is how PretendTheresBeenABuild
			// reaches it later; the cookie is dropped because nothing unadvises.
			buildManager.AdviseUpdateSolutionEvents(listener, out cookie);

			Build(buildManager, listener);
			Print("1. build", listener);

			adapter.ForceBuildsToAppearSuccessful = true;
			Build(buildManager, listener);
			// Clearing the override right after the build keeps the later scenarios on real
			// results.
			adapter.ForceBuildsToAppearSuccessful = false;
			Print("2. build with ForceBuildsToAppearSuccessful", listener);

			// PretendTheresBeenABuild does not go through Build, so the listener is reset by hand.
			listener.Reset();
			adapter.PretendTheresBeenABuild();
			Print("3. PretendTheresBeenABuild", listener);

			var started = false;
			// Setting Cancel keeps the build from starting, so Print should show neither call
			// heard.
			EventHandler<System.ComponentModel.CancelEventArgs> cancel = (sender, e) => { started = true; e.Cancel = true; };
			adapter.SolutionBuildStarted += cancel;
			Build(buildManager, listener);
			adapter.SolutionBuildStarted -= cancel;
			Print("4. build cancelled by a SolutionBuildStarted handler (raised: " + YesNo(started) + ")", listener);

			var shell = (IVsShell)services.GetService(typeof(SVsShell));
			var packageGuid = typeof(LoadedPackage).GUID;
			IVsPackage package;
			shell.LoadPackage(ref packageGuid, out package);
			// Through the wrapped shell, the loaded package's own service query yields the build
			// manager that the comparison below checks against the host's.
			var packageBuildManager = ((LoadedPackage)package).GetBuildManager();
			started = false;
			EventHandler<System.ComponentModel.CancelEventArgs> note = (sender, e) => started = true;
			adapter.SolutionBuildStarted += note;
			Build((IVsSolutionBuildManager2)packageBuildManager, listener);
			adapter.SolutionBuildStarted -= note;
			Print("5. LoadPackage, then a build through the package's own build manager (the wrapper: "
				+ YesNo(packageBuildManager != host.BuildManager) + "; SolutionBuildStarted raised: " + YesNo(started) + ")", listener);
			return 0;
		}

		private static void Build(IVsSolutionBuildManager2 buildManager, BuildListener listener)
		{
			listener.Reset();
			buildManager.StartUpdateProjectConfigurations(0, null, 0, 0);
		}

		private static void Print(string what, BuildListener listener)
		{
			// Succeeded is the raw integer flag from UpdateSolution_Done, so it prints as, for
			// example, "succeeded=1".
			Console.WriteLine("{0}: OnUserInitiatedBuild {1}, {2}", what,
				listener.UserInitiatedBuild ? "called" : "not called",
				listener.Succeeded.HasValue ? "Done succeeded=" + listener.Succeeded : "Done not heard");
		}

		private static string YesNo(bool value)
		{
			return value ? "yes" : "no";
		}
	}
}
