/*
 * Chooses templates for a colleague list that mixes group headers with colleague entries. An
 * online colleague gets a callable entry when phone-call conversations are enabled and they have
 * at least one online device; otherwise the entry has no call button. Offline colleagues also lose
 * the online icon. Header items become a label showing the shared online or offline caption. Every
 * colleague template starts from SetupTemplate, which binds the name, the resource id and the
 * automation id of each part to the item's Resource.
 */
using System;
using SharedResources.Resources;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Model;
using Xamarin.Forms;
using SharedResources.AutomationIds;

namespace QuabeLio.CustomControls.DataTemplates
{
    public class OnlineResourceTemplateSelector : DataTemplateSelector
    {
        private const string DEBUG_TAG = nameof(OnlineResourceTemplateSelector);
        private readonly DataTemplate onlineResourceDataTemplate;
        private readonly DataTemplate onlineResourceWithoutPhoneNumberDataTemplate;
        private readonly DataTemplate offlineResourceDataTemplate;

        /// <summary>
        /// Fixed at construction, so a change in call permission needs a new selector.
        /// </summary>
        private readonly bool permissionToCallColleague;

        public OnlineResourceTemplateSelector(bool enableConversationsByPhonecall, Command callButtonCommand)
        {
            permissionToCallColleague = enableConversationsByPhonecall;

            onlineResourceDataTemplate = new DataTemplate(() =>
            {
                var itemTemplate = SetupTemplate();
                itemTemplate.CallButton.Command = callButtonCommand;
                // The call command receives the entry's OnlineDevice collection, not the entry
                // itself.
                itemTemplate.CallButton.SetBinding(CommandGridLayout.CommandParameterProperty, nameof(ResourceOnlineStatus.OnlineDevice));
                return itemTemplate;
            });

            onlineResourceWithoutPhoneNumberDataTemplate = new DataTemplate(() =>
             {
                 var itemTemplate = SetupTemplate();
                 itemTemplate.CallButton.IsVisible = false;
                 return itemTemplate;
             });

            offlineResourceDataTemplate = new DataTemplate(() =>
            {
                var itemTemplate = SetupTemplate();
                itemTemplate.OnlineIcon.IsVisible = false;
                itemTemplate.CallButton.IsVisible = false;
                return itemTemplate;
            });
        }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Order matters: both ResourceOnlineStatus checks run before the OnlineStatus check,
            // so resource entries never reach the header branch.
            if (item is ResourceOnlineStatus resource && resource.IsOnline)
            {
                // An online colleague with zero online devices, or any online colleague while
                // calls are disabled, falls through to the template without a call button.
                if (permissionToCallColleague && resource.OnlineDevice.Count > 0)
                {
                    return onlineResourceDataTemplate;
                }

                return onlineResourceWithoutPhoneNumberDataTemplate;
            }
            else if (item is ResourceOnlineStatus offlineResource && !offlineResource.IsOnline)
            {
                return offlineResourceDataTemplate;
            }
            else if (item is OnlineStatus headerItem)
            {
                // A new template is built on every call because the header text depends on this
                // item's IsOnline value.
                return new DataTemplate(() =>
                {
                    var headerLabel = SharedControls.GetHeaderLabel(string.Empty);
                    headerLabel.Text = headerItem.IsOnline ? SharedResource.ColleaguesOnline : SharedResource.ColleaguesOffline;
                    headerLabel.SetAutomationId(string.Format(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceListGroupHeader, headerLabel.Text));
                    return headerLabel;
                });
            }
            else
            {
                // Any other item type stops list rendering with an exception.
                throw new NotImplementedException($"Item of type: {item.GetType()} is not supported");
            }
        }

        private ColleagueInformationSegment SetupTemplate()
        {
            var itemTemplate = new ColleagueInformationSegment();

            // FallbackValue covers a path that cannot be resolved, such as a null Resource, so the
            // label then shows the unknown text.
            var bindingResourceName = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.Fullname)}",
                FallbackValue = SharedResource.TextUnknown
            };

            // The automation id is the full name placed into the ResourceNameLabel format. The
            // fallback formats the same pattern with the unknown text, so the id keeps its shape.
            var automationBindingResourceName = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.Fullname)}",
                StringFormat = AutomationIds.HomeCare.Communication.ConversationsPage.ResourceNameLabel,
                FallbackValue = string.Format(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceNameLabel, SharedResource.TextUnknown)
            };

            itemTemplate.ResourceName.SetBinding(Label.TextProperty, bindingResourceName);
            itemTemplate.ResourceName.SetAutomationBinding(automationBindingResourceName);

            // The doubled braces leave a literal {0} placeholder after the caption. For example,
            // caption "ID" and ObjectId 42 give "ID 42".
            var bindingResourceId = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.ObjectId)}",
                StringFormat = $"{SharedResource.TextResourceId} {{0}}",
                FallbackValue = $"{SharedResource.TextResourceId} {SharedResource.TextUnknown}"
            };

            var automationBindingResourceId = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.ObjectId)}",
                StringFormat = AutomationIds.HomeCare.Communication.ConversationsPage.ResourceIdLabel,
                FallbackValue = string.Format(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceIdLabel, SharedResource.TextUnknown)
            };

            itemTemplate.ResourceId.SetBinding(Label.TextProperty, bindingResourceId);
            itemTemplate.ResourceId.SetAutomationBinding(automationBindingResourceId);

            // The icon and call-button ids are also keyed by full name, so every part of one entry
            // carries the same name in its id.
            var automationBindingOnlineStatus = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.Fullname)}",
                StringFormat = AutomationIds.HomeCare.Communication.ConversationsPage.ResourceOnlineStatusIcon,
                FallbackValue = string.Format(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceOnlineStatusIcon, SharedResource.TextUnknown)
            };
            itemTemplate.OnlineIcon.SetAutomationBinding(automationBindingOnlineStatus);

            var automationBindingCallButton = new Binding
            {
                Path = $"{nameof(ResourceOnlineStatus.Resource)}.{nameof(Resource.Fullname)}",
                StringFormat = AutomationIds.HomeCare.Communication.ConversationsPage.ResourceCallButton,
                FallbackValue = string.Format(AutomationIds.HomeCare.Communication.ConversationsPage.ResourceCallButton, SharedResource.TextUnknown)
            };
            itemTemplate.CallButton.SetAutomationBinding(automationBindingCallButton);

            return itemTemplate;
        }
    }
}
