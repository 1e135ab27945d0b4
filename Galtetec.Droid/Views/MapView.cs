/*
 * Lets the user pick a point on a Google map and hands it back to the calling activity as a
 * result. OnCreate reuses or adds the map fragment and requests the map asynchronously. OnMapReady
 * then wires map taps and calls enableMyLocation, which either asks for fine-location permission
 * or turns on the location layer and places a first marker from the last known fix. Taps replace
 * the single marker held in _curMarker, the shared state that SelectLocation reads when the accept
 * menu item is chosen. The Up button, and accepting with no marker, both end through Cancel.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Gms.Location;
using Android.Graphics;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.Widget;

namespace Galtetec.Droid.Views
{
    /// <summary>
    /// Map picker returning the chosen point as "lat,lng" under the "latlong" extra with Result.Ok,
    /// or Result.Canceled.
    /// </summary>
    [Activity]
    public class MapView : Activity, IOnMapReadyCallback
    {
        /// <summary>
        /// Request code passed to RequestPermissions and compared in OnRequestPermissionsResult;
        /// results carrying any other code go to the base class.
        /// </summary>
        static int REQUEST_LOCATION = 1;

        MapFragment _mapFragment;
        GoogleMap _map;
        FusedLocationProviderClient fusedLocationProviderClient;
        /// <summary>
        /// The one marker on the map. It is set by the initial location lookup or by a tap, and
        /// SelectLocation reads its position.
        /// </summary>
        Marker _curMarker;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.View_Map);
            fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);

            // initialise map
            _mapFragment = FragmentManager.FindFragmentByTag("map") as MapFragment;
            // The fragment is looked up by tag first, so that when the activity is recreated and
            // the fragment manager restores the fragment, no second map is added on top of it.
            if (_mapFragment == null)
            {
                GoogleMapOptions mapOptions = new GoogleMapOptions()
                    .InvokeMapType(GoogleMap.MapTypeNormal)
                    .InvokeZoomControlsEnabled(true)
                    .InvokeCompassEnabled(true);

                Android.App.FragmentTransaction fragTx = FragmentManager.BeginTransaction();
                _mapFragment = MapFragment.NewInstance(mapOptions);
                fragTx.Add(Resource.Id.map, _mapFragment, "map");
                fragTx.Commit();
            }

            // OnMapReady runs later, once the map exists; _map stays null until then.
            _mapFragment.GetMapAsync(this);

            OverridePendingTransition(Resource.Animation.trans_left_in, Resource.Animation.trans_left_out);
            ActionBar.Title = Resources.GetString(Resource.String.MapLocation);
            // The title view comes from the platform action bar by resource name; a layout without
            // it makes textView null, and the title keeps the platform font.
            int titleId = Resources.GetIdentifier("action_bar_title", "id", "android");
            TextView textView = FindViewById<TextView>(titleId);
            Typeface tf = Typeface.CreateFromAsset(this.ApplicationContext.Assets, "fonts/RobotoCondensed-Regular.ttf");
            textView?.SetTypeface(tf, TypefaceStyle.Bold);

            ActionBar.SetDisplayShowHomeEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_map, menu);
            return true;
        }

        /// <summary>
        /// Tap handling and location setup start only here, because both need the GoogleMap
        /// instance.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            _map = googleMap;
            _map.MapClick += _map_MapClick;

            enableMyLocation();
        }

        /// <summary>
        /// Only one marker exists at a time: the previous one is removed before a new one is added.
        /// </summary>
        void _map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            if (_curMarker != null) _curMarker.Remove();

            LatLng latLng = new LatLng(e.Point.Latitude, e.Point.Longitude);

            if (_map != null)
                _map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(latLng, 16));

            _curMarker = _map.AddMarker(new MarkerOptions().SetPosition(latLng));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Cancel();
                    break;
                case Resource.Id.action_accept:
                    SelectLocation();
                    break;
            }

            // Both handled items still fall through to the base handler after Finish has been
            // requested.
            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// Coordinates use the invariant culture so the decimal separator is always a dot and the
        /// comma stays the field separator.
        /// </summary>
        void SelectLocation()
        {
            if (_curMarker != null)
            {
                var data = new Intent();
                var latLngStr = _curMarker.Position.ToString();
                // The invariant culture keeps the format fixed: a marker at 55.75, 37.62 gives
                // "55.75,37.62" even under a locale that writes decimals with a comma.
                data.PutExtra("latlong", string.Format("{0},{1}",
                    _curMarker.Position.Latitude.ToString(CultureInfo.InvariantCulture),
                    _curMarker.Position.Longitude.ToString(CultureInfo.InvariantCulture)));
                SetResult(Result.Ok, data);
                Finish();
            }
            else
                Cancel();
        }

        void Cancel()
        {
            var data = new Intent();
            // Even a canceled result carries an empty intent.
            SetResult(Result.Canceled, data);
            Finish();
        }

        async Task GetLastLocationFromDevice()
        {
            // Asks the fused provider for its cached last fix. No fresh location is requested, so
            // the result can be null.
            Android.Locations.Location location = await fusedLocationProviderClient.GetLastLocationAsync();
            // Without a last known fix the marker is placed at the current camera target.
            if (location == null)
            {
                _curMarker = _map.AddMarker(new MarkerOptions().SetPosition(
                    new LatLng(_map.CameraPosition.Target.Latitude, _map.CameraPosition.Target.Longitude)));
            }
            else
            {
                if (_map != null)
                {
                    LatLng latLng = new LatLng(location.Latitude, location.Longitude);

                    if (_map != null)
                        _map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latLng, 16));

                    _curMarker = _map.AddMarker(new MarkerOptions().SetPosition(latLng));
                }
            }
        }

        /// <summary>
        /// If permission is missing, the request result re-enters this method through
        /// OnRequestPermissionsResult.
        /// </summary>
        async void enableMyLocation()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                // The user's answer arrives later in OnRequestPermissionsResult under
                // REQUEST_LOCATION.
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessFineLocation }, REQUEST_LOCATION);
            }
            else
            {
                // Reached from OnMapReady or after a grant; when _map is null, nothing is enabled
                // and no marker is placed.
                if (_map != null)
                {
                    // Turns on the built-in my-location layer, which needs the fine-location
                    // permission checked above.
                    _map.MyLocationEnabled = true;
                    await GetLastLocationFromDevice();
                }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode,
            string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == REQUEST_LOCATION)
            {
                // A denied or empty result leaves the map without a location marker.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    // Runs the check again; it now passes, so the location layer is enabled and
                    // the first marker is placed.
                    enableMyLocation();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
