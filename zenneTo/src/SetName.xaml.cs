using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Messages;

namespace zenneTo
{
    //Asks for a name or number and sends a message back.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetName : Rg.Plugins.Popup.Pages.PopupPage
    {
        //local variables
        string myDetails;
        bool textKeyboard;

        //topic,details,type of keyboard
        public SetName(string topic, string details, bool keyboard)
        {
            InitializeComponent();
            ///set veriables
            label1.Text = topic;
            myDetails = details;
            textKeyboard = keyboard;  //true for text keyboard
            if (textKeyboard)
            {  //set up for text keyboard
                Name1.IsVisible = true;
                Num1.IsVisible = false;
            }
            else
            {  //set up for number keyboard
                Name1.IsVisible = false;
                Num1.IsVisible = true;
            }
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            NameMessage theMessage = new NameMessage { Name = "Cancel", Info = "Cancel" };
            MessagingCenter.Send<NameMessage>(theMessage, "NameMessage");
            PopupNavigation.Instance.PopAsync();  //clean up

        }

        void Ok_Clicked(object sender, EventArgs e)
        {
            //user presses ok - send message back and get rid of this page.
            //set up reply message.
            NameMessage theMessage = new NameMessage();
            if (textKeyboard)
            {
                theMessage.Name = Name1.Text;  //expecting a name type answer
            }
            else
            {
                theMessage.Name = Num1.Text;  //expecting a number type answer
            }

            //send back what was in details -  a user can change this
            theMessage.Info = myDetails;
            MessagingCenter.Send<NameMessage>(theMessage, "NameMessage");
            PopupNavigation.Instance.PopAsync();  //clean up
        }

    }
}
