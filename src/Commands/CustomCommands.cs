/*
 * Defines the routed GoTo command, bound to Alt+G, for use in WPF command bindings.
 */
using System.Windows.Input;

namespace Fenbevel.Commands {
    public static class CustomCommands {
        public static readonly RoutedUICommand GoTo = new RoutedUICommand("GoTo", "GoTo", typeof(CustomCommands),
                     new InputGestureCollection()
                     {
                         new KeyGesture(Key.G,ModifierKeys.Alt)
                     }
                     );
    }
}
