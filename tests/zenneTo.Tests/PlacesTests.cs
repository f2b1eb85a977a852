/*
 * Drives Anna's places screens and the maps the renderer draws, and checks each step against what
 * the service stores and what the main page lists. Each test first calls Start, which makes a
 * group on the service through TestApp and waits until the main page holds Anna's first report.
 * Tick fires the tracking alarm so the main page reads the service again. Drawn counts maps from
 * the phone's boot, so within one test its index has to follow the order in which MapPages open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // Anna's places (PlaceParameters, PlaceNames, SetName) and the maps CustomMapRenderer draws (MapPage)
    public class PlacesTests
    {
        /// <summary>
        /// The group code and password Start got from the service; Stored and the SetLocation posts
        /// reuse them.
        /// </summary>
        SystemInfo info;
        /// <summary>
        /// The main page Start waited for; Users and BobStatus read its private myUsers field
        /// through it.
        /// </summary>
        TrackerMainPage main;

        // Anna (admin) and Bob in a group; Anna's phone is at 61, 25 and has reported once
        async Task Start()
        {
            // Anna comes first, so StartInGroupAsync makes her admin with symbol red_MarkerA.png
            // and Bob member with blue_MarkerB.png (index 0 gives red, index 1 blue, plus each
            // name's first letter in upper case).
            info = await TestApp.StartInGroupAsync(new Location(61, 25), "Anna", "Bob");
            main = await TestApp.WaitPage<TrackerMainPage>();
            // A latitude of 61 appears only once Anna's own position has been reported and read
            // back, so later position checks do not race the first report.
            await Tick(() => Users().Any(u => u.UserName == "Anna" && u.Latitude == 61));
        }

        /// <summary>
        /// Found by its field name through Handset.Named; Get throws ArgumentException when the
        /// page has no such member.
        /// </summary>
        UserInfo[] Users() => TestApp.Get<UserInfo[]>(main, "myUsers");

        /// <summary>
        /// An empty string when Bob has no status yet, so the Contains checks in the tests do not
        /// meet null.
        /// </summary>
        string BobStatus() => Users().Single(u => u.UserName == "Bob").MoveStatus ?? "";

        // the phone's alarm fires until the main page shows what cond asks
        static async Task Tick(Func<bool> cond)
        {
            // Up to 20 rounds of at most 1 s each, so about 20 s before the test fails.
            for (var i = 0; i < 20; i++)
            {
                // Alarm is null while no alarm is set; that round then only waits for the
                // condition.
                await TestApp.Run(() => TestApp.Alarm()?.Send());
                if (await TestApp.WaitFor(cond, 1000)) return;
            }
            Assert.Fail("not reported");
        }

        // the map the renderer drew for the n-th MapPage shown on this phone
        static async Task<GoogleMap> Drawn(int n)
        {
            await TestApp.WaitPage<MapPage>();
            // Handset.Maps keeps every map drawn since boot, so waiting for exactly n maps returns
            // the map of this page and not an earlier one.
            Assert.True(await TestApp.WaitFor(() => Handset.Maps.Count == n), "map not drawn");
            return Handset.Maps[n - 1];
        }

        /// <summary>
        /// As a tuple, so Assert.Equal compares positions by value.
        /// </summary>
        static (double, double) At(LatLng p) => (p.Latitude, p.Longitude);

        static async Task<Place> Listed(PlaceParameters page, string name)
        {
            Place place = null;
            // The assignment inside the condition keeps the matching place; ListItems gives null
            // while the list has no ItemsSource, and ?. then skips the search.
            Assert.True(await TestApp.WaitFor(() => (place = TestApp.ListItems<Place>(page)?.FirstOrDefault(p => p.PlaceName == name)) != null), name + " not listed");
            return place;
        }

        /// <summary>
        /// Anna's places as the service holds them, read apart from the phone's list.
        /// </summary>
        Task<List<PlaceDto>> Stored() => TestApp.GetJson<List<PlaceDto>>($"GetPlaces/{info.GroupCode}/{info.GroupPassword}/Anna");

        [Fact]
        public async Task AddAPlaceAndMoveItOnTheMap()
        {
            await Start();
            var places = await TestApp.Open<PlaceParameters>(main, "PlacesButton");
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<Label>(places, "noplaces").Text == "No places yet defined"));

            var names = await TestApp.Open<PlaceNames>(places, "PlaceButton");
            await TestApp.Enter(names, "placename", "Home");
            await TestApp.Enter(names, "range1", "5");
            // A range of 5 lies below 20, so the dialog comes and the range is entered again.
            await TestApp.Answer("OK", "Place range should be between 20 - 30000 meters");
            await TestApp.Enter(names, "range1", "500");
            await TestApp.Enter(names, "address", "60.1, 24.9");
            await TestApp.Click(names, "SaveButton");
            await TestApp.Answer("OK", "Press few seconds on new location");
            var map = await Drawn(1);
            // The circle is centred on the typed address, with the range of 500 as its radius in
            // metres.
            Assert.Equal(((60.1, 24.9), 500d), await TestApp.Run(() => (At(map.Circles.Single().Center), map.Circles.Single().Radius)));

            // A long press moves the circle's centre but keeps its radius.
            await TestApp.Run(() => map.LongPress(new LatLng(60.2, 25)));
            Assert.Equal((60.2, 25d), await TestApp.Run(() => At(map.Circles.Single().Center)));
            await TestApp.Back(); // PlaceNames stores the moved place with its address geocoded back, and returns
            var home = await Listed(places, "Home");
            // The list shows the address followed by ",  Range: 500 m", with two spaces after the
            // comma.
            Assert.Equal("60.2, 25,  Range: 500 m", home.PlaceAddress);
            var stored = Assert.Single(await Stored());
            Assert.Equal(("Home", 60.2, 25d, 500, "60.2, 25"), (stored.PlaceName, stored.Latitude, stored.Longitude, stored.Range, stored.PlaceAddress));

            names = await TestApp.Open<PlaceNames>(places, "PlaceButton");
            await TestApp.Enter(names, "placename", "Home");
            // A name already in the list is refused.
            await TestApp.Answer("OK", "Home is already in use");
            await TestApp.Enter(names, "placename", "Work"); // at my current location
            await TestApp.Enter(names, "range1", "100");
            // With mylocation checked, the address comes from the position Start gave the phone,
            // 61, 25.
            await TestApp.Run(() => TestApp.Get<CheckBox>(names, "mylocation").IsChecked = true);
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<Button>(names, "address").Text == "61, 25"));
            await TestApp.Click(names, "SaveButton");
            await TestApp.Answer("OK", "Press few seconds on new location");
            map = await Drawn(2);
            Assert.Equal(((61d, 25d), 100d), await TestApp.Run(() => (At(map.Circles.Single().Center), map.Circles.Single().Radius)));
            await TestApp.Back();
            Assert.Equal("61, 25,  Range: 100 m", (await Listed(places, "Work")).PlaceAddress);
            // Handset.Errors stays empty only when no error was logged on the phone during the
            // test.
            Assert.Empty(Handset.Errors);
        }

        [Fact]
        public async Task AroundMeShownOnTheMapThenDeleted()
        {
            // Disposed at the end of the test; setting Failing makes the matching requests fail.
            using var net = new FlakyNetwork();
            await Start();
            // The places page is opened and left once through its Back button before it is used.
            await TestApp.Tap(await TestApp.Open<PlaceParameters>(main, "PlacesButton"), "Back");
            await TestApp.WaitPage<TrackerMainPage>();
            var places = await TestApp.Open<PlaceParameters>(main, "PlacesButton");
            // Enter opens the SetName popup and types into Name1, or into Num1 when Name1 is
            // hidden.
            await TestApp.Enter(places, "AroundMeButton", "10");
            await TestApp.Answer("OK", "Place range should be between 20 - 30000 meters");
            await TestApp.Enter(places, "AroundMeButton", "300");
            var place = await Listed(places, "Around Me");
            Assert.Equal("My current location as center of place", place.PlaceAddress);
            // Bob reports 0.001 degrees of latitude north of Anna, about 111 m, which lies inside
            // the 300 m range.
            await TestApp.PostJson("SetLocation", new LocationDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Bob", Latitude = 61.001, Longitude = 25, GpsOk = true, Time = DateTime.UtcNow });
            // Bob's status reaches the main page only after the alarm makes the phone read the
            // service.
            await Tick(() => BobStatus().Contains("at Around Me"));

            await TestApp.Run(() => TestApp.Get<ListView>(places, "listView").SelectedItem = place);
            await TestApp.Answer("SHOW Around Me ON MAP");
            var map = await Drawn(1);
            // The circle is centred on Anna's own position, 61, 25.
            Assert.Equal(((61d, 25d), 300d, "Around Me"), await TestApp.Run(() => (At(map.Circles.Single().Center), map.Circles.Single().Radius, map.Markers.Single().Title)));
            await TestApp.Back();

            // a delete the service refuses is told, and the place stays
            await TestApp.WaitPage<PlaceParameters>();
            async Task Delete()
            {
                await TestApp.Run(() => TestApp.Get<ListView>(places, "listView").SelectedItem = place);
                await TestApp.Answer("Delete Place");
                await TestApp.Answer("Yes", "Deleting Around Me");
            }
            (net.Failing, net.Answer) = ("DeletePlace", System.Net.HttpStatusCode.InternalServerError);
            await Delete();
            await TestApp.Answer("Ok", "Server connection error.");
            // The list is read on the phone's thread.
            Assert.Contains(place, await TestApp.Run(() => TestApp.ListItems<Place>(places).ToList()));
            // The refused delete left the place on the service as well.
            Assert.Single(await Stored());
            net.Failing = null;
            await Delete();
            Assert.True(await TestApp.WaitFor(() => !TestApp.ListItems<Place>(places).Contains(place)));
            Assert.Empty(await Stored());
            await Tick(() => !BobStatus().Contains("at Around Me")); // the geofence went with it
            Assert.Empty(Handset.Errors);
        }

        [Fact]
        public async Task MapsOfTheGroupAndOfARoute()
        {
            await Start();
            // Two reports, so the history holds a route of two points.
            foreach (var lat in new[] { 60.1, 60.2 })
            {
                await TestApp.PostJson("SetLocation", new LocationDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Bob", Latitude = lat, Longitude = 24, GpsOk = true, Time = DateTime.UtcNow });
                // Each report is read before the next one is posted, so both become separate
                // locations.
                await Tick(() => Users().Any(u => u.UserName == "Bob" && u.Latitude == lat));
            }
            await TestApp.Click(main, "MapButton");
            var map = await Drawn(1);
            // Icon names are the MySymbol values without ".png"; markers are sorted by title, so
            // the order in which they were drawn does not matter.
            Assert.Equal(new[] { ("Anna", (61d, 25d), "red_MarkerA"), ("Bob", (60.2, 24d), "blue_MarkerB") },
                await TestApp.Run(() => map.Markers.Select(m => (m.Title, At(m.Position), m.Icon.Bitmap.Name)).OrderBy(m => m.Title).ToArray()));
            await TestApp.Back();

            await TestApp.WaitPage<TrackerMainPage>();
            await TestApp.SelectUser(main, "Bob");
            var history = await TestApp.Open<LocationHistory>(main, "LocationHistoryButton");
            // A start time of midnight takes in all of today's reports.
            await TestApp.Run(() => TestApp.Get<TimePicker>(history, "startTimePicker").Time = TimeSpan.Zero);
            await TestApp.Click(history, "OkButton");
            map = await Drawn(2);
            // The route follows the order of the reports.
            Assert.Equal(new[] { (60.1, 24d), (60.2, 24d) }, await TestApp.Run(() => map.Polylines.Single().Points.Select(At).ToArray()));
            // The start marker sits on the first point and the end marker on the last.
            Assert.Equal(new[] { ("red_MarkerS", (60.1, 24d)), ("red_MarkerE", (60.2, 24d)) },
                await TestApp.Run(() => map.Markers.Select(m => (m.Icon.Bitmap.Name, At(m.Position))).ToArray()));
            Assert.Empty(Handset.Errors);
        }
    }
}
