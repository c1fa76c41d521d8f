/*
 * A privacy notice view: a scroll view with an always-visible vertical scroll bar around a
 * centered image above one label. The label's formatted text alternates bold section titles with
 * plain messages, all from localized resources.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.Layouts
{
    public class PrivacyAgreementLayout : StackLayout
    {
        public PrivacyAgreementLayout()
        {
            var paperIcon = SharedControls.LoadImage2(SharedResources.Images.SharedImages.PaperLeaves);
            // Centering is set on the image itself because the inner StackLayout stretches its
            // children across its width.
            paperIcon.HorizontalOptions = LayoutOptions.Center;

            // The ScrollView is this stack's only child, so the image and the text scroll together
            // as one block.
            Children.Add(new ScrollView {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = new StackLayout()
                {
                    Children = {
                        paperIcon,
                        new Label()
                        {
                            TextColor = SharedStyles.PrimaryTextColor,
                            FormattedText = new FormattedString()
                            {
                                Spans = {
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyPrivacyTitle}{System.Environment.NewLine}", FontAttributes = FontAttributes.Bold },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyPrivacyMessage}{System.Environment.NewLine}{System.Environment.NewLine}" },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyDataTitle}{System.Environment.NewLine}", FontAttributes = FontAttributes.Bold },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyDataMessage}{System.Environment.NewLine}{System.Environment.NewLine}" },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyPersonalDataTitle}{System.Environment.NewLine}", FontAttributes = FontAttributes.Bold },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyPersonalDataMessage}{System.Environment.NewLine}{System.Environment.NewLine}" },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyProcessingTitle}{System.Environment.NewLine}", FontAttributes = FontAttributes.Bold },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyProcessingMessage}{System.Environment.NewLine}{System.Environment.NewLine}" },
                                    new Span { Text = $"{SharedResource.ReportAProblemPrivacyThisIsNecessary}" },
                                }
                            }
                        }
                    }
                }
            }); ;
        }
    }
}
