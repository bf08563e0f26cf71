/*
 * Values of TreeViewItem.Type for nodes that are not files: RightCopy marks a node of the right-hand
 * copy list of the project page.
 */
namespace Form.Model
{
    public static class TreeViewItemType
    {
        public const string RightCopy = "RightCopy";
    }
}
