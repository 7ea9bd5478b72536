/*
 * Contract for mapping operator ids to robot indexes and looking them up.
 */
namespace Torrovio.RpaService.Service.Services
{
	public interface IRobotMapperService
	{
		void MapOperatorIdToRobotIndex(string operatorId, int robotIndex);
		int GetRobotIndexByOperatorId(string operatorId);
	}
}
