using InfrastructureShared.Models;
using ModuleDiagnostic;

// The app's menu shows "Diagnósticos" for PrismModuleDiagnostic whatever the menu name.
[assembly: AttributeAssembly("DiagnosticMainView", "ModuleDiagnostic", "PrismModuleDiagnostic",
    "82992d45-a6ed-4f2f-9d17-641787dfd0f4", "Diagnósticos", "diagnostic.png", "Bottom")]

namespace ModuleDiagnostic;

/// <summary>
/// Adds nothing and passes all seven values unchanged to CustomAttributeAssembly.
/// </summary>
public class AttributeAssembly(string value1, string value2, string value3, string value4, string value5, string value6, string value7) :
    CustomAttributeAssembly(value1, value2, value3, value4, value5, value6, value7)
{

}
