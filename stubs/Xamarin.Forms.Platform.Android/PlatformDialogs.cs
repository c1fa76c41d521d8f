// Stand-in for Xamarin.Forms.Platform.Android: the PopupManager that shows a page's alerts, action sheets and prompts as Android dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public enum PlatformDialogKind
    {
        Alert,
        ActionSheet,
        Prompt
    }

    /// <summary>
    /// A dialog on screen. Pressing one of its buttons (<see cref="Press"/>) or cancelling it (back)
    /// closes it and gives the page its answer, as Android's dialog does.
    /// </summary>
    public sealed class PlatformDialog
    {
        private readonly Action<string> press;
        private readonly Action cancel;

        internal PlatformDialog(PlatformDialogKind kind, string title, string message, IEnumerable<string> buttons, string text, string placeholder, Action<string> press, Action cancel)
        {
            this.Kind = kind;
            this.Title = title;
            this.Message = message;
            this.Buttons = buttons.Where(b => b != null).ToList();
            this.Text = text;
            this.Placeholder = placeholder;
            this.press = press;
            this.cancel = cancel;
        }

        public PlatformDialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>The buttons, as Android lays them out.</summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>A prompt's text field.</summary>
        public string Text { get; set; }

        public string Placeholder { get; }

        public void Press(string button)
        {
            if (!this.Buttons.Contains(button))
                throw new ArgumentException($"The dialog has no button \"{button}\"");
            PlatformDialogs.Close(this);
            this.press(button);
        }

        /// <summary>The dialog is dismissed without a button (the back key).</summary>
        public void Cancel()
        {
            PlatformDialogs.Close(this);
            this.cancel();
        }
    }

    /// <summary>
    /// Shows the dialogs pages ask for while an activity is there to show them (from its OnCreate to
    /// its OnDestroy); the newest is on top.
    /// </summary>
    public static class PlatformDialogs
    {
        private static readonly object Gate = new object();
        private static readonly List<PlatformDialog> open = new List<PlatformDialog>();
        private static object subscriber;

        public static IReadOnlyList<PlatformDialog> Open
        {
            get
            {
                lock (Gate)
                    return open.ToList();
            }
        }

        internal static void Subscribe(object activity)
        {
            Unsubscribe();
            subscriber = activity;
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, arguments) =>
                Show(new PlatformDialog(PlatformDialogKind.Alert, arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel }, null, null,
                    button => arguments.SetResult(button == arguments.Accept && arguments.Accept != null), () => arguments.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, arguments) =>
                Show(new PlatformDialog(PlatformDialogKind.ActionSheet, arguments.Title, null, new[] { arguments.Destruction }.Concat(arguments.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { arguments.Cancel }), null, null,
                    button => arguments.SetResult(button), () => arguments.SetResult(arguments.Cancel))));
            MessagingCenter.Subscribe<Page, PromptArguments>(activity, Page.PromptSignalName, (page, arguments) =>
            {
                PlatformDialog dialog = null;
                dialog = new PlatformDialog(PlatformDialogKind.Prompt, arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel }, arguments.InitialValue ?? string.Empty, arguments.Placeholder,
                    button => arguments.SetResult(button == arguments.Accept ? dialog.Text : null), () => arguments.SetResult(null));
                Show(dialog);
            });
        }

        internal static void Unsubscribe()
        {
            if (subscriber == null)
                return;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            subscriber = null;
        }

        internal static void Close(PlatformDialog dialog)
        {
            lock (Gate)
                open.Remove(dialog);
        }

        private static void Show(PlatformDialog dialog)
        {
            lock (Gate)
                open.Add(dialog);
        }
    }
}
