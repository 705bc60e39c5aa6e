/*
 * Holds a diagnostic module, its page and a StackPanel from the primary constructor; Reset is
 * virtual so subclasses can override it.
 */
using ModuleDiagnostic;
using NAudio.Wave;
using System.IO.Enumeration;
using System.Windows.Controls;

namespace ModuleEnergyManagement;

public class DiagBoxManager(GenericDiagnostic DiagnosticModule, Page View, StackPanel diagnosticContainer)
{
    public virtual void Reset()
    {

    }
    public void UpdateUIComponents()
    {

    }
    public void DisableRunButton()
    {
    }
}
