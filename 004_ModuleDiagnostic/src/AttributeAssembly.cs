/*
 * Registers the module with the host through an assembly-level attribute that gives its default
 * view, namespace, module class, signature, menu label, icon and menu region; the attribute class
 * only passes these on to CustomAttributeAssembly.
 */
using InfrastructureShared.Models;
using ModuleDiagnostic;

// The app's menu shows "Diagnósticos" for PrismModuleDiagnostic whatever the menu name.
[assembly: AttributeAssembly("DiagnosticMainView", "ModuleDiagnostic", "PrismModuleDiagnostic",
    "82992d45-a6ed-4f2f-9d17-641787dfd0f4", "Diagnósticos", "diagnostic.png", "Bottom")]

namespace ModuleDiagnostic;

public class AttributeAssembly(string defaultPageView, string namespaceProject, string moduleClassName, string signature, string menuName, string menuIconName, string menuRegion) :
    CustomAttributeAssembly(defaultPageView, namespaceProject, moduleClassName, signature, menuName, menuIconName, menuRegion)
{

}
