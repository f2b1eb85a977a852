/*
 * Shows either users, one geofence or a recorded route on the page's custom map, depending on
 * which public Set method the caller uses. Each Set method appends coordinates to parallel lists
 * held in fields and hands those lists and a show type to customMap. On iOS it also builds
 * CustomPin objects and adds them to the map's pins. The multi-user and route modes compute a
 * center and then a zoom radius with the Calculate methods. Those methods read the shared lists
 * and write the center and range fields that the final MoveToRegion call uses. Nothing clears the
 * lists, so each Set method reads them from index 0 and expects a freshly built page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using zenneTo.Models;

namespace zenneTo
{
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Center and zoom radius in meters, written by the Calculate methods and read by the
        /// MoveToRegion calls in SetPins and SetRoute.
        /// </summary>
        private double latitude_center;
        private double longitude_center;
        private double range_needed;

        /// <summary>
        /// Parallel lists in which entry i of each belongs to the same point; SetRoute fills only
        /// the coordinate lists and SetCircle leaves symbols untouched.
        /// </summary>
        private List<string> pinNames = new List<string>();
        private List<double> latitudes = new List<double>();
        private List<double> longitudes = new List<double>();
        private List<string> symbols = new List<string>();
        private List<int> ranges = new List<int>();
        /// <summary>
        /// Holds the most recently built pin in the multi-user path of SetPins; the other methods
        /// use locals with the same name instead.
        /// </summary>
        private CustomPin pin;
        private Location myLocation;
        public MapPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With index set to a user position, shows only that user and zooms to a 500 m radius
        /// around them. With index -1, shows each of the first numberOfUsers users that has a
        /// location and fits the view around them and the device. The device location is stored
        /// first because CalculateCenter and CalculateRange read it.
        /// </summary>
        public void SetPins(UserInfo[] myUsers, int index, int numberOfUsers, Location myLocation1, bool systemIsIos)
        {
            myLocation = myLocation1;
            if (index != -1)
            {
                pinNames.Add(myUsers[index].UserName);
                latitudes.Add(myUsers[index].Latitude);
                longitudes.Add(myUsers[index].Longitude);
                symbols.Add(myUsers[index].MySymbol);
                customMap.PinNames = pinNames;
                customMap.Latitudes = latitudes;
                customMap.Longitudes = longitudes;
                customMap.Symbols = symbols;
                customMap.MapShowType = 0;
                customMap.IsShowingUser = false;

                // Only on iOS are pins added to the map itself; elsewhere customMap receives just
                // the lists and settings above.
                if (systemIsIos)
                {
                    var pin = new CustomPin
                    {
                        Type = PinType.Place,
                        Position = new Position(myUsers[index].Latitude, myUsers[index].Longitude),
                        Label = myUsers[index].UserName, // label for the pin box 
                        Address = "",
                        MarkerId = myUsers[index].UserName,
                        MySymbol = myUsers[index].MySymbol,
                        MyName = myUsers[index].UserName
                    };

                    customMap.CustomPins = new List<CustomPin>
                    {
                        pin
                    };
                    customMap.Pins.Add(pin);
                }
                Position set_points1 = new Position(myUsers[index].Latitude, myUsers[index].Longitude);
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(set_points1, Distance.FromMeters(500)));
            } else
            {
                int usersWithLocation = 0;
                for (int i = 0; i < numberOfUsers; i++)
                {
                    // A user at exactly 0 latitude and 0 longitude counts as having no location
                    // and gets neither a pin nor an entry in the lists.
                    if (myUsers[i].Latitude == 0 && myUsers[i].Longitude == 0)
                    {
                        continue;
                    }
                    
                    pinNames.Add(myUsers[i].UserName);
                    latitudes.Add(myUsers[i].Latitude);
                    longitudes.Add(myUsers[i].Longitude);
                    symbols.Add(myUsers[i].MySymbol);
                    usersWithLocation++;
                }
                // From here on the count means the filtered users, so the loops below stay within
                // the lists just built.
                numberOfUsers = usersWithLocation;
                var count = numberOfUsers;
                // Center must come before range, because CalculateRange measures distances from
                // latitude_center and longitude_center.
                CalculateCenter(count);
                CalculateRange(count);
                customMap.PinNames = pinNames;
                customMap.Latitudes = latitudes;
                customMap.Longitudes = longitudes;
                customMap.Symbols = symbols;
                customMap.MapShowType = 0;
                // The device's own location is shown except on iOS, where it is switched back off
                // just below.
                customMap.IsShowingUser = true;
                if (systemIsIos)
                {
                    customMap.IsShowingUser = false;
                    for (int i = 0; i < numberOfUsers; i++)
                    {
                        pin = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(latitudes[i], longitudes[i]),
                            Label = pinNames[i], // label for the pin box 
                            Address = "",
                            MarkerId = pinNames[i],
                            MySymbol = symbols[i],
                            MyName = pinNames[i]
                        };

                        // The first pin starts a new CustomPins list, replacing any earlier one,
                        // and later pins are appended to it.
                        if (i == 0)
                        {
                            customMap.CustomPins = new List<CustomPin>
                            {
                                pin
                            };
                        } else
                        {
                            customMap.CustomPins.Add(pin);
                        }
                        customMap.Pins.Add(pin);
                    }
                }
                Position set_points = new Position(latitude_center, longitude_center);
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(set_points, Distance.FromMeters(range_needed)));


            }
        }

        /// <summary>
        /// Shows one named geofence: its center and range go into the lists, and showType is passed
        /// straight to customMap as the display mode.
        /// </summary>
        public void SetCircle(string myGeofenceName, int myGeofenceRange, double myLatitude, double myLongitude, int showType, bool systemIsIos)
        {
            pinNames.Add(myGeofenceName);
            latitudes.Add(myLatitude);
            longitudes.Add(myLongitude);
            ranges.Add(myGeofenceRange);
            customMap.PinNames = pinNames;
            customMap.Latitudes = latitudes;
            customMap.Longitudes = longitudes;
            customMap.Ranges = ranges;
            customMap.MapShowType = showType;
            customMap.IsShowingUser = false;

            Position set_points1 = new Position(myLatitude, myLongitude);
            if (systemIsIos)
            {
                var pin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(myLatitude, myLongitude),
                    Label = myGeofenceName, // label for the pin box 
                    Address = "",
                    MarkerId = myGeofenceName,
                    MySymbol = "pin-24.png",
                    MyName = myGeofenceName
                };

                customMap.CustomPins = new List<CustomPin>
                {
                    pin
                };
                customMap.Pins.Add(pin);
                // The circle radius is taken from the first stored range, which equals
                // myGeofenceRange only when this is the first SetCircle call on the page.
                customMap.Circle = new CustomCircle
                {
                    Position = set_points1,
                    Radius = ranges[0]
                };
            }
            // The view radius is four times the geofence range, so a 150 m geofence gives a 600 m
            // radius and the whole circle fits inside the view.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(set_points1, Distance.FromMeters(myGeofenceRange * 4)));

        }

        /// <summary>
        /// Draws a logged path: every log point feeds the coordinate lists and the view is fitted
        /// around their mean. On iOS, the first and last points also get Start and End pins and a
        /// route line.
        /// </summary>
        public void SetRoute(List<LocationLog> locations, bool systemIsIos)
        {
            var count = locations.Count;
            for(int i = 0; i < count; i++)
            {
                latitudes.Add(locations[i].Latitude);
                longitudes.Add(locations[i].Longitude);
            }
            customMap.Latitudes = latitudes;
            customMap.Longitudes = longitudes;
            customMap.MapShowType = 2;
            customMap.IsShowingUser = false;

            CalculateCenter2(count);
            CalculateRange2(count);
            // The count check keeps locations[0] and locations[count - 1] within range.
            if (systemIsIos && count > 0)
            {
                var pin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(locations[0].Latitude, locations[0].Longitude),
                    Label = "Start", // label for the pin box 
                    Address = "",
                    MarkerId = "Start",
                    MySymbol = "red_MarkerS.png",
                    MyName = "Start"
                };

                customMap.CustomPins = new List<CustomPin>
                {
                    pin
                };
                customMap.Pins.Add(pin);

                pin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(locations[count - 1].Latitude, locations[count - 1].Longitude),
                    Label = "End", // label for the pin box 
                    Address = "",
                    MarkerId = "End",
                    MySymbol = "red_MarkerE.png",
                    MyName = "End"
                };

                customMap.CustomPins.Add(pin);
                customMap.Pins.Add(pin);

                // The route list starts with the first point and the loop then adds all count
                // points, so three logs give four positions with the first one repeated.
                customMap.RouteCoordinates = new List<Position>
                {
                    new Position (locations[0].Latitude,locations[0].Longitude)
                };

                for(int i = 0; i < count; i++)
                {
                    customMap.RouteCoordinates.Add(new Position(locations[i].Latitude, locations[i].Longitude));
                }
            }
            Position set_points1 = new Position(latitude_center, longitude_center);       
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(set_points1, Xamarin.Forms.Maps.Distance.FromMeters(range_needed)));
        }
        

        /// <summary>
        /// Averages the first listlen stored points together with myLocation, dividing by listlen +
        /// 1. For example, a device latitude of 10 with user latitudes 12 and 14 gives (10 + 12 +
        /// 14) / 3 = 12. With listlen 0 the center is simply myLocation, which must be set before
        /// the call.
        /// </summary>
        public void CalculateCenter(int listlen)
        {
            latitude_center = myLocation.Latitude;
            longitude_center = myLocation.Longitude;

            for (int i = 0; i < listlen; i++)
            {
                latitude_center += latitudes[i];
                longitude_center += longitudes[i];
            }
            latitude_center /= listlen + 1;
            longitude_center /= listlen + 1;

        }
        /// <summary>
        /// Plain mean of the first listlen stored points, without the device location. It adds onto
        /// whatever the center fields already hold, so it yields the mean only when they start at
        /// zero, as on a fresh page.
        /// </summary>
        public void CalculateCenter2(int listlen)
        {
            for (int i = 0; i < listlen; i++)
            {
                latitude_center += latitudes[i];
                longitude_center += longitudes[i];
            }
            latitude_center /= listlen;
            longitude_center /= listlen;

        }

        /// <summary>
        /// Finds the greatest distance in meters from the center to any of the first listlen points
        /// or to myLocation, then adds 20 percent. For example, a farthest point 1000 m away gives
        /// 1200 m, while 300 m gives 360 m, which is raised to the 500 m floor.
        /// </summary>
        public void CalculateRange(int listlen)
        {
            double mydistance;
            Location center = new Location(latitude_center, longitude_center);
            Location mylatlon = new Location();
            double temp = 0;
            for (int i = 0; i < listlen; i++)
            {
                mylatlon.Latitude = latitudes[i];
                mylatlon.Longitude = longitudes[i];
                // CalculateDistance is asked for kilometers, so the result is scaled to meters to
                // match Distance.FromMeters in the callers.
                mydistance = mylatlon.CalculateDistance(center, DistanceUnits.Kilometers);
                mydistance = mydistance * 1000;
                if (mydistance > temp)
                {
                    temp = mydistance;
                }
            }
            mydistance = myLocation.CalculateDistance(center, DistanceUnits.Kilometers);
            mydistance = mydistance * 1000;
            if (mydistance > temp)
            {
                temp = mydistance;
            }
            range_needed = temp*1.2;
            if (range_needed < 500)
            {
                range_needed = 500;
            }

        }
        /// <summary>
        /// Same as CalculateRange but ignores the device location, so only the route points set the
        /// radius, again with 20 percent added and a 500 m floor.
        /// </summary>
        public void CalculateRange2(int listlen)
        {
            double mydistance;
            Location center = new Location(latitude_center, longitude_center);
            Location mylatlon = new Location();
            double temp = 0;
            for (int i = 0; i < listlen; i++)
            {
                mylatlon.Latitude = latitudes[i];
                mylatlon.Longitude = longitudes[i];
                mydistance = mylatlon.CalculateDistance(center, DistanceUnits.Kilometers);
                mydistance = mydistance * 1000;
                if (mydistance > temp)
                {
                    temp = mydistance;
                }
            }
            
            range_needed = temp*1.2;
            if (range_needed < 500)
            {
                range_needed = 500;
            }

        }
    }
}
