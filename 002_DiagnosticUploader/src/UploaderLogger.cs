/*
 * A single lazily created logger for the uploader; whether it writes follows the WriteLog setting
 * that AppSettings.GetConfig loads.
 */
using GeneralLibrary;

namespace DiagnosticUploader;

internal class UploaderLogger : GeneralLogger
{
    private static UploaderLogger? _instance;

    protected override string AppName => "uploader_logger";
    protected override bool IsWriteLog => AppSettings.IsWriteLog;

    private UploaderLogger()
    {
    }

    public static UploaderLogger GetInstance()
    {
        return _instance ??= new UploaderLogger();
    }
}
