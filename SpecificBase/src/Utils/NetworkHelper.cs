using System;
using System.Net;

namespace ZalriLio.Neptune.Utils
{
	public static class NetworkHelper
	{
		/// <summary>
		/// A scope for the gallery's network calls: Expect100Continue is off inside it, and the
		/// value found at its start is put back when it is disposed.
		/// </summary>
		public static IDisposable FixedServicePointManager
		{
			get { return new ServicePointManagerScope(); }
		}

		private sealed class ServicePointManagerScope : IDisposable
		{
			private readonly bool m_Expect100Continue;

			public ServicePointManagerScope()
			{
				m_Expect100Continue = ServicePointManager.Expect100Continue;
				ServicePointManager.Expect100Continue = false;
			}

			public void Dispose()
			{
				ServicePointManager.Expect100Continue = m_Expect100Continue;
			}
		}
	}
}
