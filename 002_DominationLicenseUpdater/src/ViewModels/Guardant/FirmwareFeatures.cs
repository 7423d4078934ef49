/*
 * Lookup tables that map each program's integer license feature keys to SDK enum values, with
 * AllTypes grouping them by ProgramNumber. The analytics table is typed object because it mixes
 * FirmwareOption, AnalyticsDetectorType, AnalyticsDetectorOption and AnalyticsReportType values,
 * so a reader has to test the runtime type of each value. The other tables hold only
 * FirmwareOption values and are copied into object-valued dictionaries for AllTypes.
 */
using System.Collections.Generic;
using System.Linq;
using NetVideo.Analytics.SDK;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.ViewModels.Guardant;

/// <summary>
/// A duplicate key in any initializer makes Dictionary.Add throw, and that surfaces as a
/// TypeInitializationException the first time this class is used.
/// </summary>
static class FirmwareFeatures
{
    /// <summary>
    /// Keys 1 and 70 are FirmwareOption channel limits, and keys 2 to 69 are detectors, detector
    /// options and one report type. Key 70 is listed near the top, but lookups do not depend on the
    /// order of the entries.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, object> AnalyticsTypes =
        new Dictionary<int, object>
        {
            { 1, FirmwareOption.ChannelsCount },
            { 70, FirmwareOption.MaxExternalChannelsCount },

            { 2, AnalyticsDetectorType.FaceDetector },
            { 3, AnalyticsDetectorType.PresenceTimerDetector },
            { 4, AnalyticsDetectorType.MotionAreaDetector },
            { 5, AnalyticsDetectorType.LicensePlateDetector },
            { 6, AnalyticsDetectorType.LineCounterDetector },
            { 7, AnalyticsDetectorType.ObjectTracker },
            { 8, AnalyticsDetectorType.PlateFinder },
            { 9, AnalyticsDetectorType.FaceRecognition },
            { 10, AnalyticsDetectorType.SceneDescriptor },
            { 11, AnalyticsDetectorType.ObjectClassifier },
            { 12, AnalyticsDetectorType.LoiteringDetector },
            { 13, AnalyticsDetectorType.SceneAlarmDetector },
            { 14, AnalyticsDetectorType.CatchDetector },
            { 15, AnalyticsDetectorType.QueueResidenceDetector },
            { 16, AnalyticsDetectorType.QueueCarServiceDetector },
            { 17, AnalyticsDetectorType.OccupancyDetector },
            { 18, AnalyticsDetectorType.FenceDetector },
            { 19, AnalyticsDetectorType.NumberFinder },
            { 20, AnalyticsDetectorType.ActionDetector },
            { 21, (AnalyticsDetectorType)20 },
            { 22, AnalyticsDetectorType.DensityRoadDetector },
            { 23, AnalyticsDetectorType.PlateWithCarsFinder },
            { 24, AnalyticsDetectorType.HumanDetector },
            { 25, AnalyticsDetectorType.LicensePlateColorDetector },
            { 26, AnalyticsDetectorType.FaceClassifier },
            { 27, AnalyticsDetectorOption.Deterctors },
            { 28, AnalyticsDetectorOption.OffscreenTimerDetector },
            { 29, AnalyticsDetectorOption.MaximumEventCount },
            { 30, AnalyticsDetectorOption.MaximumDetectorInstanceCount },
            { 31, AnalyticsDetectorType.LicensePlateContainsWordsDetector },
            { 32, AnalyticsDetectorType.BarrierDetector },
            { 33, AnalyticsDetectorType.TrafficControllerDetector },
            { 34, AnalyticsDetectorType.ObjectClassifierArea },
            { 35, AnalyticsDetectorType.ManualCounterDetector },
            { 36, AnalyticsDetectorOption.MaxTotalDetectors },
            { 37, AnalyticsDetectorType.HumanHeadDetector },
            { 38, AnalyticsDetectorType.HumanTrackerDetector },
            { 39, AnalyticsDetectorType.SceneMotionStabilizerDetector },
            { 40, AnalyticsDetectorType.ServiceAreaCounterDetector },
            { 41, AnalyticsReportType.AllTypes },
            { 42, AnalyticsDetectorType.BarrierGateDetector },
            { 43, AnalyticsDetectorType.BarrierGateWithTwoCamsDetector },
            { 44, AnalyticsDetectorType.CrowdDetector },
            { 45, AnalyticsDetectorType.FaceMaskDetector },
            { 46, AnalyticsDetectorType.ObjectTrackerArea },
            { 47, AnalyticsDetectorType.SportDetector },
            { 48, AnalyticsDetectorOption.MaximumIntervalsCount },
            { 49, AnalyticsDetectorType.HumanPoseDetector },
            { 50, AnalyticsDetectorType.NoParkingDetector },
            { 51, AnalyticsDetectorType.QueueWaitingTimerDetector },
            { 52, AnalyticsDetectorType.SitDetector },
            { 53, AnalyticsDetectorType.AnimalDetector },
            { 54, AnalyticsDetectorType.AbandonedObjectDetector },
            { 55, AnalyticsDetectorType.BehaviorDetector },
            { 56, AnalyticsDetectorType.RemovedObjectDetector },
            { 57, AnalyticsDetectorType.CandyCrowdDetector },
            { 58, AnalyticsDetectorType.FireDetector },
            { 59, (AnalyticsDetectorType)51 },
            { 60, (AnalyticsDetectorType)52 },
            { 61, (AnalyticsDetectorType)53 },
            { 62, AnalyticsDetectorType.ExpansionBlockDetector },
            { 63, AnalyticsDetectorOption.LongVideoInterval },
            { 64, AnalyticsDetectorOption.NumberDetectorIntervals },
            { 65, AnalyticsDetectorOption.DetectorPointCount },
            { 66, AnalyticsDetectorOption.DetectorIntervalCount },
            { 67, AnalyticsDetectorOption.DetectorPolygonCount },
            { 68, AnalyticsDetectorType.HatDetector },
            { 69, AnalyticsDetectorType.CountingDetector },
        };

