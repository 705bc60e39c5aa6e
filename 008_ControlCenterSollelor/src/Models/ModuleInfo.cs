namespace ControlCenterSollelor.Models;

/// <summary>
/// Class used to store informations from the modules that are listed inside the appsettings
/// </summary>
internal class ModuleInfo
{
    /// <summary>
    /// Instanciates a new moduleInfo
    /// </summary>
    public ModuleInfo(string pathDll, string defaultPageView, string namespaceProject, string moduleClassName, string signature, string menuName, string menuIconName, string menuRegion)
    {
        // Values are stored as given, without validation.
        PathDll = pathDll;
        DefaultPageView = defaultPageView;
        NamespaceProject = namespaceProject;
        ModuleClassName = moduleClassName;
        Signature = signature;
        MenuName = menuName;
        MenuIconName = menuIconName;
        MenuRegion = menuRegion;
    }

    // Properties
    public string PathDll { get; set; }                 // base path to the .NET dll module
    public string DefaultPageView { get; set; }         // default view accepted on the module
    public string NamespaceProject { get; set; }        // module's namespace (should be the same value found on InfrastructureShared - Constants - ModulesSignatures)
    /// <summary>
    /// The same name is the lookup key in AssemblyModuleInfo, must match the menu ToggleButton's
    /// Name, and selects the menu icons.
    /// </summary>
    public string ModuleClassName { get; set; }         // name of the prism module class (appConfig)
    /// <summary>
    /// GetModuleInfoBySignature and the notification event routing both compare this value by exact
    /// string equality.
    /// </summary>
    public string Signature { get; set; }              // signature from the file that value must be the same as the value on the modules info namings from InfrastructureShared - Constants - ModulesSignatures. The signature is use to check for file integrity 
    public string MenuName { get; set; }               // name of the menu item 
    public string MenuIconName { get; set; }               // name of the menu item icon
    public string MenuRegion { get; set; }              // number used to control the order that the menu items on the navbar  
}
