/*
 * Program-wide handles that pages reach without holding the main window: ProjectMainWindow is the
 * main window's status line, to which pages write short notices such as "已复制到剪贴板".
 */
using System;

namespace Form
{
    public static class StaticData
    {
        public static StatusLine ProjectMainWindow { get; } = new StatusLine();
    }

    /// <summary>The main window subscribes to Written and shows each notice.</summary>
    public class StatusLine
    {
        public event Action<string> Written;

        public void Write(string text) => Written?.Invoke(text);
    }
}