    /// <summary>
    /// Key numbers are only meaningful within one program. Here key 4 is UserLogging, while in
    /// EnterpriseTypes UserLogging is key 3 and key 4 is EventHandling.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, FirmwareOption> MiddlewareTypes =
        new Dictionary<int, FirmwareOption>
        {
            { 1, FirmwareOption.ChannelsCount },
            { 2, FirmwareOption.Triggers },
            { 3, FirmwareOption.Radar },
            { 4, FirmwareOption.UserLogging },
            { 5, FirmwareOption.EventHandling },
            { 6, FirmwareOption.Tracking },
            { 7, FirmwareOption.Trassir },
        };

    public static readonly IReadOnlyDictionary<int, FirmwareOption> EnterpriseTypes =
        new Dictionary<int, FirmwareOption>
        {
            { 1, FirmwareOption.ChannelsCount },
            { 2, FirmwareOption.ReservationChannels },
            { 3, FirmwareOption.UserLogging },
            { 4, FirmwareOption.EventHandling },
        };

    /// <summary>
    /// The NVR program has a single key, 1 for ChannelsCount, which is also key 1 in every other
    /// table.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, FirmwareOption> NvrTypes =
        new Dictionary<int, FirmwareOption>
        {
            { 1, FirmwareOption.ChannelsCount }
        };

    /// <summary>
    /// Static fields initialize in textual order, so this field must stay below the four tables it
    /// reads. If it were moved above them, those tables would still be null and ToDictionary would
    /// throw.
    /// </summary>
    public static IReadOnlyDictionary<ProgramNumber, IReadOnlyDictionary<int, object>> AllTypes =
        new Dictionary<ProgramNumber, IReadOnlyDictionary<int, object>>
        {
            { ProgramNumber.Analytics, AnalyticsTypes },
            { ProgramNumber.Enterprise, EnterpriseTypes.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value) },
            { ProgramNumber.Nvr, NvrTypes.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value) },
            { ProgramNumber.Middleware, MiddlewareTypes.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value) }
        };
}
