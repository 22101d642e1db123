/*
 * Holds the state shared by the build-manager wrappers for one adapter: the
 * ForceBuildsToAppearSuccessful flag, PretendBuildRequested raised by PretendTheresBeenABuild, and
 * SolutionBuildStarted raised by FireSolutionBuildStarted. Its constructor takes the
 * SVsServiceProvider from the component model and puts an InterceptingServiceProvider, built from
 * that object's existing provider and this adapter, in its place.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.Neptune.Specific.Vs10.VsAdapters
{
	internal class VsAdapter : IVsAdapter
	{
		private EventHandler m_PretendBuildRequested;
		private EventHandler<CancelEventArgs> m_SolutionBuildStarted = delegate { };

		public VsAdapter(IComponentModel componentModel)
		{
			// unbelievably nasty hackery
			var svsServiceProvider = componentModel.GetService<SVsServiceProvider>();
			var svsServiceProviderType = svsServiceProvider.GetType();
			// Reads and then replaces the non-public instance property ServiceProvider by
			// reflection. If the runtime type has no such property, serviceProviderField is null
			// and the next line throws NullReferenceException.
			var serviceProviderField = svsServiceProviderType.GetProperty("ServiceProvider", BindingFlags.NonPublic | BindingFlags.Instance);
			var underlyingServiceProvider = (IServiceProvider)serviceProviderField.GetValue(svsServiceProvider, null);
			var interceptingServiceProvider = new InterceptingServiceProvider(underlyingServiceProvider, this);
			serviceProviderField.SetValue(svsServiceProvider, interceptingServiceProvider, null);
		}

		public bool ForceBuildsToAppearSuccessful { get; set; }

		public event EventHandler PretendBuildRequested
		{
			// This add is lock-free: it combines with a snapshot and publishes only if the field
			// still holds that snapshot, retrying when another thread changed it in between.
			// Remove and the SolutionBuildStarted accessors work the same way.
			add
			{
				EventHandler startValue, wantedValue;
				do
				{
					startValue = m_PretendBuildRequested;
					wantedValue = (EventHandler)Delegate.Combine(startValue, value);
				}
				while (startValue != System.Threading.Interlocked.CompareExchange(ref m_PretendBuildRequested, wantedValue, startValue));
			}
			remove
			{
				EventHandler startValue, wantedValue;
				do
				{
					startValue = m_PretendBuildRequested;
					wantedValue = (EventHandler)Delegate.Remove(startValue, value);
				}
				while (startValue != System.Threading.Interlocked.CompareExchange(ref m_PretendBuildRequested, wantedValue, startValue));
			}
		}
		public void PretendTheresBeenABuild()
		{
			// Copying the field first stops a concurrent remove from making it null between the
			// check and the call. Handlers run in subscription order on the calling thread.
			var handler = m_PretendBuildRequested;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public event EventHandler<CancelEventArgs> SolutionBuildStarted
		{
			add
			{
				EventHandler<CancelEventArgs> startValue, wantedValue;
				do
				{
					startValue = m_SolutionBuildStarted;
					wantedValue = (EventHandler<CancelEventArgs>)Delegate.Combine(startValue, value);
				}
				while (startValue != System.Threading.Interlocked.CompareExchange(ref m_SolutionBuildStarted, wantedValue, startValue));
			}
			remove
			{
				EventHandler<CancelEventArgs> startValue, wantedValue;
				do
				{
					startValue = m_SolutionBuildStarted;
					wantedValue = (EventHandler<CancelEventArgs>)Delegate.Remove(startValue, value);
				}
				while (startValue != System.Threading.Interlocked.CompareExchange(ref m_SolutionBuildStarted, wantedValue, startValue));
			}
		}
		public void FireSolutionBuildStarted(object o, CancelEventArgs cancelEventArgs)
		{
			var handler = m_SolutionBuildStarted;
			if (handler != null)
			{
				handler(o, cancelEventArgs);
			}
		}
	}
}
