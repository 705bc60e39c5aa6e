/*
 * Builds an expandable diagnostic box, based on GenericDiagnosticBox, whose expander lists one row
 * per submodule. CreateDiagnosticBox gathers the display names of a diagnostic's UI-exposed
 * submodules and passes them to CreateComponent. CreateComponent records those names and their
 * generated object names, then hands off to the base. SetExpanderContent later turns the stored
 * names into rows.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using ModuleDiagnostic.Views;

namespace ModuleDiagnostic
{
    public class DiagnosticBox : GenericDiagnosticBox
    {
        public override void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, List<string> subModules, string icon)
        {
            // The list is set before the base call because SetExpanderContent builds its rows from
            // it.
            this.SubModulesNames = subModules;
            foreach (var subModule in subModules)
            {
                this.SubModulesObjNames.Add(subModule, GenerateObjName(subModule));
            }
            base.CreateComponent(page, diagnosticContainer, name, displayName, deviceName, description, icon);
        }

        public override void SetExpanderContent(Expander expander)
        {
            var stackPanel = new StackPanel();
            foreach (var subModule in this.SubModulesNames)
            {
                // Every row gets the object name generated from DiagnosticName, not from the
                // submodule. Each row is also kept in SubModuleCurrentUiObjectsList.
                var stackBorder = CreateSubmoduleRow(GenerateObjName(this.DiagnosticName), subModule);
                stackPanel.Children.Add(stackBorder);
                this.SubModuleCurrentUiObjectsList.Add(stackBorder);
            }
            expander.Content = stackPanel;
        }

        public void CreateDiagnosticBox(Page page, StackPanel diagnosticContainer, GenericDiagnostic genericDiagnostic)
        {
            List<string> subModulesDisplayNames = new List<string>();
            foreach (GenericDiagnostic subModule in genericDiagnostic.GetUIExposedSubModule())
            {
                subModulesDisplayNames.Add(subModule.GetDisplayName());
            }
            // Arguments are matched by position: the name generated from an empty string fills
            // name, and GetName, GetDisplayName and GetDescription fill displayName, deviceName
            // and description.
            CreateComponent(page, diagnosticContainer, GenerateObjName(""), genericDiagnostic.GetName(), genericDiagnostic.GetDisplayName(), genericDiagnostic.GetDescription(),
                            subModulesDisplayNames, genericDiagnostic.GetIconPath());
        }
    }
}
