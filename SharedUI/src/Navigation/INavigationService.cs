/*
 * Contract for navigation that covers page stacks, modal pages, Rg.Plugins.Popup popups, a
 * progress overlay, toasts, alerts, yes/no questions and text input. It exposes the navigation,
 * modal and popup stacks along with the current page, and raises events when pages are pushed or
 * popped. The progress methods take a caller name that CallerMemberName fills in with the calling
 * member, and ProgressCallers holds caller names as a stack of strings.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using System;
using System.Runtime.CompilerServices;
using SharedUI.Pages;
using SharedUI.Popup;

namespace SharedUI.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// Handlers of the cancel event return a Task instead of void.
        /// </summary>
        delegate Task ProgressCanceledDelegate();

        event ProgressCanceledDelegate ProgressCanceled;
        event System.EventHandler<NavigationEventArgs> PagePushed;
        event System.EventHandler<NavigationEventArgs> PagePopped;

        INavigation Navigation { get; set; }
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<PopupPage> PopupStack { get; }
        Stack<string> ProgressCallers { get; }

        Page CurrentPage { get; }
        AbstractRenritoPage CurrentRenritoPage { get; }
        IFlyoutControls FlyoutControls { get; }

        Task ExchangeTabPage(AbstractRenritoPage oldPage, AbstractRenritoPage newPage);
        /// <summary>
        /// Same exchange as above, but the old page is identified by its index instead of by
        /// reference.
        /// </summary>
        Task ExchangeTabPage(int oldPageIndex, AbstractRenritoPage newPage);


        Task PushAsync(Page page);

        Task PopToRootAsync();

        Task PopPage(AbstractRenritoPage pageToRemove);

        Task ReplacePage(AbstractRenritoPage newPage, Page oldPage);

        Task PopToPage(AbstractRenritoPage pageToPopTo);

        Task InsertPageAfter(AbstractRenritoPage pageToInsert, Page targetPage);

        Task PushModalAsync(Page page);

        Task PushModalAsync(Page page, bool animated);

        Task<Page> PopModalAsync();

        Task PushPopupAsync(AbstractPopupPage page, bool animate = true);

        Task PushActionsheetAsync(ActionsheetPopupPage page, bool animate = true);

        /// <summary>
        /// This overload returns the user's yes or no answer from the question action sheet.
        /// </summary>
        Task<bool> PushActionsheetAsync(ActionsheetQuestionPopupPage page, bool animate = true);

        Task PopPopupAsync(bool animate = true);

        Task PopAllPopupAsync();

        Task RemovePopupPageAsync(AbstractPopupPage page, bool animate = true);

        Task PushPopupAndWaitForFinish(AbstractPopupPage abstractPopupPage, int waitTime = -1);

        /// <summary>
        /// Unless the caller passes it explicitly, caller receives the name of the calling member;
        /// "unknown" is only the declared fallback.
        /// </summary>
        Task ShowProgress(string progressMessage = "", bool showCancel = false, bool updateWithCoreStatus = true, string cancelText = null, [CallerMemberName] string caller = "unknown");

        Task HideProgress(bool showSuccess = false, [CallerMemberName] string caller = "unknown");

        Task PauseProgress();

        Task ResumeProgress();

        void SetProgressMessage(string newMessage, bool showCancel = false, int progress = -1, string cancelText=null);

        Task SetRootPage(AbstractRenritoPage newRootPage);

        /// <summary>
        /// Overload for a tabbed page as the new root.
        /// </summary>
        Task SetRootPage(RenritoCustomTabbedPage newRootPage);

        Task ShowToast(string toastMessage);

        Task ShowAlert(string message, string customTitle = null, string customButton = null);

        Task ShowErrorAlert(string message, string customTitle = null);

        Task ShowErrorAlert(Exception exception, string customTitle = null);

        /// <summary>
        /// Returns the user's answer as a bool; by default the positive button is highlighted.
        /// </summary>
        Task<bool> AskQuestion(string title, string question, string customPositiveAwnser = null, string customNegativeAwnser = null,
                                QuestionPopupPage.Buttons hightlightedButtons = SharedUI.Popup.QuestionPopupPage.Buttons.Positive,
                                ImageSource image = null, bool animate = true, int maxWaitForAwnserMillisec = -1);

        /// <summary>
        /// Returns the text the user entered, and can mask the input as a password.
        /// </summary>
        Task<string> GetUserInput(string title, string message, string placeholder, string yes, string no, bool isCancelable = true, bool isPassword = false);

        string[] CollectNavigationStack();

        void ReInitializeRgPopups();
    }
}
