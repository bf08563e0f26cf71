/*
 * One macro or macro set a node of the template tree can place.
 */
using PropertyChanged;

namespace dorsaRio.Model
{
    [AddINotifyPropertyChangedInterface]
    public class MacroModel
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string AbsolutePath { get; set; }

        // 触头标识（正极 / 负极 / 起始编号）
        public string PostiveIdentifier { get; set; }
        public string NegativeIdentifier { get; set; }
        public string IdentifierNo { get; set; }

        /// <summary>Takes the file name again from AbsolutePath after the macro moved.</summary>
        public void GeneValue(Eplan.EplApi.DataModel.Project project)
        {
            FileName = System.IO.Path.GetFileName(AbsolutePath);
        }
    }
}
