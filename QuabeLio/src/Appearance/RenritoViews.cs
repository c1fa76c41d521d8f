/*
 * Builds the app's root page for three states: registration, login and the logged-in main view.
 * Each Push method closes the flyout and turns off its swipe gesture while pages are built, then
 * turns the gesture back on in a finally block, even if building throws. Every page is made in the
 * same order: create the view model with navigation, AbstractVelriVex.Core and usually the app
 * token, await its Init, create the page, then await InitializePage. PushMainView reads
 * permissions from AbstractVelriVex.Core to pick the page builders, collects their pages in a
 * list, and turns that list into a tabbed page, a single page or a default page.
 */
namespace QuabeLio.Appearance;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Communication.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using VelriVex;
using QuabeLio.Pages.Common;
using QuabeLio.Pages.Communication;
using QuabeLio.Pages.DigitalKey;
using QuabeLio.Pages.LockSmith;
using QuabeLio.Pages.PersonalAssistance;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.Communication;
using QuabeLio.Viewmodels.DigitalKey;
using QuabeLio.Viewmodels.Locksmith;
using QuabeLio.Viewmodels.PersonalAssistance;
using QuabeLio.Viewmodels.TimeAndAttendance;

internal static class RenritoViews
{
    /// <summary>
    /// SharedAppUI.Current.AppState becomes Unregistered only after the view model and the page
    /// have both initialized. If either throws, the app state and root page stay as they were, and
    /// the exception propagates after the gesture is turned back on.
    /// </summary>
    public static async Task PushRegistrationView(SharedUI.Navigation.INavigationService navigation)
    {
        // Hiding the flyout and blocking its gesture keeps the user out of the menu while the root
        // page is being replaced.
        navigation.FlyoutControls!.IsPresented = false;
        navigation.FlyoutControls!.IsGestureEnabled = false;

        try
        {
            RegistrationViewModel registerViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await registerViewModel.Init();
            RegistrationPage registrationPage = new(navigation, registerViewModel);
            await registrationPage.InitializePage();

            SharedUI.SharedAppUI.Current.AppState = SharedUI.AppState.Unregistered;

            await navigation.SetRootPage(registrationPage);
        }
        finally
        {
            // This runs on success and on failure. IsPresented is not restored, so the flyout
            // stays closed.
            navigation.FlyoutControls!.IsGestureEnabled = true;
        }
    }

    /// <summary>
    /// This follows the same steps as registration, except the login view model gets no app token
    /// and has no Init call. Only the page is initialized before AppState becomes LoggedOut.
    /// </summary>
    public static async Task PushLoginView(SharedUI.Navigation.INavigationService navigation)
    {
        navigation.FlyoutControls!.IsPresented = false;
        navigation.FlyoutControls!.IsGestureEnabled = false;

        try
        {
            LoginViewModel loginViewModel = new(navigation, AbstractVelriVex.Core);
            LoginPage loginPage = new(navigation, loginViewModel);
            await loginPage.InitializePage();

            SharedUI.SharedAppUI.Current.AppState = SharedUI.AppState.LoggedOut;

            await navigation.SetRootPage(loginPage);
        }
        finally
        {
            navigation.FlyoutControls!.IsGestureEnabled = true;
        }
    }

    /// <summary>
    /// The order of the branches decides the pages. Locksmith wins over personal assistance, which
    /// wins over timesheets. Time and attendance and the clients page are considered only when none
    /// of those three is enabled. A communication page is then added in every branch if permissions
    /// allow.
    /// </summary>
    public static async Task PushMainView(SharedUI.Navigation.INavigationService navigation)
    {
        navigation.FlyoutControls!.IsPresented = false;
        navigation.FlyoutControls!.IsGestureEnabled = false;

        try
        {
            List<SharedUI.Pages.AbstractRenritoPage> pageList = new();

            // If locksmith, push the locksmith views, including the view for firmware upgrade.
            if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsLocksmithEnabled)
            {
                // The builder's list replaces the empty one, so pages from other builders are
                // never mixed in here.
                pageList = await GetLockSmithView(navigation);
            }

            // If PA Aide, push all PA Aide Views
            else if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceEnabled)
            {
                pageList = await GetPersonalAssistanceStartPage(navigation);
            }

