/*
 * Provides one lazily created InfoLogger for the whole app, named control_center and with writing
 * switched on.
 */
using InfrastructureShared;

namespace ControlCenterSollelor;

public class ControlLogger : InfoLogger
{
    private static ControlLogger? _instance;

    protected override string AppName => "control_center";
    protected override bool IsWriteLog => true;

    private ControlLogger()
    {
    }

    public static ControlLogger GetInstance()
    {
        return _instance ?? (_instance = new ControlLogger());
    }
}
