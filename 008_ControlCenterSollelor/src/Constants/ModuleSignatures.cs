/*
 * Keeps a fixed table of known modules, each entry built from two vendor or module names, a Prism
 * name and one of the UUID signature constants below. ValidateSignature looks an entry up by
 * signature and checks the caller's class name against that entry's PrismModuleName. It either
 * returns the given name or throws ModuleSignatureException or PrismModuleNameException, so
 * callers use it as a gate before accepting a module.
 */
using System.Collections.Generic;
using System.Linq;
using ControlCenterSollelor.Exceptions;
using ControlCenterSollelor.Models;

namespace ControlCenterSollelor.Constants;

internal static class ModuleSignatures
{
    public const string UuidModuleSettings = "5e7dd40d-59eb-4712-a960-718a5fd4a321";

    public const string UuidModuleScheduler = "e5004a7d-60cd-43ee-9715-588f9d11c7b1";

    public const string UuidModuleDriverUp = "cc1bbeca-f62b-45b1-b817-a9a96967cfc1";

    public const string UuidModuleAgent = "c120f80f-6a9e-4e3c-83af-40f9835d8bf1";

    public const string UuidModuleHub = "d8c174d8-73d8-404a-a47e-dbe67ef6a3ee";

    public const string UuidModuleHome = "920bf1e8-776a-48a5-80bc-fe838b564704";

    public const string UuidModuleDiagnostic = "82992d45-a6ed-4f2f-9d17-641787dfd0f4";

    public const string UuidModuleEnergyManagement = "281e4e46-9931-46c5-8365-3a042f345f40";

    /// <summary>
    /// Every signature in this list is distinct, so a lookup by signature matches at most one
    /// entry.
    /// </summary>
    private static readonly List<ModulesAttributes> Modules =
    [
        new("SELTAREN", "ModuleSettings", "PrismModuleSettings", UuidModuleSettings),
        new("SELTAREN", "ModuleScheduler", "PrismModuleScheduler", UuidModuleScheduler),
        new("SELTAREN", "DriverUp", "PrismModuleDriverUp", UuidModuleDriverUp),
        new("SELTAREN", "ModuleAgent", "PrismModuleAgent", UuidModuleAgent),
        new("SELTAREN", "ModuleHub", "PrismModuleHub", UuidModuleHub),
        new("SELTAREN", "ModuleHome", "PrismModuleHome", UuidModuleHome),
        new("Mivirio", "ModuleDiagnostic", "PrismModuleDiagnostic", UuidModuleDiagnostic),
        new("Mivirio", "ModuleEnergyManagement", "PrismModuleEnergyManagement", UuidModuleEnergyManagement)
    ];

    public static string? ValidateSignature(string signature, string moduleClassName)
    {
        // The match is exact and case-sensitive, and an unknown signature leaves module null.
        var module = Modules.FirstOrDefault(x => x.Signature == signature);

        if (module == null) throw new ModuleSignatureException();

        // The string comparison is ordinal and case-sensitive, and a null moduleClassName also
        // fails it and throws.
        if (!module.PrismModuleName.Equals(moduleClassName)) throw new PrismModuleNameException();

        // The only return path gives back the argument unchanged, so a caller never receives null
        // from a successful check.
        return moduleClassName;
    }
}
