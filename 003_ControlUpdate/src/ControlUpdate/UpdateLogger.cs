/*
 * Lazily creates one shared logger on the first GetInstance call, named update_logger, with its
 * write switch taken from ConfigurationVariables.IsWriteLog.
 */
using GeneralLibrary;

namespace ControlUpdate
{
    public class UpdateLogger : GeneralLogger
    {
        private static UpdateLogger _instance;
        protected override string AppName => "update_logger";
        protected override bool IsWriteLog => ConfigurationVariables.IsWriteLog;

        private UpdateLogger() { }
        public static UpdateLogger GetInstance()
        {
            return _instance ??= new UpdateLogger();
        }
    }
}
