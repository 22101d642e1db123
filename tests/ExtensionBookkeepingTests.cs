/*
 * Checks the rules of LocalExtension and GalleryExtension against Moq mocks of the host's
 * extension manager and repository, running each case once for the Vs10 part and once for the Vs12
 * part. FromInstalled and Gallery pick the part by name, and the mocks record what reaches the
 * manager. Covered are the mapping of installed states and header values, the defaults when the
 * header throws, uninstalling, and the download-then-install order of a gallery entry.
 */
extern alias Vs10;
extern alias Vs12;

using System;
using Microsoft.VisualStudio.ExtensionManager;
using Moq;
using Xunit;
using ZalriLio.Neptune.SpecificBase;
using Vs10BookKeeping = Vs10::ZalriLio.Neptune.Specific.Vs10.BookKeeping;
using Vs12BookKeeping = Vs12::ZalriLio.Neptune.Specific.Vs10.BookKeeping;

namespace ZalriLio.Neptune.Tests
{
	/// <summary>
	/// The rules of LocalExtension and GalleryExtension, in both host-version parts.
	/// </summary>
	public class ExtensionBookkeepingTests
	{
		private readonly Mock<IVsExtensionManager> m_Manager = new Mock<IVsExtensionManager>();
		private readonly Mock<IVsExtensionRepository> m_Repository = new Mock<IVsExtensionRepository>();

		/// <summary>
		/// Any part name other than "Vs10" selects the Vs12 part.
		/// </summary>
		private ILocalExtension FromInstalled(string part, IInstalledExtension extension)
		{
			return part == "Vs10"
				? Vs10BookKeeping.LocalExtension.FromInstalledExtension(m_Manager.Object, extension)
				: Vs12BookKeeping.LocalExtension.FromInstalledExtension(m_Manager.Object, extension);
		}

		private IGalleryExtension Gallery(string part, VSGalleryEntry entry)
		{
			// The cast gives both branches of the conditional the interface as their common type.
			return part == "Vs10"
				? (IGalleryExtension)new Vs10BookKeeping.GalleryExtension(m_Repository.Object, m_Manager.Object, entry)
				: new Vs12BookKeeping.GalleryExtension(m_Repository.Object, m_Manager.Object, entry);
		}

		private static Mock<IInstalledExtension> Installed(EnabledState state)
		{
			var extension = new Mock<IInstalledExtension>();
			extension.Setup(x => x.State).Returns(state);
			// Moq's recursive setup also creates the Header mock, so only Version is set on it.
			extension.Setup(x => x.Header.Version).Returns(new Version(2, 1));
			return extension;
		}

		[Theory]
		[InlineData("Vs10", EnabledState.PendingEnable, ExtensionState.Enabled)]
		[InlineData("Vs10", EnabledState.Disabled, ExtensionState.RestartRequired)]
		[InlineData("Vs12", EnabledState.Enabled, ExtensionState.Enabled)]
		[InlineData("Vs12", EnabledState.PendingDisable, ExtensionState.Disabled)]
		public void InstalledStateIsMappedAndHeaderRead(string part, EnabledState state, ExtensionState expected)
		{
			var local = FromInstalled(part, Installed(state).Object);

			Assert.Equal(expected, local.State);
			Assert.Equal(new Version(2, 1), local.Version);
		}

		[Theory]
		[InlineData("Vs10")]
		[InlineData("Vs12")]
		public void StateOutsideEnabledStateThrows(string part)
		{
			// 42 lies outside EnabledState's four values, 0 to 3, and the mapping rejects it
			// instead of guessing.
			Assert.Throws<ArgumentOutOfRangeException>(() => FromInstalled(part, Installed((EnabledState)42).Object));
		}

		[Theory]
		[InlineData("Vs10")]
		[InlineData("Vs12")]
		public void HeaderThatThrowsGivesDefaults(string part)
		{
			var extension = Installed(EnabledState.Enabled);
			extension.Setup(x => x.Header).Throws<InvalidOperationException>();

			var local = FromInstalled(part, extension.Object);

			// A header that throws gives version 0.0 and "<Unknown>" for name and author instead
			// of failing.
			Assert.Equal(new Version(), local.Version);
			Assert.Equal("<Unknown>", local.Name);
			Assert.Equal("<Unknown>", local.Author);
		}

		[Theory]
		[InlineData("Vs10")]
		[InlineData("Vs12")]
		public void UninstallHandsTheInstalledExtensionToTheManager(string part)
		{
			var extension = Installed(EnabledState.Enabled).Object;

			FromInstalled(part, extension).Uninstall();

			// The manager gets the same installed object that was wrapped, exactly once.
			m_Manager.Verify(x => x.Uninstall(extension), Times.Once());
		}

		[Fact]
		public void UninstallOfThePlaceholderThrows()
		{
			// The NotInstalled placeholder has nothing to hand to the manager, so Uninstall
			// throws.
			Assert.Throws<InvalidOperationException>(() => Vs10BookKeeping.LocalExtension.Uninstalled().Uninstall());
			Assert.Throws<InvalidOperationException>(() => Vs12BookKeeping.LocalExtension.Uninstalled().Uninstall());
		}

		[Theory]
		[InlineData("Vs10")]
		[InlineData("Vs12")]
		public void DownloadThenInstallInstallsTheDownloadPerUser(string part)
		{
			var entry = new VSGalleryEntry { NonNullVsixVersion = new Version(3, 0) };
			var downloaded = new Mock<IInstallableExtension>();
			downloaded.Setup(x => x.Header.Version).Returns(new Version(3, 1));
			m_Repository.Setup(x => x.Download(entry)).Returns(downloaded.Object);
			var gallery = Gallery(part, entry);

			// Before Download, Version comes from the gallery entry (3.0); afterwards it comes
			// from the downloaded header (3.1).
			Assert.Equal(new Version(3, 0), gallery.Version);
			gallery.Download();
			Assert.Equal(new Version(3, 1), gallery.Version);
			gallery.Install();

			// Install passes the downloaded extension with perMachine false, so the install is per
			// user.
			m_Manager.Verify(x => x.Install(downloaded.Object, false), Times.Once());
		}

		[Theory]
		[InlineData("Vs10")]
		[InlineData("Vs12")]
		public void DownloadAndInstallKeepTheirOrder(string part)
		{
			m_Repository.Setup(x => x.Download(It.IsAny<VSGalleryEntry>())).Returns(new Mock<IInstallableExtension>().Object);
			var gallery = Gallery(part, new VSGalleryEntry());

			// Install before Download throws, and so does a second Download; neither failure
			// reaches the manager's Install.
			Assert.Throws<InvalidOperationException>(() => gallery.Install());
			gallery.Download();
			Assert.Throws<InvalidOperationException>(() => gallery.Download());
			m_Manager.Verify(x => x.Install(It.IsAny<IInstallableExtension>(), It.IsAny<bool>()), Times.Never());
		}
	}
}
