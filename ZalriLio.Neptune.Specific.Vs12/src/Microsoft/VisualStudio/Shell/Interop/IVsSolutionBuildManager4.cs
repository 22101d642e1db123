/*
 * Declares the COM interface IVsSolutionBuildManager4 for interop, with a single method that takes
 * one project hierarchy. PreserveSig makes that method return its HRESULT as an int instead of
 * throwing.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("2C07342B-BA98-4235-983C-8638391A420A")]
	[TypeIdentifier]
	public interface IVsSolutionBuildManager4
	{
		[PreserveSig]
		int UpdateProjectDependencies([In] [MarshalAs(UnmanagedType.Interface)] IVsHierarchy pHier);
	}
}
