/*
 * Prism aggregator event with a string payload for agent-related Windows notifications.
 */
using Prism.Events;

namespace InfrastructureShared.PrismEvents;

public class WindowsNotificationAgentEvent : PubSubEvent<string>
{
}
