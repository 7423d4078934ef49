/*
 * Builds a process-wide cache of vector icons for license features, keyed by the enum values that
 * FirmwareFeatures.AllTypes maps license keys to. InitializeAsync uses a check, a SemaphoreSlim
 * and a second check, so concurrent callers build the cache only once. Resource lookups and
 * DrawingImage creation run on the Avalonia UI thread. GetImage turns a program number and license
 * key into that enum value and returns the cached image. It falls back to UnknownImage, which
 * stays null until InitializeAsync has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GuardantShared;
using NetVideo.Guardant.Domain;


namespace DominationLicenseUpdater.ViewModels.Guardant;

public static class ImagesResources
{
    /// <summary>
    /// Name of the application brush resource that fills every icon found in resources.
    /// </summary>
    private static readonly string BrushName = "DominationBrush";
    private static readonly string UnknownLicenseResourceName = "UnknownLicense";
    private static DrawingImage UnknownImage { get; set; }

    /// <summary>
    /// Keys are boxed enum values, so lookups depend on enum value equality, not on the license key
    /// number.
    /// </summary>
    private static Dictionary<object, DrawingImage> _images = [];

    private static bool _isInitialized = false;
    private static readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);
    public static async Task InitializeAsync()
    {            
        // Fast path that skips the lock once the cache is built.
        if (_isInitialized) return;

        await _initLock.WaitAsync();
        try
        {
            // Checked again after waiting, because another caller may have finished building while
            // this one waited.
            if (_isInitialized) return;

            Dictionary<object, DrawingImage> images = new Dictionary<object, DrawingImage>();
            IReadOnlyDictionary<ProgramNumber, IReadOnlyDictionary<int,object>> allMappings = FirmwareFeatures.AllTypes;
            // Called on the UI thread, the images are built directly; otherwise the work is
            // marshalled there and awaited.
            if (Dispatcher.UIThread.CheckAccess())
            {
                UnknownImage = CreateImage(UnknownLicenseResourceName);
                foreach (var mappings in allMappings.Values)
                {
                    CreateImages(images, mappings);
                }
            }
            else
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    UnknownImage = CreateImage(UnknownLicenseResourceName);
                    foreach (var mappings in allMappings.Values)
                    {
                        CreateImages(images, mappings);
                    }
                });
            }
        
            // Copies the built images into a new dictionary, keeping one image per key, and
            // replaces the cache that GetImage reads.
            _images = images.GroupBy(pair => pair.Key).ToDictionary(group => group.Key, group => group.First().Value);
            // Set last, after _images is replaced, so GetImage uses the cache only once it is
            // filled.
            _isInitialized = true;
        }
        finally
        {
            _initLock.Release();
        }
    }
        
    /// <summary>
    /// Looks up a PathGeometry resource by name and fills it with the shared brush. If either
    /// resource is missing or of another type, or the lookup throws, it returns the built-in
    /// fallback geometry with a fixed blue brush, so the result is never null.
    /// </summary>
    private static DrawingImage CreateImage(string imageName)
    {
        try
        {
            if (!string.IsNullOrEmpty(imageName) && Application.Current != null)
            {
                Application.Current.TryFindResource(imageName, out object? imageResource);
                Application.Current.TryFindResource(BrushName, out object? brushResource);
                               
                if (imageResource is PathGeometry geometry)
                {
                    if (brushResource is SolidColorBrush brush)
                    {
                        DrawingImage roundPath = new DrawingImage
                        {
                            Drawing = new GeometryDrawing
                            {
                                Geometry = geometry,
                                Brush = brush
                            }
                        };
                        return roundPath;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        DrawingImage defaultPath = new DrawingImage
        {
            Drawing = new GeometryDrawing
            {
                Geometry = new PathGeometry()
                {
                    Figures = PathFigures.Parse("M425-373A125 125 90 00175-373 25 25 90 00225-373 75 75 90 11300-298 25 25 90 00275-273V-225A25 25 90 00325-223V-252.5A125 125 90 00425-373zM275-123A25 25 90 00325-123 25 25 90 00275-123")
                },
                Brush = new SolidColorBrush(0xFF3a8cf0)
            }
        };
        return defaultPath;
    }

    /// <summary>
    /// Only enum values are turned into images; any other mapping value is skipped and later
    /// resolves to UnknownImage.
    /// </summary>
    private static void CreateImages<T>(Dictionary<object, DrawingImage> images, IReadOnlyDictionary<int, T> mappings)
    {
        foreach (var kvp in mappings)
        {
            if (kvp.Value is Enum enumValue)
            {
                // Enum.GetName gives null for a value with no named member, and the resource name
                // "Unknown" is then used.
                var image = CreateImage(Enum.GetName(enumValue.GetType(), enumValue) ?? "Unknown");
                if (image != null)
                {
                    // The indexer overwrites, so when several programs map to the same enum value
                    // the last image built wins.
                    images[kvp.Value] = image;
                }
            }
        }
    }
    /// <summary>
    /// Example: Analytics with key 70 is looked up in AllTypes, and the enum value found there
    /// selects the cached image. An unknown program or key, or a value with no image, gives
    /// UnknownImage.
    /// </summary>
    public static DrawingImage GetImage(ProgramNumber programNumber, int licenseKey)
    {
        if (!_isInitialized)
            return UnknownImage;
        
        DrawingImage? result = null;
        if (FirmwareFeatures.AllTypes.TryGetValue(programNumber, out var mappings))
        {
            if (mappings.TryGetValue(licenseKey, out object v))
            {
                _images.TryGetValue(v, out result);
            }
        }

        return result ?? UnknownImage;
    }
}
