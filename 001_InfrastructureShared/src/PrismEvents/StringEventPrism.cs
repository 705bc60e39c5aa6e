/*
 * Prism aggregator event carrying a plain string payload for general-purpose messages.
 */
using Prism.Events;
namespace InfrastructureShared.PrismEvents;
public class StringEventPrism : PubSubEvent<string>
{
}
