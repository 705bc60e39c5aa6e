/*
 * Gathers hardware facts through WMI queries at construction time and reports them when run.
 * MemorySlots and BIOSversion each query WMI in their constructors and store the text in
 * DisplayName. Their Run methods only log that text as a single progress step with DIAG_OK, so any
 * WMI failure surfaces during construction rather than in Run. MotherboardDeviceInfo is a plain
 * property holder with no logic.
 */
using Silk.NET.OpenCL;
using System;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using static Silk.NET.OpenCL.CommandQueueProperties;

namespace ModuleDiagnostic
{
    public class MemorySlots : GenericDiagnostic
    {
        public MemorySlots()
        {
            // Overwritten for each Win32_PhysicalMemoryArray instance, so the last array's
            // MemoryDevices count is the one reported; with no instance it stays 0.
            int MemArray_Slots = 0;
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemoryArray"))
            {
                foreach (System.Management.ManagementObject memoryArray in searcher.Get())
                {
                    MemArray_Slots = Convert.ToInt32(memoryArray["MemoryDevices"]);
                }
            }

            // Counts Win32_PhysicalMemory instances, one per installed module, so a board with 4
            // slots and 2 modules reports 4 and 2.
            int Mem_Slots = 0;
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
            {
                foreach (var mem in searcher.Get())
                {
                    Mem_Slots++;
                }
            }
            string DisplayNameInfo = "Total de slots de memória: " + MemArray_Slots + " Slots de memória em uso: " + Mem_Slots;
            Description = "Quantidade de slots de memória e quantos são usados.";
            Name = "Memory slots";
            DisplayName = DisplayNameInfo;
            Progress.Steps = 1;
        }
        public override void Run()
        {
            Progress.CurrentStep++;
            Result.Start(LogFile);
            Result.AddMessage("Diagnotic Memory Slots: Executed\n" + DisplayName);
            Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
            Result.Finish();
        }
    }
    public class BIOSversion : GenericDiagnostic
    {
        public BIOSversion()
        {
            Progress.Steps = 1;
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
            {
                // BIOSVersion is a string array joined with spaces. The last instance wins, and if
                // the query returns nothing, Name, Description and DisplayName are never set.
                foreach (System.Management.ManagementObject bios in searcher.Get())
                {
                    string DisplayNameInfo = "BIOS Version: " + string.Join(" ", (string[])bios["BIOSVersion"]);
                    Description = "versão da BIOS.";
                    Name = "biosversion";
                    DisplayName = DisplayNameInfo;
                }
            }
        }
        public override void Run()
        {
            Progress.CurrentStep++;
            Result.Start(LogFile);
            Result.AddMessage("Diagnotic BIOS: Executed\n" + DisplayName);
            Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
            Result.Finish();
        }
    }

    public class MotherboardDeviceInfo : DeviceInfo
    {
        public ushort BIOSversion
        {
            get;
            set;
        }

        public string Manufacturer
        {
            get;
            set;
        }

        public string Product
        {
            get;
            set;
        }

        public string SerialNumber
        {
            get;
            set;
        }
    }

}
