/*
 * Holds the state of a form project: its name and template, the two library roots, the project
 * structure, the sheets, the global variables, the variable names confirmed in a past refresh and
 * a case map for variable names. The constructor fills every collection and sets the roots to
 * empty strings, so a new object has no null members, and the roots are left out of the JSON only
 * when null.
 */
using dorsaRio.Model;
using dorsaRio.Util;
using Newtonsoft.Json;
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Form.Model
{
    /// <summary>
    /// The class derives from the EPLAN action context and declares PropertyChanged, but no code
    /// shown here raises that event.
    /// </summary>
    public class FormProject : Eplan.EplApi.ApplicationFramework.ActionCallingContext, INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Template { get; set; }
        public string Path { get; set; }

        // 中文库根目录
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ChtRootPath { get; set; }

        // 宏库根目录
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MacroRootPath { get; set; }
        public BindableCollection<ProjectStructure> ProjectStructure { get; set; }
        public List<Sheet> Sheet { get; set; }

        /// <summary>
        /// Bindable collection, so a bound view sees items being added and removed.
        /// </summary>
        public BindableCollection<GlobalVariable> GlobalVariables { get; set; }

        // 上次刷新 reconcile 已处理（确认）的变量名集合（持久化）。
        public List<string> ReconciledMacroVars { get; set; }

        // UI 变量名大小写 tolerance：canonical case-key -> 权威显示名。
        public Dictionary<string, string> VarCanonicalMap { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public FormProject()
        {
            Name = "dorsaRio-Form";
            Template = "macro";
            // Starts from StringResources.ZeroPath rather than an empty string.
            Path = StringResources.ZeroPath;
            ChtRootPath = string.Empty;
            MacroRootPath = string.Empty;
            ProjectStructure = new BindableCollection<ProjectStructure>();
            Sheet = new List<Sheet>();
            GlobalVariables = new BindableCollection<GlobalVariable>();
            ReconciledMacroVars = new List<string>();
            // Keys compare ignoring case, so "len" and "LEN" reach the same display name.
            VarCanonicalMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
