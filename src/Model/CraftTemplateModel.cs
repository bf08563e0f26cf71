/*
 * Defines a batch drawing template. It holds the format, the export node type and label, the L1–L3
 * values, its sheets and its global variable definitions. Property setters raise PropertyChanged
 * for bindings.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.Collections.Generic;
using System.ComponentModel;

namespace Form.Model
{
    public class CraftTemplateModel : INotifyPropertyChanged
    {
        public string Format { get; set; }

        public string ExportNodeType { get; set; }

        public string ExportNodeLabel { get; set; }

        public string L1 { get; set; }

        public string L2 { get; set; }

        public string L3 { get; set; }

        /// <summary>
        /// Both lists stay null until assigned. Adding items to a List raises no change event; only
        /// replacing the whole list does.
        /// </summary>
        public List<Sheet> Sheets { get; set; }

        public List<GlobalVariableDef> GlobalVariables { get; set; }

        public CraftTemplateModel()
        {

        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [SuppressPropertyChangedWarnings]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion PropertyChanged
    }
}
