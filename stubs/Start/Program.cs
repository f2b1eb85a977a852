// Plays the phone's part to start zenneTo here and no more: a fresh phone (its data in the folder given, default
// ./phone-data), AndroidStartup (which starts MainActivity), and the phone's main thread. What the phone shows is
// printed. The user's touches come from standard input, one a line:
//   click <name or button text> | type <name> <text> | check <name> | answer <button> | back
//   (popup click/type/check ... acts on the top popup)
// It ends when the app closes (CloseAppMessage -> FinishAffinity).
using System;
using System.Linq;
using System.Threading;
using Phone;
using Xamarin.Forms;

var finished = new ManualResetEventSlim();
Handset.Boot(args.Length > 0 ? args[0] : "phone-data");
Handset.AppFinished += finished.Set;
Handset.Post(() => new zenneTo.AndroidStartup());

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var words = line.Trim().Split(' ', 3);
        Element page = Handset.ShownPage;
        if (words[0] == "popup" && words.Length > 1)
        {
            page = Handset.Popups.LastOrDefault();
            words = line.Trim().Substring(6).Split(' ', 3);
        }
        try
        {
            switch (words[0])
            {
                case "click": Handset.Run(() => (page.FindByName<IButtonController>(line.Trim().Substring(6)) ?? Find<Button>(page, b => b.Text == line.Trim().Substring(6))).SendClicked()).Wait(); break;
                case "check": Handset.Run(() => page.FindByName<CheckBox>(words[1]).IsChecked ^= true).Wait(); break;
                case "type": Handset.Run(() => page.FindByName<InputView>(words[1]).Text = words.Length > 2 ? words[2] : "").Wait(); break;
                case "answer": Handset.Answer(line.Trim().Substring(7)); break;
                case "back": Handset.PressBack(); break;
                default: Console.WriteLine("[phone] ? " + line); break;
            }
        }
        catch (Exception e) { Console.WriteLine("[phone] cannot: " + e.GetBaseException().Message); }
    }
}) { IsBackground = true }.Start();

finished.Wait();

static T Find<T>(Element element, Func<T, bool> match) where T : Element
    => element is T t && match(t) ? t : ((IElementController)element).LogicalChildren.Select(c => Find(c, match)).FirstOrDefault(f => f != null);
