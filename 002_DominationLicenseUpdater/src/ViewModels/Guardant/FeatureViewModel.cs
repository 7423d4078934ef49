/*
 * Immutable display rows that pair an image with a name and a count string; the analytics variant
 * passes its DetectorName through as FeatureName.
 */
using Avalonia.Media;

namespace DominationLicenseUpdater.ViewModels.Guardant;

internal record AnalyticsFeatureViewModel(
    DrawingImage Image,
    string DetectorName,
    string Count) : FeatureViewModel(Image, DetectorName, Count);

internal record FeatureViewModel(
    DrawingImage Image,
    string FeatureName,
    string Count);
