using System.Linq;

namespace ControlCenterSollelor.Models
{
    /// <summary>
    /// Describes a module as recorded in its assembly attributes. The constructor only copies its
    /// four arguments and does not validate them.
    /// </summary>
    internal class ModulesAttributes
    {
        public ModulesAttributes(string companyName, string moduleName, string prismModuleName, string signature)
        {
            CompanyName = companyName;
            ModuleName = moduleName;
            PrismModuleName = prismModuleName;
            Signature = signature;
        }
        public string CompanyName { get; set; } // company name that is registered on the AssemblyInfo .NET dll
        public string ModuleName { get; set; } // module name that is registered on the AssemblyInfo .NET dll
        public string PrismModuleName { get; set; } // prism modules name inside the AssemblyInfo .NET dll
        public string Signature { get; set; } // signature from the file that value must be the same as the value on the modules info namings from InfrastructureShared - Constants - ModulesSignatures. The signature is use to check for file integrity 
    }
}
