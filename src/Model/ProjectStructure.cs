/*
 * A node of the project structure tree, where Items holds the child nodes and Level the depth.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Stylet;
using System;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class ProjectStructure
    {
        public int Level { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public string Type { get; set; }

        [JsonIgnore]
        public string DispName => $"{No}".Trim() + "---" + $"{Name}".Trim();
        public BindableCollection<ProjectStructure> Items { get; set; }
    }
}
