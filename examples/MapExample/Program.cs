/*
 * Builds a map with three SVG-iconed pins and attaches the custom renderer. It then relabels,
 * moves and re-icons one pin, removes another, taps a marker and sets a display span, printing the
 * native markers or the map state after each step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Gms.Maps.Model;
using WELRINEX.CustomMap;
using WELRINEX.CustomMap.Android;
using Xamarin.Forms.Maps;

namespace MapExample
{
    /// <summary>
    /// Shows CustomPins with SVG icons through CustomMapRenderer and follows their changes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// {Fill} is a placeholder that MakePin swaps for each pin's colour through the replacement
        /// dictionary.
        /// </summary>
        private const string c_strSvg = "<svg xmlns='http://www.w3.org/2000/svg' width='24' height='48'><circle cx='12' cy='24' r='10' fill='{Fill}'/></svg>";

        private static CustomPin MakePin(string p_strLabel, double p_dLatitude, double p_dLongitude, string p_strFill)
        {
            CustomPin l_cpPin = new CustomPin { Label = p_strLabel, Position = new Position(p_dLatitude, p_dLongitude) };
            l_cpPin.SetSvgIconImage(c_strSvg, 32, p_strFill, new Dictionary<string, string> { { "{Fill}", p_strFill } });
            return l_cpPin;
        }

        private static void Print(string p_strStep, CustomMapRenderer p_cmrRenderer)
        {
            Console.WriteLine(p_strStep + ":");
            // Reads the native markers rather than the pins, so each print shows what the renderer
            // has applied: title, position, icon bitmap size and anchor.
            foreach (Marker l_mMarker in p_cmrRenderer.NativeMap.Markers)
            {
                Console.WriteLine("  marker '{0}' at {1:0.00000}, {2:0.00000}, icon {3}x{4}, anchor {5}/{6}", l_mMarker.Title, l_mMarker.Position.Latitude, l_mMarker.Position.Longitude,
                    l_mMarker.Icon.Bitmap.SkiaBitmap.Width, l_mMarker.Icon.Bitmap.SkiaBitmap.Height, l_mMarker.AnchorU, l_mMarker.AnchorV);
            }
        }

        public static void Main()
        {
            CustomMap l_cmMap = new CustomMap();
            l_cmMap.PinsSource = new ObservableCollection<CustomPin>
            {
                MakePin("Pole 1", 46.52, 6.63, "green"),
                MakePin("Pole 2", 46.53, 6.64, "red"),
                MakePin("Pole 3", 46.54, 6.65, "gray")
            };

            CustomMapRenderer l_cmrRenderer = new CustomMapRenderer(Android.App.Application.Context);
            // The first print shows the markers the renderer made from the three pins set before
            // this call.
            l_cmrRenderer.SetElement(l_cmMap);
            Print("Map ready", l_cmrRenderer);

            CustomPin l_cpFirst = l_cmMap.PinsSource[0];
            l_cpFirst.Label = "Pole 1 (measured)";
            l_cpFirst.SetLocation(46.5205, 6.6305);
            // Replacing width 24 with 48 makes the new SVG twice as wide at the same height.
            l_cpFirst.SetSvgIconImage(c_strSvg.Replace("width='24'", "width='48'"), 32, "wide", new Dictionary<string, string> { { "{Fill}", "blue" } });
            Print("Pole 1 relabelled, moved, new icon", l_cmrRenderer);

            // Removing index 1 drops Pole 2, so Pole 3 moves to index 1, the index tapped below.
            l_cmMap.PinsSource.RemoveAt(1);
            Print("Pole 2 removed", l_cmrRenderer);

            // Clicks the native marker directly, as a finger would, then reads back which pin the
            // map now holds as selected.
            l_cmrRenderer.NativeMap.ClickMarker(l_cmrRenderer.GetMarkerForPin(l_cmMap.PinsSource[1]));
            Console.WriteLine("Tapped the marker of Pole 3: SelectedPin = {0}", l_cmMap.SelectedPin?.Label);

            // The printed degrees and radius show what the map keeps from the 75 m request.
            l_cmMap.MapDisplaySpan = MapSpan.FromCenterAndRadius(new Position(46.53, 6.64), new Distance(75));
            Console.WriteLine("MapDisplaySpan asked 75 m around 46.53, 6.64: shown {0:0.000000} x {1:0.000000} degrees, radius {2:0} m",
                l_cmMap.MapDisplaySpan.LatitudeDegrees, l_cmMap.MapDisplaySpan.LongitudeDegrees, l_cmMap.MapDisplaySpan.Radius.Meters);
        }
    }
}
