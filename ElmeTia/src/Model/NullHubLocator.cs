/*
 * An IHubLocator that never finds a hub: the background search does nothing, each search completes
 * with false, and HubLocated is never raised.
 */
using System;
using System.Threading.Tasks;
using ElmeTia.Model.DeviceDiscovery;

namespace ElmeTia.Model
{
	public class NullHubLocator : IHubLocator
	{
		public event EventHandler HubLocated;

		public void BeginBackgroundSearch()
		{
		}

		public Task<bool> SearchForHubAsync()
		{
			return Task.FromResult(false);
		}
	}
}
