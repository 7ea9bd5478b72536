/*
 * Reserves a session id within a min to max range, and frees one reservation or all of them.
 */
namespace RaltaRix.AutomationBroker;

public interface IDynamicSessionManagementService
{
    int RequestSessionReservation(int sessionId, int minSessionId, int maxSessionId);

    void FreeSessionReservation(int sessionId);

    void FreeAllSessionReservations();
}
