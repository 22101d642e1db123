/*
 * Looks up one extension, identified by a fixed VSIX id, through the Visual Studio extension
 * manager and extension repository services, and wraps what it finds. ExtensionManager fetches
 * both services once when it is constructed. GetLocalExtension turns the installed copy into a
 * LocalExtension, or returns one marked NotInstalled. MaybeGetVsGalleryEntry turns the gallery
 * entry into a GalleryExtension that holds both services. A GalleryExtension must be downloaded
 * before it is installed, and RefreshExtensionManager makes the manager reload its installed list
 * by calling a non-public method through reflection.
 */
using System;
using System.Linq;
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
        /// The same id is matched against the installed header's Identifier and the gallery entry's
        /// VsixID, so both lookups find the same extension.
        /// </summary>
        private const string VsixId = "f24f7b36-d9bc-4669-b6ef-1330e3631cc1";

        private readonly IVsExtensionManager m_ExtensionManager;
        private readonly IVsExtensionRepository m_RepoManager;

        public ExtensionManager()
        {
            // The "as" casts leave a field null, instead of throwing here, when a service is
            // missing or is of another type.
            m_ExtensionManager = Package.GetGlobalService(typeof(SVsExtensionManager)) as
                                 IVsExtensionManager;
            m_RepoManager = Package.GetGlobalService(typeof(SVsExtensionRepository)) as
                            IVsExtensionRepository;
        }

        public ILocalExtension GetLocalExtension()
        {
            var installedExtensions = m_ExtensionManager.GetInstalledExtensions()
                .Where(ext => ext.Header.Identifier == VsixId);
            // SingleOrDefault returns null when no installed extension has the id, which leads to
            // the NotInstalled result; it throws when more than one has it.
            var extension = installedExtensions.SingleOrDefault();
            if (extension != null)
            {
                return LocalExtension.FromInstalledExtension(m_ExtensionManager, extension);
            }
            return LocalExtension.Uninstalled();
        }

        public IGalleryExtension MaybeGetVsGalleryEntry()
        {
            // The repository query runs inside a using block over
            // NetworkHelper.FixedServicePointManager, so the object it returns is disposed once
            // the network work here ends.
            using (NetworkHelper.FixedServicePointManager)
            {
                // AsEnumerable makes the Select and SingleOrDefault below run as in-memory LINQ
                // rather than as part of the repository query.
                var entries = m_RepoManager.CreateQuery<VSGalleryEntry>(true, true).Where(e => e.VsixID == VsixId).AsEnumerable();


                // SingleOrDefault enumerates the query here, inside the using block; it returns
                // null when the gallery has no entry and throws when it has more than one.
                return entries.Select(x => new GalleryExtension(m_RepoManager, m_ExtensionManager, x)).
                    SingleOrDefault();
            }
        }

        public void RefreshExtensionManager()
        {
            var type = m_ExtensionManager.GetType();
            // The reflection below looks for a method on this one concrete class, so the check
            // stops with this message when the service is of any other type.
            Aver.StringEquals("ExtensionManagerService", type.Name, true,
                              "Extension manager not the type we expected");
            var method = type.GetMethod("InitializeInstalledExtensions",
                                        BindingFlags.Instance | BindingFlags.NonPublic);

            // Only per-user extensions that are Disabled or PendingDisable are selected; their
            // install paths become the first argument of the non-public method, and false is the
            // second.
            var installedPaths = m_ExtensionManager.GetInstalledExtensions().Where(
                x =>
                !x.InstalledPerMachine &&
                (x.State == EnabledState.Disabled || x.State == EnabledState.PendingDisable)).Select
                (x => x.InstallPath).ToArray();

            method.Invoke(m_ExtensionManager, new object[] { installedPaths, false });
        }
    }

    internal sealed class GalleryExtension : IGalleryExtension
    {
        private readonly IVsExtensionRepository m_Repository;
        private readonly IVsExtensionManager m_ExtensionManager;
        private readonly VSGalleryEntry m_GalleryExtension;
        /// <summary>
        /// Stays null until Download succeeds, and serves as the record of whether the package has
        /// been fetched.
        /// </summary>
        private IInstallableExtension m_InstallableExtension;

        internal GalleryExtension(IVsExtensionRepository repository, IVsExtensionManager extensionManager,
                                  VSGalleryEntry galleryExtension)
        {
            m_Repository = repository;
            m_ExtensionManager = extensionManager;
            m_GalleryExtension = galleryExtension;
        }

        public Version Version
        {
            get
            {
                // After a download, the version comes from the downloaded package's header rather
                // than from the gallery entry's NonNullVsixVersion.
                if (m_InstallableExtension != null)
                    return m_InstallableExtension.Header.Version;
                return m_GalleryExtension.NonNullVsixVersion;
            }
        }

        public void Download()
        {
            // Download may run only once per instance, because a second call would replace the
            // package already stored.
            Aver.Null(m_InstallableExtension, "Extension has already been downloaded");
            using (NetworkHelper.FixedServicePointManager)
                m_InstallableExtension = m_Repository.Download(m_GalleryExtension);
        }

        public void Install()
        {
            // Install needs the package that Download stored, so the call order is Download first,
            // then Install.
            Aver.NotNull(m_InstallableExtension, "Must download extension before installing");
            using (NetworkHelper.FixedServicePointManager)
                m_ExtensionManager.Install(m_InstallableExtension, false);
        }
    }

    /// <summary>
    /// Holds a read-once snapshot of an installed extension; an instance made by Uninstalled has
    /// only State set, with the manager, extension, version, name and author left null.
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
        /// Catches any exception from the action and returns def instead, so one header value that
        /// cannot be read does not stop the others.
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

        internal static ILocalExtension FromInstalledExtension(IVsExtensionManager extensionManager,
                                                               IInstalledExtension extension)
        {
            // For example, if reading Header.Name throws, Name becomes "<Unknown>" while Version
            // and Author are still read from the header.
            var localExtension = new LocalExtension
                                 {
                                     Version = TryGetOrDefault(() => extension.Header.Version, new Version()),
                                     Name = TryGetOrDefault(() => extension.Header.Name, "<Unknown>"),
                                     Author = TryGetOrDefault(() => extension.Header.Author, "<Unknown>"),
                                     m_ExtensionManager = extensionManager,
                                     m_Extension = extension
                                 };
            // Pending states are folded into the state they are heading to: Enabled and
            // PendingEnable map to Enabled, while Disabled and PendingDisable map to
            // RestartRequired. Any other state throws ArgumentOutOfRangeException.
            switch (extension.State)
            {
                case EnabledState.Enabled:
                case EnabledState.PendingEnable:
                    localExtension.State = ExtensionState.Enabled;
                    break;

                case EnabledState.Disabled:
                case EnabledState.PendingDisable:
                    localExtension.State = ExtensionState.RestartRequired;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return localExtension;
        }

        public void Uninstall()
        {
            // Only instances built by FromInstalledExtension have a manager and an extension set,
            // and this check turns away instances built by Uninstalled.
            Aver.NotEquals(ExtensionState.NotInstalled, State, "Cannot uninstall extension which is not installed");
            m_ExtensionManager.Uninstall(m_Extension);
        }
    }
}
