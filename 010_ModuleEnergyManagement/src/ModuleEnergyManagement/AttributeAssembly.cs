using InfrastructureShared.Models;
using ModuleEnergyManagement;

// What the app reads to load this module (008 App.xaml.cs): the signature is the one 008's
// ModuleSignatures knows for PrismModuleEnergyManagement; "Top" puts it in the upper menu panel.
[assembly: AttributeAssembly("EnergyManagementMainView", "ModuleEnergyManagement", "PrismModuleEnergyManagement",
    "281e4e46-9931-46c5-8365-3a042f345f40", "Gestão de Energia", "battery.png", "Top")]

namespace ModuleEnergyManagement;

/// <summary>
/// Adds nothing and passes all seven values unchanged to CustomAttributeAssembly.
/// </summary>
public class AttributeAssembly(string defaultPageView, string namespaceProject, string moduleClassName, string signature, string menuName, string menuIconName, string menuRegion) :
    CustomAttributeAssembly(defaultPageView, namespaceProject, moduleClassName, signature, menuName, menuIconName, menuRegion)
{

}
