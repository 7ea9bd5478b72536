/*
 * Contract for a heartbeat service that starts asynchronously, reporting success, and stops.
 */
using System.Threading.Tasks;

namespace Torrovio.RpaService.Service.Services
{
	public interface IHeartbeatService
	{
		Task<bool> Start();
		void Stop();
	}
}
