/*
 * Supplies the COM interface table that the WinRT interop layer reads when it exposes a
 * DormevanContentDialog to native code.
 */
namespace WinRT.UIResourcesSharedVtableClasses
{
    /// <summary>
    /// Lists the COM interfaces exposed for DormevanContentDialog. Only INotifyPropertyChanged is
    /// exposed.
    /// </summary>
    internal sealed class UIResourcesShared_Controls_DormevanContentDialogWinRTTypeDetails : IWinRTExposedTypeDetails
    {
        public System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    // Each entry pairs an interface IID with the vtable pointer that implements
                    // it; a new array is built on every call.
                    IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                    Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr
                },
            };
        }
    }
}
