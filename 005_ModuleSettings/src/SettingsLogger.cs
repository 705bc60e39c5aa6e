using InfrastructureShared;

namespace ModuleSettings;

#region Argumentadores da classe

internal class SettingsLogger : InfoLogger
{
    #region Atributos privados

    private static SettingsLogger? _instance;

    #endregion

    #region Construtor da classe - Singleton

    private SettingsLogger() { }

    /// <summary>
    /// Obtém a instância do logger.
    /// </summary>
    /// <returns>A instância do logger.</returns>
    public static SettingsLogger GetInstance()
    {
        // Created on the first call and reused on every later call.
        return _instance ??= new SettingsLogger();
    }

    #endregion

        #region Métodos principais

        /// <summary>
        /// Name under which this module's log entries are written.
        /// </summary>
        protected override string AppName => "module_settings";

        /// <summary>
        /// Logging is always on for this module.
        /// </summary>
        protected override bool IsWriteLog => true; //Deve ser definido pelo próprio plugin
    #endregion
}

#endregion
