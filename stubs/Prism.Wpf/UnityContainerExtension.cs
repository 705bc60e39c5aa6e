// Stand-in for Prism.Unity's container adapter: Prism's container abstractions over the Unity container.
using Prism.Ioc;
using Unity;

namespace Prism.Unity;

internal sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
{
    public UnityContainerExtension(IUnityContainer container) => Instance = container;

    public IUnityContainer Instance { get; }

    public void Register(Type from, Type to, string name) => Instance.RegisterType(from, to, name);

    public T Resolve<T>() => Instance.Resolve<T>();
}
