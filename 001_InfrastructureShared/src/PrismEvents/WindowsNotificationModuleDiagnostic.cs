/*
 * Prism aggregator event with a string payload for diagnostic module Windows notifications.
 */
using Prism.Events;

namespace InfrastructureShared.PrismEvents;

public class WindowsNotificationModuleDiagnostic : PubSubEvent<string>
{
}
