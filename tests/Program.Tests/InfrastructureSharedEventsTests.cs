using InfrastructureShared.PrismEvents;
using Prism.Events;

namespace Program.Tests;

public class InfrastructureSharedEventsTests
{
    [Fact]
    public void PublishedPayload_ReachesEverySubscriberOfThatEventTypeOnly()
    {
        IEventAggregator aggregator = new EventAggregator();
        var diagnostic = new List<string>();
        var energy = new List<string>();
        aggregator.GetEvent<WindowsNotificationModuleDiagnostic>().Subscribe(diagnostic.Add);
        aggregator.GetEvent<WindowsNotificationModuleDiagnostic>().Subscribe(p => diagnostic.Add("second " + p));
        aggregator.GetEvent<WindowsNotificationModuleEnergyManagement>().Subscribe(energy.Add);

        aggregator.GetEvent<WindowsNotificationModuleDiagnostic>().Publish("run");

        Assert.Equal(new[] { "run", "second run" }, diagnostic);
        Assert.Empty(energy);
    }
}
