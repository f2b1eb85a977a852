// Plays the phone's part to start zenneTo here and no more: a fresh phone (its data in the folder given, default
// ./phone-data), AndroidStartup (which starts MainActivity), and the phone's main thread. What the phone shows is
// printed. The user's touches come from standard input, one a line:
//   click <name or button text> | type <name> <text> | check <name> | select <list row text> | answer <button> | back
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
        line = line.Trim();
        Element page = Handset.ShownPage;
        if (line.StartsWith("popup "))
        {
            page = Handset.Popups.LastOrDefault();
            line = line.Substring(6);
        }
        var words = line.Split(' ', 3);
        var rest = line.Substring(words[0].Length).Trim();
        try
        {
            switch (words[0])
            {
                case "click": Handset.Run(() => (Handset.Named<IButtonController>(page, rest) ?? Handset.Find<Button>(page, b => b.Text == rest)).SendClicked()).Wait(); break;
                case "check": Handset.Run(() => Handset.Named<CheckBox>(page, rest).IsChecked ^= true).Wait(); break;
                case "type": Handset.Run(() => Handset.Named<InputView>(page, words[1]).Text = words.Length > 2 ? words[2] : "").Wait(); break;
                case "select": Handset.Run(() => { var list = Handset.Find<ListView>(page, l => true); list.SelectedItem = list.ItemsSource.Cast<object>().First(i => i.GetType().GetProperties().Any(p => Equals(p.GetValue(i), rest))); }).Wait(); break;
                case "answer": Handset.Answer(rest); break;
                case "back": Handset.PressBack(); break;
                default: Console.WriteLine("[phone] ? " + line); break;
            }
        }
        catch (Exception e) { Console.WriteLine("[phone] cannot: " + e.GetBaseException().Message); }
    }
}) { IsBackground = true }.Start();

finished.Wait();
