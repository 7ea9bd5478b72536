/*
 * Internal contract for a service with synchronous Start and Stop.
 */
namespace Torrovio.RpaService.Service.Services
{
	interface IRpaService
	{
		void Start();
		void Stop();
	}
}
