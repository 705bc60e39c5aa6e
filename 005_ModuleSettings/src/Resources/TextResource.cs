/*
 * Central string source for the settings module. The fixed constants are compared against registry
 * values and control captions. The Uri properties point at license and privacy documents. Every
 * other property forwards to the localized Text resources and re-reads them on each access instead
 * of caching them.
 */
namespace ModuleSettings.Resources;

internal static class TextResource
{
    #region Constantes de valores estáticos

    /// <summary>
    /// StringTrue and StringFalse are the literal values ProxyService writes to the ActiveProxy key
    /// and SettingsView compares against. A port equal to StringZero is treated as no port.
    /// </summary>
    public const string StringZero = "0";
    public const string StringFalse = "false";
    public const string StringTrue = "true";
    /// <summary>
    /// These are matched against the stored protocol value to select HttpField index 1 or 2.
    /// </summary>
    public const string Http = "Http";
    public const string Https = "Https";

    /// <summary>
    /// Each of these getters builds a new Uri instance on every access.
    /// </summary>
    public static Uri LinkPrism => new ("https://cdn.prismlibrary.com/downloads/prism_license.pdf");
    public static Uri LinkMontserrat => new ("https://www.fontsquirrel.com/license/montserrat");
    public static Uri LinkWpfUi => new ("https://github.com/lepoco/wpfui?tab=MIT-1-ov-file");
    public static Uri LinkUserPrivacy => new ("https://privacy.example");
    public static Uri LinkIpdt => new ("https://cdrdv2-public.intel.com/840386/intel-eula--distribution-only-.pdf");

    public const string Sollelor = "© Exemplo S.A. Todos os direitos reservados. CNPJ 00.000.000/0000-00 - Rua" +
                                      " Exemplo, 100 - Cidade/UF - Cep 00000-000";
    #endregion

    #region Text do template

    public static string Error => Text.Error;

    public static string ProxyVerifyForm => Text.ProxyVerifyForm;


    public static string Success => Text.Success;

    public static string FormSaved => Text.FormSaved;

    /// <summary>
    /// No and Yes are the switch captions that stand for its state. SaveProxy compares against
    /// Text.No directly, so this property must keep returning exactly that text.
    /// </summary>
    public static string No => Text.No;

    public static string Yes => Text.Yes;

    #endregion

    #region Textos da página

    public static string Configuration => Text.Configuration;

    /// <summary>
    /// The application name fills the resource's first placeholder. Malformed braces in the
    /// resource text would make string.Format throw a FormatException.
    /// </summary>
    public static string ConfigurationSubtitle => string.Format(Text.ConfigurationSubtitle, InfrastructureShared.Constants.Project.ApplicationName);

    public static string ProxyServerUsage => Text.ProxyServerUsage;

    public static string ProxyHttp => Text.ProxyHttp;

    public static string ProxyHttpOption => Text.ProxyHttpOption;

    public static string ProxyHttpsOption => Text.ProxyHttpsOption;

    public static string ProxyIpAddress => Text.ProxyIpAddress;

    public static string InsertHere => Text.InsertHere;

    public static string ProxyIpPort => Text.ProxyIpPort;

    public static string Save => Text.Save;

    public static string Version => Text.Version;

    public static string ThirdPartyLicenses => Text.ThirdPartyLicenses;

    public static string DebugMode => Text.DebugMode;

    public static string GeneralInformation => Text.GeneralInformation;

    public static string LegalInformation => Text.LegalInformation;

    public static string ProxyManualConfig => Text.ProxyManualConfig;

    public static string Documents => Text.Documents;

    public static string OpenFileErrorMessage => Text.OpenFileErrorMessage;

    public static string UserManual => Text.UserManual;

    #endregion
}
