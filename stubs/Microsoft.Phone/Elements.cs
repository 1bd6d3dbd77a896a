// Stand-in for the Windows Phone 7 host: Silverlight's element types, their events and the
// message box. No part of the product; there is no layout and no binding engine.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows
{
    public class DependencyObject
    {
        public Threading.Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> m_Names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object DataContext { get; set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public object FindName(string name)
        {
            object found;
            // Only names that LoadComponent registered on this very element are found, so FindName
            // called on a child returns null; in Silverlight any element finds the names of its
            // XAML namescope.
            return m_Names.TryGetValue(name, out found) ? found : null;
        }

        internal void RegisterName(string name, object element)
        {
            m_Names[name] = element;
        }

        internal virtual IEnumerable<UIElement> LogicalChildren()
        {
            yield break;
        }

        /// <summary>Raises Loaded or Unloaded on this element and every element below it.</summary>
        internal void RaiseInTree(bool loaded)
        {
            RoutedEventHandler handler = loaded ? Loaded : Unloaded;
            if (handler != null) handler(this, new RoutedEventArgs());
            foreach (UIElement child in LogicalChildren())
            {
                var element = child as FrameworkElement;
                if (element != null) element.RaiseInTree(loaded);
            }
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// Prints its caption and text, then waits for one line of standard input: with OKCancel,
    /// "ok" in any case is OK and anything else, or the end of input, is Cancel.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox [{0}] {1} ({2})", caption, messageBoxText, button == MessageBoxButton.OK ? "ok" : "ok/cancel");
            string answer = Console.In.ReadLine();
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return answer != null && answer.Trim().Equals("ok", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Input
{
    public class KeyEventArgs : RoutedEventArgs
    {
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public bool Focus()
        {
            // Nothing receives focus in this stub, which only reports IsEnabled; Silverlight's
            // Focus moves keyboard focus to the control.
            return IsEnabled;
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> LogicalChildren()
        {
            if (Content != null) yield return Content;
        }
    }

    public class Panel : FrameworkElement
    {
        private readonly List<UIElement> m_Children = new List<UIElement>();

        public IList<UIElement> Children
        {
            get { return m_Children; }
        }

        internal override IEnumerable<UIElement> LogicalChildren()
        {
            return m_Children;
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : Control
    {
        public object Content { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>A person taps the button: Click, when it is enabled.</summary>
        public void Tap()
        {
            Dispatcher.Perform(() =>
            {
                if (IsEnabled && Click != null) Click(this, new RoutedEventArgs());
            });
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string m_Text = string.Empty;

        public string Text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
            }
        }

        public event TextChangedEventHandler TextChanged;
        public event Input.KeyEventHandler KeyUp;

        /// <summary>A person types text at the end of the box: TextChanged, then KeyUp.</summary>
        public void Type(string text)
        {
            Dispatcher.Perform(() =>
            {
                Text = Text + text;
                if (KeyUp != null) KeyUp(this, new Input.KeyEventArgs());
            });
        }
    }
}
