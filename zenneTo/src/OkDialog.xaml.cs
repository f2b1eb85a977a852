/*
 * Shows two lines of text in a popup and reports the user's choice through MessagingCenter as an
 * OkMessage. The message carries the caller's type string and status 1 for OK or 0 for Cancel. The
 * popup then closes.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Messages;
using Xamarin.Essentials;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OkDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        //message type
        string myMessageType;
        string messageName;
        /// <summary>
        /// The type is echoed back in each result so a subscriber can tell which dialog answered.
        /// </summary>
        public OkDialog(string type, string topic,string topic2)
        {
            InitializeComponent();
            myMessageType = type;
            label1.Text = topic;
            label2.Text = topic2;
            // Subscribers must listen under this exact name to receive the result.
            messageName ="OKResultMessage";
        }
        //User click result declaration
        void Cancel_Clicked(object sender, EventArgs e)
        {
            //0 for negative response
            MessagingCenter.Send<OkMessage>(new OkMessage() { Type = myMessageType, Status = 0 }, messageName);
            // PopAsync is not awaited, so the handler returns before the popup has finished
            // closing.
            PopupNavigation.Instance.PopAsync();
        }
        void Ok_Clicked(object sender, EventArgs e)
        {
            //1 for positive response
            MessagingCenter.Send<OkMessage>(new OkMessage() { Type = myMessageType, Status = 1 }, messageName);
            PopupNavigation.Instance.PopAsync();
        }
    }
}
