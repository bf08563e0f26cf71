/*
 * Holds the add-in settings that are read from and written to JSON: template folders and the
 * symbol lists read as positive and negative poles. PropertyChanged.Fody makes each property
 * setter raise PropertyChanged through OnPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using dorsaRio.Model;
using Form.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    public class ConfigFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Order -2 writes this key ahead of the others; Newtonsoft can fill the private setter
        /// because the attribute marks it.
        /// </summary>
        [JsonProperty("_说明" ,  Order = -2)]
        public string Readme { get; private set; }

        public string OffLineLoadPath { get; set; }

        public string CraftLoadPath { get; set; }

        /// <summary>
        /// An OnLineLoadPath key is accepted when reading and its value is discarded; with no
        /// getter it is never written back.
        /// </summary>
        [JsonProperty("OnLineLoadPath")]
        string LegacyOnLineLoadPath { set { ; } }

        public BindableCollection<string> Postiveltdentifier { get; set; }

        public BindableCollection<string> Negativeltdentifier { get; set; }


        // 页面与图纸的默认选择
        public string CabinetSheets { get; set; }
        public string DrawingType { get; set; }
        public string Common { get; set; }
        public string EquipmentLayer { get; set; }
        public string IsShowAttributes { get; set; }

        public BindableCollection<GroupModel> GroupModels { get; set; }

        // 外观与文档
        public string CustomQssPath { get; set; }
        public string DocumentFolder { get; set; }

        // 布局、功能区与制图标准
        public string LayoutScheme { get; set; }
        public string DefaultLayoutScheme { get; set; }
        public List<string> FunctionAreaSchemes { get; set; }
        public List<string> DefaultFunctionAreaSchemes { get; set; }
        public DrawingStandard DrawingStandard { get; set; }
        public string DefaultDrawingStandard { get; set; }

        public string ChtRootPath { get; set; }

        public bool BranchAndLoopMergeLock { get; set; }

        /// <summary>Numbers are entered by hand, so no labels are printed.</summary>
        public bool ManualNum { get; set; }

        /// <summary>Named values read through GetValue, such as default paths and labels.</summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        /// <summary>The configuration loaded last.</summary>
        [JsonIgnore]
        public static ConfigFile Instance { get; private set; }

        /// <summary>The file this configuration was read from.</summary>
        [JsonIgnore]
        public string Path { get; private set; }

        public ConfigFile()
        {
        }

        /// <summary>Reads a configuration file; throws when it cannot be read or parsed.</summary>
        public static ConfigFile Load(string path)
        {
            var config = JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(path));
            if (config == null) return null;
            config.Path = path;
            return Instance = config;
        }

        /// <summary>Reads the configuration a project carries.</summary>
        public static ConfigFile Load(JObject data)
        {
            var config = data?.ToObject<ConfigFile>();
            return config == null ? null : Instance = config;
        }

        /// <summary>Writes this configuration to the user's configuration file.</summary>
        public void Save()
        {
            string path = ReferencePaths.ConfigFile;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>The named value, or an empty string when it is not set.</summary>
        public string GetValue(string key) =>
            key != null && Values != null && Values.TryGetValue(key, out string value) ? value ?? string.Empty : string.Empty;

        public DrawingStandard ResolveDefaultDrawingStandard() => new DrawingStandard
        {
            Kind = DrawingStandardKind.Standard,
            Name = DefaultDrawingStandard
        };

        public void ResetBranchAndLoopMergeLock()
        {
            BranchAndLoopMergeLock = false;
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The woven setters call this; the attribute stops Fody warning about the method itself.
        /// </summary>
        [SuppressPropertyChangedWarnings]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion PropertyChanged
    }
}
