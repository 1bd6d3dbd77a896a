/*
 * Disposable view contract for presenters: lifecycle events, including a cancellable DoClose, plus
 * calls to show, close, enable all controls and display messages or a yes/no choice.
 */
using System;
using System.ComponentModel;

namespace Com.SellaTo.Pmvp.Ui.Views
{
    public interface IView : IDisposable
    {
        event Action Loaded;
        event Action Shown;
        event EventHandler<CancelEventArgs> DoClose;
        event Action Closed;
        event Action Unloaded;

        void EnableAllControls(bool enabled);
        void Close();
        void Show();
        void DisplayErrorMessage(string text, string caption);
        void DisplayMessage(string text, string caption);
        Boolean DisplayYesNoChoice(string text, string caption);
    }
}
