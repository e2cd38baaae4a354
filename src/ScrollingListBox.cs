/*
 * ListBox that, after every change to its items, makes the last item current and scrolls it into
 * view. The work is queued on the dispatcher so it runs after the change.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Fenbevel
{
    public class ScrollingListBox : ListBox
    {
        public ScrollingListBox()
        {

        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            Action action = () =>
            {
                this.Items.MoveCurrentToLast();
                this.ScrollIntoView(this.Items.CurrentItem);
            };
            this.Dispatcher.BeginInvoke(action);
        }
    }
}
