/*
 * Finds this extension's own installed copy and its Visual Studio Gallery entry, and wraps them so
 * callers can read versions and state, download, install and uninstall it. ExtensionManager
 * resolves the extension manager and repository services once at construction and passes them into
 * each GalleryExtension and LocalExtension it creates. A GalleryExtension must be downloaded
 * before it can be installed, and its reported version switches from the gallery entry to the
 * downloaded package once Download has run. RefreshExtensionManager reaches a private method of
 * the service through reflection to rebuild the installed list.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.VisualStudio.ExtensionManager;
using Microsoft.VisualStudio.Shell;
using ZalriLio.Neptune.SpecificBase;
using ZalriLio.Neptune.Utils;

namespace ZalriLio.Neptune.Specific.Vs10.BookKeeping
{
	public class ExtensionManager : IExtensionManager
	{
		/// <summary>
		/// One identifier is matched against both installed headers and gallery entries, so the
		/// local and gallery lookups refer to the same extension.
		/// </summary>
		const string VsixId = "f24f7b36-d9bc-4669-b6ef-1330e3631cc1";
		private readonly IVsExtensionManager m_ExtensionManager;
		private readonly IVsExtensionRepository m_RepoManager;

		public ExtensionManager()
		{
			// Both services come from the global provider; if a result is not of the expected
			// interface, the as-cast leaves the field null rather than throwing.
			m_ExtensionManager = Package.GetGlobalService(typeof(SVsExtensionManager)) as IVsExtensionManager;
			m_RepoManager =
				Package.GetGlobalService(typeof (SVsExtensionRepository)) as IVsExtensionRepository;
		}

		public ILocalExtension GetLocalExtension()
		{
			// SingleOrDefault gives null when nothing matches and throws if more than one
			// installed extension carries the identifier.
			var installedExtension =
				m_ExtensionManager.GetInstalledExtensions().Where(ext => ext.Header.Identifier == VsixId).SingleOrDefault();

			if (installedExtension != null)
				return LocalExtension.FromInstalledExtension(m_ExtensionManager, installedExtension);
			// With no match the caller gets an object whose State is NotInstalled and whose other
			// properties are unset.
			return LocalExtension.Uninstalled();
		}

		public IGalleryExtension MaybeGetVsGalleryEntry()
		{
			using (NetworkHelper.FixedServicePointManager)
			{
				// The VsixID filter is part of the repository query; AsEnumerable moves the
				// remaining steps into memory, so the GalleryExtension constructor runs in
				// ordinary LINQ and SingleOrDefault again throws on more than one match.
				return m_RepoManager.CreateQuery<VSGalleryEntry>(includeTypeInQuery: true, includeSkuInQuery: true)
			                .Where(e => e.VsixID == VsixId)
			                .AsEnumerable()
			                .Select(x => new GalleryExtension(m_RepoManager, m_ExtensionManager, x))
			                .SingleOrDefault();
			}
		}

		public void RefreshExtensionManager()
		{
			//hardcoding the private refresh methods rather than relying on the IVs interfaces
			//we have to do that because the VS API does not give us a way to remove the extension from the list
			//which means that if you install another locla VSIX, then it'll block the in-place
			//update step (even with the VSIX actually uninstalled)

			//in order to avoid a new nuget package, we'll simply use reflection (that's easier also)

			Type extensionManagerType = m_ExtensionManager.GetType();
			// The name check protects the reflection below, which depends on a private method of
			// that concrete type.
			Aver.StringEquals("ExtensionManagerService", extensionManagerType.Name, matchCase: true, errorMessage: "Extension manager not the type we expected");
			var method = extensionManagerType.GetMethod("InitializeInstalledExtensions", BindingFlags.Instance | BindingFlags.NonPublic);
			//http://stackoverflow.com/questions/17622615/enumerate-all-installed-vs-2012-extensions
			var paths = (from installedExtension in m_ExtensionManager.GetInstalledExtensions() where !installedExtension.InstalledPerMachine && (installedExtension.State == EnabledState.Disabled || installedExtension.State == EnabledState.PendingDisable) select installedExtension.InstallPath).ToArray();
			method.Invoke(m_ExtensionManager, new object[] { paths, false });
		}
	}

	internal sealed class GalleryExtension : IGalleryExtension
	{
		private readonly IVsExtensionRepository m_Repository;
		private readonly IVsExtensionManager m_ExtensionManager;
		private readonly VSGalleryEntry m_GalleryExtension;
		/// <summary>
		/// Null until Download succeeds; Install and Version both behave differently depending on
		/// whether it is set.
		/// </summary>
		private IInstallableExtension m_InstallableExtension;

		internal GalleryExtension(IVsExtensionRepository repository, IVsExtensionManager extensionManager, VSGalleryEntry galleryExtension)
		{
			m_Repository = repository;
			m_ExtensionManager = extensionManager;
			m_GalleryExtension = galleryExtension;
		}

		public Version Version
		{
			get
			{
				// Before Download the version advertised by the gallery entry is reported;
				// afterwards, the version in the downloaded package's header.
				return m_InstallableExtension != null
					? m_InstallableExtension.Header.Version
					: m_GalleryExtension.NonNullVsixVersion;
			}
		}

		public void Download()
		{
			// Download may run only once per instance; a second call fails this assertion.
			Aver.Null(m_InstallableExtension, "Extension has already been downloaded");
			using (NetworkHelper.FixedServicePointManager)
			{
				m_InstallableExtension = m_Repository.Download(m_GalleryExtension);
			}
		}

		public void Install()
		{
			Aver.NotNull(m_InstallableExtension, "Must download extension before installing");
			using (NetworkHelper.FixedServicePointManager)
			{
				// perMachine false installs the extension for the current user only.
				m_ExtensionManager.Install(m_InstallableExtension, perMachine: false);
			}
		}
	}

	/// <summary>
	/// Snapshot of an installed extension's header data and enabled state, or an empty instance
	/// whose State is NotInstalled.
	/// </summary>
	internal sealed class LocalExtension : ILocalExtension
	{
		private IVsExtensionManager m_ExtensionManager;
		private IInstalledExtension m_Extension;

		public ExtensionState State { get; private set; }
		public Version Version { get; private set; }
		public string Name { get; private set; }
		public string Author { get; private set; }

		private LocalExtension()
		{
		}

		internal static ILocalExtension Uninstalled()
		{
			return new LocalExtension { State = ExtensionState.NotInstalled };
		}

		/// <summary>
		/// Any exception from action is swallowed and def returned, so one unreadable header field
		/// does not stop the snapshot from being built.
		/// </summary>
		private static T TryGetOrDefault<T>(Func<T> action, T def)
		{
			try
			{
				return action();
			}
			catch
			{
				return def;
			}
		}

		internal static ILocalExtension FromInstalledExtension(
			IVsExtensionManager extensionManager,
			IInstalledExtension extension)
		{
			// Each header field is read on its own; for example, if reading Header.Name throws,
			// Name becomes "<Unknown>" while Version and Author are still read normally.
			var local = new LocalExtension
			            {
							Version = TryGetOrDefault(() => extension.Header.Version, new Version()),
							Name = TryGetOrDefault(() => extension.Header.Name, "<Unknown>"),
							Author = TryGetOrDefault(()=>extension.Header.Author,"<Unknown>"),
							m_ExtensionManager = extensionManager,
							m_Extension = extension
			            };
			// Pending states are folded into the state they are moving toward; any other
			// EnabledState raises ArgumentOutOfRangeException.
			switch (extension.State)
			{
				case EnabledState.Enabled:
				case EnabledState.PendingEnable:
					local.State = ExtensionState.Enabled;
					break;
				case EnabledState.Disabled:
				case EnabledState.PendingDisable:
					local.State = ExtensionState.Disabled;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return local;
		}

		public void Uninstall()
		{
			// Instances from Uninstalled() have no manager or extension set, so this assertion is
			// what keeps them from reaching the call below.
			Aver.NotEquals(ExtensionState.NotInstalled, State, "Cannot uninstall extension which is not installed");
			m_ExtensionManager.Uninstall(m_Extension);
		}
	}
}
