/*
 * Declares the package's tool window, with an empty pane titled "Test Explorer" and a fixed Guid.
 */
namespace ZalriLio.Neptune.TestExplorer
{
	using System.Runtime.InteropServices;

	using Microsoft.VisualStudio.Shell;

	/// <summary>The package's tool window.</summary>
	[Guid("5a3d2f4e-8c1b-4e7a-9d6f-2b8e4c1a7f30")]
	public class TestExplorerWindowPane : ToolWindowPane
	{
		public TestExplorerWindowPane() : base(null)
		{
			Caption = "Test Explorer";
		}
	}
}
