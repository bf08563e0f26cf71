// Stand-in for Stylet's Screen and Conductor<T>.Collection.OneActive (Stylet is not served here).
// A screen asks its view's window to close through RequestClose and raises Closed.
using System;
using System.Windows;

namespace Stylet
{
    public class CloseEventArgs : EventArgs { }

    public class Screen : PropertyChangedBase
    {
        private string _displayName;

        public string DisplayName { get => _displayName; set => SetAndNotify(ref _displayName, value); }

        /// <summary>The view bound to this screen (set by whoever shows it).</summary>
        public UIElement View { get; set; }

        public bool IsActive { get; private set; }

        public object Parent { get; set; }

        public event EventHandler<CloseEventArgs> Closed;

        public virtual void Activate() { IsActive = true; }

        /// <summary>Closes the window that shows this screen and raises Closed.</summary>
        public virtual void RequestClose(bool? dialogResult = null)
        {
            Window window = View as Window ?? (View != null ? Window.GetWindow(View) : null);
            if (window != null)
            {
                try
                {
                    if (dialogResult != null) window.DialogResult = dialogResult;
                    else window.Close();
                }
                catch (InvalidOperationException)
                {
                    // DialogResult can only be set on a window shown as a dialog.
                    window.Close();
                }
            }
            IsActive = false;
            Closed?.Invoke(this, new CloseEventArgs());
        }
    }

    public class Conductor<T> : Screen where T : class
    {
        public class Collection
        {
            /// <summary>Holds several items, one of them active.</summary>
            public class OneActive : Screen
            {
                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public T ActiveItem { get; private set; }

                public virtual void ActivateItem(T item)
                {
                    if (item != null && !Items.Contains(item)) Items.Add(item);
                    ActiveItem = item;
                    (item as Screen)?.Activate();
                    NotifyOfPropertyChange(nameof(ActiveItem));
                }
            }
        }
    }
}
