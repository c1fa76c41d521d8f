/*
 * Extends the shared report-a-problem page with a bottom-aligned notice made of an icon and a
 * localized downloading-lock-logs text. Everything happens in the constructor: the base
 * constructor runs first with the same navigation service and view model, and the notice is then
 * appended after whatever the base placed in ReportLayout.
 */
using Xamarin.Forms;
using VelriVex.ViewModels;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI;
using SharedResources;
using SharedResources.Styles;
using VelriVex.CustomControls;

namespace VelriVex.Pages
{
    internal sealed class ReadAndReportLockLogsPage : ReportProblemPage
    {
        public ReadAndReportLockLogsPage(INavigationService navigation, ReadAndReportLockLogsViewModel reportAProblemViewModel)
            : base(navigation, reportAProblemViewModel)
        {
            // The Frame has IsClippedToBounds set so its 8-unit rounded corners also clip the
            // content, and End alignment on both the frame and the inner stack keeps the notice at
            // the bottom of the report layout.
            ReportLayout.Children.Add(new Xamarin.Forms.Frame
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = SharedStyles.MrBlueSky,
                CornerRadius = 8,
                IsClippedToBounds = true,
                Padding = new Thickness(8, 8, 8, 8),
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    Spacing = 8,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                            {
                                new Image
                                {
                                    // The horizontal stack places this 24-unit tinted icon to the
                                    // left of the label, 8 units apart, and the label fills the
                                    // remaining width.
                                    Source = SharedControls.LoadIconAsSource("\uE92B",SharedStyles.BlueMonday,24),
                                    VerticalOptions = LayoutOptions.Center
                                },
                                new Label
                                {
                                    Text = SharedResources.Resources.SharedResource.TextDownloadingLockLogsStayNear,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    TextColor = SharedStyles.SecondaryTextColor,
                                    FontSize = SharedStyles.GetFontSize(NamedSize.Medium,typeof(Label)),
                                },
                            }
                }
            });
        }
    }
}
