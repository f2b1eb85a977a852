// Plays the phone's part to start zenneTo here and no more: a fresh phone (its data in the folder given, default
// ./phone-data), AndroidStartup (which starts MainActivity), and the phone's main thread. With "boot" before the
// folder the phone is switched on with the app not running, and BOOT_COMPLETED starts it through its BootReceiver.
// What the phone shows is printed. The user's touches come from standard input, one a line (the README lists them);
// "popup <touch>" acts on the top popup. It ends when the app closes (CloseAppMessage -> FinishAffinity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Gms.Maps.Model;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;

var finished = new ManualResetEventSlim();
var boot = args.FirstOrDefault() == "boot";
Handset.Boot(args.Skip(boot ? 1 : 0).FirstOrDefault() ?? "phone-data");
Handset.AppFinished += finished.Set;
if (boot) Handset.BootCompleted();
else Handset.Post(() => new zenneTo.AndroidStartup());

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
        double N(int i) => double.Parse(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "click": Handset.Run(() => (Handset.Named<IButtonController>(Shown(page), rest) ?? Get<Button>(page, b => b.Text == rest, rest)).SendClicked()).Wait(); break;
                case "check": Handset.Run(() => Named<CheckBox>(page, rest).IsChecked ^= true).Wait(); break;
                case "type": Handset.Run(() => Named<InputView>(page, words[1]).Text = words.Length > 2 ? words[2] : "").Wait(); break;
                case "done": Handset.Run(() => Named<Entry>(page, rest).SendCompleted()).Wait(); break;
                case "toggle": Handset.Run(() => (Handset.Named<Switch>(Shown(page), rest) ?? Get<Switch>(Row(page, rest).Cell, s => true, rest)).IsToggled ^= true).Wait(); break;
                case "set": Handset.Run(() => Set(Named<Element>(page, words[1]), words[2])).Wait(); break;
                case "select": Handset.Run(() => { var (list, item, _) = Row(page, rest); list.SelectedItem = item; }).Wait(); break;
                case "longpress": Handset.Run(() => { Get<Xamarin.Forms.Maps.Map>(page, m => true, "map"); Handset.Maps.Last().LongPress(new LatLng(N(0), N(1))); }).Wait(); break;
                case "answer": Handset.Answer(rest); break;
                case "back": Handset.PressBack().Wait(); break;
                case "show": Handset.Run(() => Show(page)).Wait(); break;
                case "position": Geolocation.Location = new Location(N(0), N(1)); Console.WriteLine("[phone] position " + rest); break;
                case "battery": Battery.ChargeLevel = N(0); Console.WriteLine("[phone] battery " + rest); break;
                case "shake": Handset.Shake().Wait(); break;
                case "move": Handset.Run(() => Accelerometer.Read(N(0), N(1), N(2))).Wait(); break;
                case "press": Handset.PressNotificationAction(); break;
                case "screen" when rest == "on": Handset.ScreenOn(); break;
                case "screen" when rest == "off": Handset.ScreenOff(); break;
                case "shutdown": Handset.Shutdown(); break;
                case "swipe": Handset.SwipeAway(); break;
                default: Console.WriteLine("[phone] ? " + line); break;
            }
        }
        catch (Exception e) { Console.WriteLine("[phone] cannot: " + e.GetBaseException().Message); }
    }
}) { IsBackground = true }.Start();

finished.Wait();

static T Named<T>(Element page, string name) where T : class
    => Handset.Named<T>(Shown(page), name) ?? throw new ArgumentException("no " + name);

static T Get<T>(Element element, Func<T, bool> match, string what) where T : Element
    => Handset.Find(Shown(element), match) ?? throw new ArgumentException("no " + what);

static Element Shown(Element page) => page ?? throw new InvalidOperationException("nothing is shown");

static void Set(Element picker, string value)
{
    if (picker is TimePicker time) time.Time = TimeSpan.ParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture);
    else ((DatePicker)picker).Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
}

// the list row that shows this text: its list, item and cell
static (ListView List, object Item, Element Cell) Row(Element page, string text)
{
    foreach (var list in Lists(Shown(page)))
        foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
            if (Texts(cell).Any(t => t.Trim() == text))
                return (list, cell.BindingContext, cell);
    throw new ArgumentException("no row " + text);
}

static IEnumerable<ListView> Lists(Element element)
    => element is ListView list ? new[] { list } : element.LogicalChildren.SelectMany(Lists);

// what a row shows: its labels' texts and its switches
static IEnumerable<string> Texts(Element element)
{
    if (element is VisualElement v && !v.IsVisible) yield break;
    if (element is Label label && !string.IsNullOrEmpty(label.Text)) yield return label.Text;
    if (element is Switch s) yield return s.IsToggled ? "[on]" : "[off]";
    if (element is TextCell t) { yield return t.Text; yield return t.Detail; }
    foreach (var child in element is ViewCell c ? new[] { c.View } : (IEnumerable<Element>)element.LogicalChildren)
        foreach (var text in Texts(child)) yield return text;
}

// prints what the page shows, a line an element: its kind, its x:Name when it has one, and its value
static void Show(Element page)
{
    var names = Shown(page).GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Select(f => (f.Name, Value: f.GetValue(page) as Element)).Where(f => f.Value != null)
        .GroupBy(f => f.Value).ToDictionary(g => g.Key, g => g.First().Name);
    Console.WriteLine("[phone] " + page.GetType().Name + " shows:");
    void Walk(Element e)
    {
        if (e is VisualElement v && !v.IsVisible) return;
        var value = e switch
        {
            Label l => ("label", l.Text),
            Button b => ("button", b.Text),
            ImageButton i => ("image button", (i.Source as FileImageSource)?.File),
            InputView input => ("entry", input.Text),
            Switch s => ("switch", s.IsToggled ? "on" : "off"),
            CheckBox c => ("check box", c.IsChecked ? "checked" : "not checked"),
            TimePicker t => ("time", t.Time.ToString(@"hh\:mm")),
            DatePicker d => ("date", d.Date.ToString("yyyy-MM-dd")),
            ListView => ("list", ""),
            Xamarin.Forms.Maps.Map => ("map", ""),
            _ => default
        };
        if (value.Item1 != null)
            Console.WriteLine("  " + value.Item1 + (names.TryGetValue(e, out var name) ? " " + name : "") + ": " + value.Item2);
        if (e is ListView list)
        {
            foreach (var row in ((ITemplatedItemsView<Cell>)list).TemplatedItems.Select(c => string.Join(" | ", Texts(c).Where(t => !string.IsNullOrWhiteSpace(t)))))
                if (row != "") Console.WriteLine("    - " + row);
        }
        else
            foreach (var child in e.LogicalChildren)
                Walk(child);
    }
    Walk(page);
}
