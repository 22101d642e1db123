// Stand-in for Visual Studio, the host, which is not rebuilt: its component model and the
// SVsServiceProvider that it hands out, over a service container holding the shell and the
// solution build manager.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.HostStandIn
{
	/// <summary>
	/// The host's services for a solution of the given project files.
	/// </summary>
	public class Host
	{
		public Host(params string[] projectFiles)
		{
			BuildManager = new SolutionBuildManager(projectFiles);
			Services = new ServiceContainer();
			Services.AddService(typeof(SVsShell), new Shell(new OleServiceProvider(BuildManager)));
			Services.AddService(typeof(SVsSolutionBuildManager), BuildManager);
			ComponentModel = new ComponentModel(new HostServiceProvider(Services));
		}

		public SolutionBuildManager BuildManager { get; private set; }
		public ServiceContainer Services { get; private set; }
		public IComponentModel ComponentModel { get; private set; }
	}

	/// <summary>
	/// Hands out the host's SVsServiceProvider; nothing else is exported.
	/// </summary>
	public class ComponentModel : IComponentModel
	{
		private readonly SVsServiceProvider m_ServiceProvider;

		public ComponentModel(SVsServiceProvider serviceProvider)
		{
			m_ServiceProvider = serviceProvider;
		}

		public T GetService<T>() where T : class
		{
			return m_ServiceProvider as T;
		}

		public IEnumerable<T> GetExtensions<T>() where T : class { throw new NotSupportedException(); }
		public ComposablePartCatalog GetCatalog(string catalogName) { throw new NotSupportedException(); }
		public ComposablePartCatalog DefaultCatalog { get { throw new NotSupportedException(); } }
		public ICompositionService DefaultCompositionService { get { throw new NotSupportedException(); } }
		public ExportProvider DefaultExportProvider { get { throw new NotSupportedException(); } }
	}

	/// <summary>
	/// Keeps the host's provider in a non-public property, where a package may replace it.
	/// </summary>
	public class HostServiceProvider : SVsServiceProvider
	{
		public HostServiceProvider(IServiceProvider serviceProvider)
		{
			ServiceProvider = serviceProvider;
		}

		private IServiceProvider ServiceProvider { get; set; }

		public object GetService(Type serviceType)
		{
			return ServiceProvider.GetService(serviceType);
		}
	}
}
