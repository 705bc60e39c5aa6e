/*
 * Hosts WindowsBackgroundService as a Windows service named ControlLaunchService and blocks until
 * the host stops.
 */
using ControlWindowsService;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddWindowsService(options =>
{
    options.ServiceName = "ControlLaunchService";
});

builder.Services.AddHostedService<WindowsBackgroundService>();

var host = builder.Build();
host.Run();
