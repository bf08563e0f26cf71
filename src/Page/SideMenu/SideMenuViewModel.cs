/*
 * The side menu of the main window: which of its pages is selected, and whether it is open.
 */
using Stylet;

namespace Form.Page.SideMenu
{
    public class SideMenuViewModel : PropertyChangedBase
    {
        public int PageIndex { get; private set; } = -1;

        public bool IsOpen { get; private set; }

        public void SetPage(int index)
        {
            PageIndex = index;
            IsOpen = true;
            NotifyOfPropertyChange(nameof(PageIndex));
            NotifyOfPropertyChange(nameof(IsOpen));
        }

        public void Closed()
        {
            PageIndex = -1;
            IsOpen = false;
            NotifyOfPropertyChange(nameof(PageIndex));
            NotifyOfPropertyChange(nameof(IsOpen));
        }
    }
}
