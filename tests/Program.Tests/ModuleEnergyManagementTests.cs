/*
 * Checks the energy module against files. EnergyManagementController saves brightness and
 * smart-charger settings as JSON under ModulesConfig, and a new controller reads them back.
 * BrightnessController and SmartChargerController read and write values in the WMI description
 * that TestEnv.UseWmi writes. Each controller test runs the availability check before it gets or
 * sets a value.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using InfrastructureShared.Constants;
using ModuleEnergyManagement;
using ModuleEnergyManagement.Brightness;
using ModuleEnergyManagement.SmartCharger;

namespace Program.Tests;

/// <summary>The energy module (010): its settings, brightness and smart charger.</summary>
public class ModuleEnergyManagementTests
{
    /// <summary>
    /// The display's InstanceName, spliced into two WMI descriptions; the $$ raw strings leave
    /// single braces as literal JSON.
    /// </summary>
    private const string Display = """{ "InstanceName": "DISPLAY\\BOE0868\\4&1&UID8388688_0" }""";

    [Fact]
    public void Controller_SavesBrightnessAndSmartCharger_AndANewControllerLoadsThemFromModulesConfig()
    {
        // Fresh user data, and a log context rooted at the app data folder, so ModulesConfig
        // starts without saved settings.
        TestEnv.UseFreshUserData();
        LogContext.Instance.InitLogContext(Project.GetPathDirectoryAppDataLocal(""));
        var controller = new EnergyManagementController();
        // The arguments are level 55, connected level 90 and the checked state, as read back
        // below.
        controller.SaveBrightnessSetting(55, 90, true);
        controller.SaveSmartChargerSetting(70, true);

        var folder = Project.GetPathDirectoryAppDataLocal("ModulesConfig");
        Assert.True(File.Exists(Path.Combine(folder, "brigthness_settings.json")));
        Assert.True(File.Exists(Path.Combine(folder, "smartcharger_settings.json")));

        // As at the app's next start: the in-code defaults, which nothing has loaded yet.
        var fields = typeof(EnergyManagementController);
        // The loaded settings live in static fields; resetting them to the in-code defaults makes
        // the next controller read the files instead of reusing this test's values.
        fields.GetField("BrightnessSettingSave", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, new BrightnessSettings(false, 80, 80));
        fields.GetField("SmartChargerSettingSave", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, new SmartChargerSettings(false, 80));
        // Its constructor loads the saved settings from ModulesConfig.
        var next = new EnergyManagementController();

        Assert.Equal((true, 55, 90), (next.GetBrightnessCheckedState(), next.GetBrightnessLevel(), next.GetBrightnessLevelConnected()));
        Assert.Equal((true, 70), (next.GetSmartChargerCheckedState(), next.GetSmartChargerLevel()));
    }

    [Fact]
    public void BrightnessController_ReadsTheDisplaysLevel_AndASetLevelIsReadBack_WithoutThrowingWhereUnsupported()
    {
        TestEnv.UseWmi(TestEnv.NewTempDir(), $$"""
            { "root\\WMI": {
                "WmiMonitorBrightness": [ { "InstanceName": "DISPLAY\\BOE0868\\4&1&UID8388688_0", "CurrentBrightness": 40 } ],
                "WmiMonitorBrightnessMethods": [ {{Display}} ] } }
            """);
        // Finds WmiMonitorBrightnessMethods for the display before any get or set.
        BrightnessController.CheckBrightnessMethodsAvailability();
        Assert.Equal(40, BrightnessController.GetCurrentBrightness());
        // The set goes through the methods class, and the new level is read back from
        // WmiMonitorBrightness.
        BrightnessController.SetBrightnessLevel(65);
        Assert.Equal(65, BrightnessController.GetCurrentBrightness());

        // A monitor without the brightness classes.
        TestEnv.UseWmi(TestEnv.NewTempDir(), """{ "root\\CIMV2": { "Win32_BIOS": [ { "SerialNumber": "X1" } ] } }""");
        // Without the brightness classes, setting does nothing and the level reads 0, with no
        // exception.
        BrightnessController.CheckBrightnessMethodsAvailability();
        BrightnessController.SetBrightnessLevel(30);
        Assert.Equal(0, BrightnessController.GetCurrentBrightness());
    }

    [Fact]
    public void SmartChargerController_SetsTheChargeLimitThroughTheFirmware_AndIsUnavailableWithoutIt()
    {
        // Only brightness classes and no SmartChargerFirmware, so the charger is unavailable, and
        // setting a limit must still not throw.
        TestEnv.UseWmi(TestEnv.NewTempDir(), $$"""{ "root\\WMI": { "WmiMonitorBrightnessMethods": [ {{Display}} ] } }""");
        SmartChargerController.CheckSmartChargerAvailability();
        Assert.False(SmartChargerController.SmartChargerAvailable);
        SmartChargerController.SetSmartCharger(80);

        var dir = TestEnv.NewTempDir();
        TestEnv.UseWmi(dir, """{ "root\\WMI": { "SmartChargerFirmware": [ { "InstanceName": "ACPI\\PNP0C14\\0_0" } ] } }""");
        SmartChargerController.CheckSmartChargerAvailability();
        Assert.True(SmartChargerController.SmartChargerAvailable);
        // Reads ChargeLimit back from the wmi.json file in dir, where the set call writes it.
        int? ChargeLimit() => (int?)JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "wmi.json")))!
            ["root\\WMI"]!["SmartChargerFirmware"]![0]!["ChargeLimit"];
        SmartChargerController.SetSmartCharger(70);
        Assert.Equal(70, ChargeLimit());
        // What the page sends when the toggle is switched off.
        SmartChargerController.SetSmartCharger(0);
        // 0 is stored as the limit, like any other value.
        Assert.Equal(0, ChargeLimit());
    }
}
