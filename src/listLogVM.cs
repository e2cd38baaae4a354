/*
 * View model for a log list. print turns a message and its kind into a coloured logItem and
 * appends it, and three commands copy the selected entry, copy all entries, or clear the list.
 * Every access to Messages takes lockObj, and the same object is registered with WPF so bindings
 * lock it too. This lets print be called from threads other than the UI thread while the list
 * stays bound. MenuCommand is a minimal ICommand that runs an Action and is always executable.
 */
using Fenbevel.Loggers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Fenbevel
{
    public class listLogVM : BaseVM, ITextOutput
    {
        ObservableCollection<logItem> messages;
        public ObservableCollection<logItem> Messages {
            get => messages;
            set
            {
                messages = value;
                notify("Messages");
            }
        }
        logItem selected;
        public logItem Selected {
            get => selected;
            set
            {
                selected = value;
                notify("Selected");
            }
        }
        public ICommand copyCommand { get; }
        public ICommand copyAllCommand { get; }
        public ICommand clearCommand { get; }
        object lockObj = new object();
        public listLogVM()
        {
            copyCommand = new MenuCommand(() =>
            {
                if (Selected == null)
                {
                    return;
                }
                Clipboard.SetText(Selected.Text);
            });
            copyAllCommand = new MenuCommand(() =>
            {
                var sb = new System.Text.StringBuilder();
                lock (lockObj)
                {
                    // Enumerated under the lock so a concurrent print cannot change the collection
                    // mid-loop, which would throw.
                    foreach (var item in Messages)
                    {
                        sb.AppendLine(item.Text);
                    }
                }
                Clipboard.SetText(sb.ToString());
            });
            clearCommand = new MenuCommand(() =>
            {
                lock (lockObj)
                {
                    Messages.Clear();
                }
            });
            Messages = new ObservableCollection<logItem>();
            // Registers the collection just assigned; the lock object must be the same one taken
            // in print and the commands.
            BindingOperations.EnableCollectionSynchronization(Messages, lockObj);
        }

        public void clear()
        {
        }

        public void print(string text, direction dir, type type)
        {
            Brush selected_color = Brushes.Black;
            // Kinds outside the four cases stay black.
            switch (type)
            {
                case Loggers.type.dbg:
                    selected_color = Brushes.Gray;
                    break;
                case Loggers.type.ok:
                    selected_color = Brushes.Green;
                    break;
                case Loggers.type.inf:
                    selected_color = Brushes.Black;
                    break;
                case Loggers.type.err:
                    selected_color = Brushes.Red;
                    break;
            }
            lock (lockObj)
            {
                Messages.Add(new logItem(text, selected_color));
            }
        }

    }
    public class MenuCommand : ICommand
    {
        Action execute;
        public event EventHandler CanExecuteChanged;
        public MenuCommand(Action _execute)
        {
            execute = _execute;
        }
        /// <summary>
        /// Always true, so CanExecuteChanged has nothing to signal.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
