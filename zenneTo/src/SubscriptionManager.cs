/*
 * Tracks a user's subscription through Xamarin.Forms MessagingCenter messages and posts
 * subscription mode changes to a web endpoint. The constructor registers a handler for check
 * responses. A reply only takes effect after SubscriptionCheck has stored the user info.
 * UpdateSubscriptionCloud posts a copy of the user record as JSON, then sends a settings message
 * even if the post threw.
 */
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Newtonsoft.Json;
using zenneTo.Dtos;
using zenneTo.Messages;

namespace zenneTo
{
    public class SubscriptionManager
    {
        UserDto myInfo;
        HttpClient client;
        string myUrl;
        bool subscriptionCheckSent;
        Exception ex2;
        Boolean trialEndSent;
        Boolean subscriptionButtonPressed;

        public SubscriptionManager(string myUrl1)
        {
            myUrl = myUrl1;
            client = new HttpClient();
            HandleSubscriptionStatus();
            subscriptionButtonPressed = false;
            subscriptionCheckSent = false;
            trialEndSent = false;
        }

        public void SubscriptionCheck(UserDto myInfo1)
        {
            // The user info must be stored before the check message goes out, because the response
            // handler drops every reply while this field is null.
            myInfo = myInfo1;
            MessagingCenter.Send(new SubscriptionCheckMessage(), "SubscriptionCheckMessage");
        }

        void HandleSubscriptionStatus()
        {
            // "Error" replies and replies arriving before any user info is stored are ignored;
            // only "Ended" raises SubscriptionEndMessage.
            MessagingCenter.Subscribe<SubscriptionCheckResponseMessage>(this, "SubscriptionCheckResponseMessage", (message) =>
            {
                if (message.Response == "Error")
                {
                    return;
                }

                if (myInfo == null)
                {
                    return;
                }

                if (message.Response == "Ended")
                { 
                    MessagingCenter.Send(new SubscriptionEndMessage(), "SubscriptionEndMessage");
                }

                return;
            });
        }

        public async void UpdateSubscriptionCloud(int mode, UserDto myInfo1, string purchasetoken)
        {
            // This local shadows the field, so the stored user info is left unchanged.
            UserDto myInfo = new UserDto();
            myInfo.GroupCode = myInfo1.GroupCode;
            myInfo.GroupPassword = myInfo1.GroupPassword;
            myInfo.UserName = myInfo1.UserName;
            myInfo.GroupSize = myInfo1.GroupSize;
            myInfo.PurchaseToken = purchasetoken;
            myInfo.VersionNumber = 0;
            myInfo.PricingModel = 1;
            myInfo.Reserved1 = "";
            myInfo.Reserved2 = "";

            // Mode 3 means cancellation and also zeroes GroupSizeUpdated; any other mode clears
            // the cancelled flag.
            if (mode == 3)
            {
                myInfo.SubscriptionCancelled = true;
                myInfo.GroupSizeUpdated = 0;
            }
            else
            {
                myInfo.SubscriptionCancelled = false;
            }
            myInfo.SubscriptionType = mode;

            try
            {
                var subCommand = "SetSubscriptionMode";
                // Plain concatenation, so myUrl must already end where the command name can be
                // appended.
                string url = myUrl + subCommand;
                var json = JsonConvert.SerializeObject(myInfo);

                var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            }
            catch (Exception ex1)
            {
                // The failure is kept in a field and not rethrown; the response status is never
                // checked.
                ex2 = ex1;
            }
            SettingsInternalMessage m = new SettingsInternalMessage();
            // The status follows the mode alone, not whether the post succeeded.
            if (mode == 3)
            {
                m.Status = "Cancelled";
            }
            else
            {
                m.Status = "Ok";
            }
            MessagingCenter.Send(m, "SettingsInternalMessage");
        }

    }
}
