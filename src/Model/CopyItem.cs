/*
 * Describes one entry in a page-copy list. It pairs the Sour fields with the Dst fields and holds
 * conflict and overwrite flags, a batch number and the Sheet it refers to. Setters raise
 * PropertyChanged, so bound views refresh on every change.
 */
using System.ComponentModel;
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    public class CopyItem : INotifyPropertyChanged
    {
        public string L1 { get; set; }

        public string L2 { get; set; }

        public string L3 { get; set; }

        public string PageNo { get; set; }

        public string PageName { get; set; }

        /// <summary>
        /// PageType and PageCount are plain ints, so they start at 0 until they are set.
        /// </summary>
        public int PageType { get; set; }

        public int PageCount { get; set; }

        public string SourL1 { get; set; }

        public string SourL2 { get; set; }
        public string SourL3 { get; set; }
        public string SourPageNo { get; set; }

        public string SourPageName { get; set; }

        /// <summary>
        /// Both flags default to false, so a new entry reports no conflict and no overwrite until
        /// it is told otherwise.
        /// </summary>
        public bool HasConflict { get; set; }

        public bool Overwrite { get; set; }

        public int BatchNo { get; set; }

        public string DstL1 { get; set; }

        public string DstL2 { get; set; }

        public string DstL3 { get; set; }
        public string DstPageNo { get; set; }

        public string DstPageName { get; set; }

        /// <summary>
        /// Sheet is null after construction until a caller assigns it.
        /// </summary>
        public Sheet Sheet { get; set; }

        #region 点号配置

        /// <summary>
        /// The settings of one item of a variable range (点号配置): its number and code, place
        /// holder, position function, size, header options and the switches of its export.
        /// </summary>
        public string Bià { get; set; }

        public string BàiáNè { get; set; }

        public string ZhanWèi { get; set; }

        public bool IsEnabled { get; set; }

        public string WeizhiHanshu { get; set; }

        public int Dàibì { get; set; }

        public int Row { get; set; }

        public int Len { get; set; }

        public string BeiZhu { get; set; }

        public string BiaoTouPreviw { get; set; }

        public string BiaoTouName { get; set; }

        public BindableCollection<string> BiaoTouSeql { get; set; }

        public bool GenBiaoTou { get; set; }

        public string ChuLi { get; set; }

        public bool PinLiControl { get; set; }

        public bool PinFa { get; set; }

        public bool Merge { get; set; }

        public bool BiZhong { get; set; }

        public bool Color { get; set; }

        public bool IsNew { get; set; }

        public bool YouXiao { get; set; }

        public BindableCollection<bool> BàiáNèIsEnableds { get; set; }

        public int SelectedChuLi { get; set; }

        public int SelectedDataFrom { get; set; }

        public string JieDian { get; set; }

        public int BiaoSelectedIndex { get; set; }

        public bool IsSingle { get; set; }

        public string BindingType { get; set; }

        public string BingExports { get; set; }

        #endregion 点号配置

        public CopyItem()
        {

        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fody-generated setters call this with the name of the changed property.
        /// </summary>
        [SuppressPropertyChangedWarnings]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion PropertyChanged
    }
}
