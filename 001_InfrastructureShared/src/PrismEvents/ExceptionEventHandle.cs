/*
 * Prism aggregator event whose payload is an Exception, for sharing errors between modules.
 */
using Prism.Events;
namespace InfrastructureShared.PrismEvents;

public class ExceptionEventHandle : PubSubEvent<Exception>
{
}
