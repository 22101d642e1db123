namespace ZalriLio.Neptune.VsAdapters
{
	using System;

	using Microsoft.VisualStudio.Shell;

	/// <summary>A package that hands its services to its helpers, since the SDK's GetService is protected.</summary>
	public abstract class ServiceGivingPackage : Package
	{
		internal object GetPackageService(Type serviceType)
		{
			return GetService(serviceType);
		}
	}
}
