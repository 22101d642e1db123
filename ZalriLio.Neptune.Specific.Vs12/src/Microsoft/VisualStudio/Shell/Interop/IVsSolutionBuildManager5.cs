/*
 * Declares the COM interface IVsSolutionBuildManager5 for interop. It has advise and unadvise
 * pairs, using cookies, for IVsUpdateSolutionEvents4 and IVsUpdateSolutionEventsAsync listeners,
 * and a lookup by project GUID that returns a canonical configuration name.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("75D64352-C2F9-4BF8-9C89-57CFE548BF75")]
	[TypeIdentifier]
	public interface IVsSolutionBuildManager5
	{
		/// <summary>
		/// These four void methods have no PreserveSig, so a failing HRESULT comes out as an
		/// exception. The cookie that each advise returns is what its matching unadvise needs.
		/// </summary>
		void AdviseUpdateSolutionEvents4(
			[In]
			[MarshalAs(UnmanagedType.Interface)]
			IVsUpdateSolutionEvents4 pIVsUpdateSolutionEvents4,
			out uint pdwCookie);

		void UnadviseUpdateSolutionEvents4([In] uint dwCookie);

		void AdviseUpdateSolutionEventsAsync(
			[In]
			[MarshalAs(UnmanagedType.Interface)]
			IVsUpdateSolutionEventsAsync pIVsUpdateSolutionEventsAsync,
			out uint pdwCookie);

		void UnadviseUpdateSolutionEventsAsync([In] uint dwCookie);

		/// <summary>
		/// With PreserveSig the HRESULT comes back as the return value, and the name arrives as a
		/// BSTR marshalled to a string.
		/// </summary>
		[PreserveSig]
		int FindActiveProjectCfgName(
			[In] ref Guid rguidProjectID,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrProjectCfgCanonicalName);
	}
}
