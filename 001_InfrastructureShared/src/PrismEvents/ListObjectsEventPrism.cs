/*
 * Prism aggregator event whose payload is a list of untyped object pairs.
 */
using Prism.Events;
namespace InfrastructureShared.PrismEvents;
public class ListObjectsEventPrism : PubSubEvent<List<(object, object)>>
{
}