            // If PA Timesheets, push the timesheet view
            else if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled)
            {
                pageList = await GetPersonalAssistanceTimesheetStartPage(navigation);
            }
            else
            {
                // The time and attendance start page is added first, so it becomes tab 0 ahead of
                // the clients page.
                if (AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled)
                {
                    // If TimeAndAttendance, push correct view
                    pageList = await GetTimeAndAttendanceStartPage(navigation);
                }

                // If DigitalKey, push the view for keymanagement
                if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled || AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled)
                {
                    // Clients
                    ClientsViewModel clientsViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                    await clientsViewModel.Init();

                    // Search
                    LockSearchViewModel lockSearchViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                    await lockSearchViewModel.Init();

                    // Init ClientPage.
                    ClientsPage clientsPage = new(navigation, clientsViewModel, lockSearchViewModel);
                    await clientsPage.InitializePage();

                    // The clients page is added when either digital key management or time and
                    // attendance is enabled. With both, the list is [workshift page, clients].
                    pageList.Add(clientsPage);
                }
            }

            // Communication
            SharedUI.Pages.AbstractRenritoPage? communicationPage = await GetCommunicationView(navigation);
            // Communication is always added last, so when it exists it is the final tab.
            if (communicationPage is not null)
            {
                pageList.Add(communicationPage);
            }

            // Build tabbed page from pageList.
            SharedUI.SharedAppUI.Current.AppState = SharedUI.AppState.LoggedIn;
            // AppState is set to LoggedIn before the root page is chosen. Two or more pages become
            // tabs: for example, locksmith with communication gives three tabs (start, firmware,
            // communication).
            if (pageList.Count > 1)
            {
                await navigation.SetRootPage(BuildCustomTabbedPage(pageList));
            }
            else if (pageList.Count == 1)
            {
                // A single page becomes the root on its own, with no tab bar.
                await navigation.SetRootPage(pageList.FirstOrDefault());
            }
            else
            {
                // No permission produced a page, so a DefaultPage with its own view model is shown
                // instead.
                DefaultViewModel viewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                await viewModel.Init();

                DefaultPage page = new(navigation, viewModel);
                await page.InitializePage();

                await navigation.SetRootPage(page);
            }
        }
        finally
        {
            // The gesture is turned back on even if a builder threw, for example the personal
            // assistance errors for a missing activity or client.
            navigation.FlyoutControls!.IsGestureEnabled = true;
        }
    }

    /// <summary>
    /// Adds the pages in list order and picks the starting tab from CoreInfo.MainViewStartPage.
    /// PushMainView only calls it with two or more pages; the empty-list branch returns a tabbed
    /// page with no children.
    /// </summary>
    private static SharedUI.Pages.RenritoCustomTabbedPage BuildCustomTabbedPage(List<SharedUI.Pages.AbstractRenritoPage> list)
    {
        // If list is empty, return empty page. Better safe than sorry.
        if (list.Count == 0)
        {
            return new SharedUI.Pages.RenritoCustomTabbedPage();
        }

        // Build tabbed page.
        SharedUI.Pages.RenritoCustomTabbedPage tabbedPage = new();
        // This asks for a navigation bar when the tabbed page is hosted inside a NavigationPage.
        NavigationPage.SetHasNavigationBar(tabbedPage, true);

        // Add all pages.
        foreach (SharedUI.Pages.AbstractRenritoPage p in list)
        {
            tabbedPage.Children.Add(p);
        }

        // Set correct tab from config.
        int mainViewStartPage = AbstractVelriVex.Core.CoreInfo?.MainViewStartPage ?? 0;
        // The index is 0 when CoreInfo is null. An index at or past the number of tabs falls back
        // to the first tab: with 3 pages, MainViewStartPage 5 selects tab 0 and 2 selects tab 2.
        if (mainViewStartPage < tabbedPage.Children.Count)
        {
            tabbedPage.CurrentPage = tabbedPage.Children[mainViewStartPage];
            // The tabbed page takes its title from the selected child's PageTitle. Every child
            // comes from the list, so the cast succeeds.
            tabbedPage.Title = (tabbedPage.Children[mainViewStartPage] as SharedUI.Pages.AbstractRenritoPage)?.PageTitle;
        }
        else
        {
            tabbedPage.CurrentPage = tabbedPage.Children[0];
            tabbedPage.Title = (tabbedPage.Children[0] as SharedUI.Pages.AbstractRenritoPage)?.PageTitle;
        }

        return tabbedPage;
    }

    /// <summary>
    /// Always returns exactly one page: the active workshift page if a workshift is running,
    /// otherwise the workshift selector.
    /// </summary>
    private static async Task<List<SharedUI.Pages.AbstractRenritoPage>> GetTimeAndAttendanceStartPage(SharedUI.Navigation.INavigationService navigation)
    {
        List<SharedUI.Pages.AbstractRenritoPage> pageList = new();
        if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift is not null)
        {
            ActiveWorkshiftViewModel viewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await viewModel.Init();
            ActiveWorkshiftPage page = new(navigation, viewModel);
            await page.InitializePage();

            pageList.Add(page);
        }
        else
        {
            WorkshiftSelectorViewModel viewmodel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await viewmodel.Init();
            WorkshiftSelectorPage page = new(navigation, viewmodel);
            await page.InitializePage();

            pageList.Add(page);
        }

        return pageList;
    }

    /// <summary>
    /// With no active workshift, the list holds only the PA main page. With one, it holds the PA
    /// active workshift page and, if digital key management is enabled, the locks page as a second
    /// tab.
    /// </summary>
    private static async Task<List<SharedUI.Pages.AbstractRenritoPage>> GetPersonalAssistanceStartPage(SharedUI.Navigation.INavigationService navigation)
    {
        List<SharedUI.Pages.AbstractRenritoPage> pageList = new();
        if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift is null)
        {
            PAMainViewModel viewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await viewModel.Init();
            PAMainPage page = new(navigation, viewModel);
            await page.InitializePage();

            pageList.Add(page);
        }
        else
        {
            // Init PAActiveWorkshiftPage.
            PerformedClientActivity clientActivity = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity
                ?? throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);

            // An active workshift needs an active client activity, or the statement above throws
            // NoClientActivityStarted. It also needs that activity's client: a null client throws
            // MissingClient. Neither exception is caught here; both leave PushMainView.
            Client client = await clientActivity.GetClient(
               AbstractVelriVex.Core.TimeAndAttendance.Model,
               AbstractVelriVex.Core.TimeAndAttendance.Authorization,
               AbstractVelriVex.Core.Settings,
               false) ??
               throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient);

            // The same client and activity go to the workshift view model and, below, to both lock
            // view models, so every tab refers to one client.
            PaActiveWorkshiftViewModel viewModel = new(client, clientActivity, navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await viewModel.Init();
            PAActiveWorkshiftPage activeWorkshiftPage = new(navigation, viewModel, true);
            await activeWorkshiftPage.InitializePage();

            pageList.Add(activeWorkshiftPage);

            // The locks page goes after the active workshift page, so it is the second tab.
            if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                // Init PALocksViewModel. This viewmodel will handle all stuff except actual locktoggle.
                PALocksViewModel paLocksViewModel = new(client, navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                await paLocksViewModel.Init();

                // Init LockViewModel. This viewmodel will handle the actual locktoggle.
                LockViewModel lockViewModel = new(client, navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                await lockViewModel.Init();

                // The locks page takes two view models: PALocksViewModel for everything except
                // toggling, and LockViewModel for the toggle itself.
                PALocksPage paLocksPage = new(navigation, paLocksViewModel, lockViewModel);
                await paLocksPage.InitializePage();

                pageList.Add(paLocksPage);
            }
        }

        return pageList;
    }

    /// <summary>
    /// Always returns one timesheet page, whatever the workshift state.
    /// </summary>
    private static async Task<List<SharedUI.Pages.AbstractRenritoPage>> GetPersonalAssistanceTimesheetStartPage(SharedUI.Navigation.INavigationService navigation)
    {
        List<SharedUI.Pages.AbstractRenritoPage> pageList = new();

        PATimesheetsMainViewModel viewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
        await viewModel.Init();
        PATimesheetsMainPage page = new(navigation, viewModel, false);
        await page.InitializePage();

        pageList.Add(page);

        return pageList;
    }

    /// <summary>
    /// Always returns two pages in fixed order: the start page, which combines the start and lock
    /// search view models, then the firmware page. With communication, locksmiths get three tabs.
    /// </summary>
    private static async Task<List<SharedUI.Pages.AbstractRenritoPage>> GetLockSmithView(SharedUI.Navigation.INavigationService navigation)
    {
        // This is the StartView for the locksmith profile.
        // Should contain a page with mcu-handling and a page handling staticId and things like that.

        List<SharedUI.Pages.AbstractRenritoPage> pageList = new();

        // First view.
        LocksmithStartViewModel startViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
        await startViewModel.Init();

        LocksmithLockSearchViewModel lockSearchViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
        await lockSearchViewModel.Init();

        LockSmithStartPage lockSmithStartPage = new(navigation, startViewModel, lockSearchViewModel);

        await lockSmithStartPage.InitializePage();
        pageList.Add(lockSmithStartPage);

        // Second view.
        LocksmithHandleFirmwareViewModel firmwareViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
        await firmwareViewModel.Init();

        LockSmithHandleFirmwarePage handleFirmwarePage = new(navigation, firmwareViewModel);
        await handleFirmwarePage.InitializePage();
        pageList.Add(handleFirmwarePage);

        return pageList;
    }

    /// <summary>
    /// Returns at most one page; all three cases use CommunicationPage with a different view model.
    /// Both flags give the combined communication view, only conversations gives the conversations
    /// view, and only administration messages gives the administration view. The result is null
    /// when CommunicationManager is null or both flags are off.
    /// </summary>
    private static async Task<SharedUI.Pages.AbstractRenritoPage?> GetCommunicationView(SharedUI.Navigation.INavigationService navigation)
    {
        GrantedCommunicationPermissions? communicationPermissions = AbstractVelriVex.Core.CommunicationManager?.Authorization.Permissions;
        // Comparing with == true treats null permissions as false. The second operand is only read
        // once the first is true, so the permissions are not null there.
        if (communicationPermissions?.EnableConversations == true && communicationPermissions.EnableAdministrationMessages)
        {
            // return the communicationView
            CommunicationViewModel communicationViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await communicationViewModel.Init();
            CommunicationPage communicationPage = new(navigation, communicationViewModel);
            await communicationPage.InitializePage();
            return communicationPage;
        }

        if (communicationPermissions?.EnableConversations == true)
        {
            // return the conversationsView
            ConversationsViewModel conversationsViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await conversationsViewModel.Init();
            CommunicationPage communicationPage = new(navigation, conversationsViewModel);
            await communicationPage.InitializePage();
            return communicationPage;
        }

        if (communicationPermissions?.EnableAdministrationMessages == true)
        {
            // return the administrationInformationView
            AdministrationInformationViewModel administrationInformationViewModel = new(navigation, AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
            await administrationInformationViewModel.Init();
            CommunicationPage communicationPage = new(navigation, administrationInformationViewModel);
            await communicationPage.InitializePage();
            return communicationPage;
        }

        return null;
    }
}
