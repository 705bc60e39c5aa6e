/*
 * A process-wide registry of ModuleInfo entries, created on first access under a lock, that lets
 * callers find a module by its class name or by its signature.
 */
using System.Collections.Generic;
using System.Linq;

namespace ControlCenterSollelor.Models
{
    internal class AssemblyModuleInfo
    {
        private readonly List<ModuleInfo> _modulesInfo = new List<ModuleInfo>();
        private static AssemblyModuleInfo? _instance = null;
        private static readonly object LockObj = new object();

        private AssemblyModuleInfo()
        {

        }

        public static AssemblyModuleInfo Instance
        {
            get
            {
                // The lock makes concurrent first accesses share a single instance; after that the
                // same object is always returned.
                lock (LockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new AssemblyModuleInfo();
                    }
                }
                return _instance;
            }

        }

        public void AddModuleInfo(ModuleInfo moduleInfo) 
        { 
            this._modulesInfo.Add(moduleInfo);
        }

        public ModuleInfo GetModuleInfo(string moduleName)
        {
            // First throws InvalidOperationException when nothing matches, and with duplicates the
            // earliest added entry wins; the signature lookup follows the same rule.
            return this._modulesInfo.First(x => x.ModuleClassName == moduleName);
        }

        public ModuleInfo GetModuleInfoBySignature(string signature)
        {
            return this._modulesInfo.First(x => x.Signature == signature);
        }
    }
}
