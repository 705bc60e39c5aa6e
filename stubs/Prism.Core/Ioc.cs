// Stand-in for Prism's container abstractions (Prism.Ioc), which are not served by the registry.
namespace Prism.Ioc;

/// <summary>What the application and its modules register before the shell is created.</summary>
public interface IContainerRegistry
{
    /// <summary>Registers <paramref name="to"/> as <paramref name="from"/> under <paramref name="name"/>.</summary>
    void Register(Type from, Type to, string name);
}

public interface IContainerProvider
{
    /// <summary>Builds T, its constructor's parameters resolved from the container.</summary>
    T Resolve<T>();
}
