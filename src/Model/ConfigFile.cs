/*
 * Holds the add-in settings that are read from and written to JSON: template folders and the
 * symbol lists read as positive and negative poles. PropertyChanged.Fody makes each property
 * setter raise PropertyChanged through OnPropertyChanged.
 */
using System.ComponentModel;
using Newtonsoft.Json;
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


        public ConfigFile()
        {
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
