/*
 * Turns licensing enum values into Russian display strings. One dictionary holds values of several
 * enum types under object keys; since a boxed enum equals only a value of the same enum type,
 * ProgramNumber.CSU and DongleNumber.CSU are separate entries. For option keys,
 * FirmwareFeatures.AllTypes first maps a program and a numeric key to an enum value, and that
 * value is then resolved to text: the custom dictionary first, then the Description attribute or
 * the member name for detector types, and otherwise a default string. GetValueDescription formats
 * the option's value, shown as yes or no for two CSU keys.
 */
using NetVideo.Analytics.SDK;
using NetVideo.Guardant.Domain;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    static class DescriptionResources
    {
        /// <summary>
        /// Returned when a program or key is not mapped, or when the mapped value has no text.
        /// </summary>
        static readonly string DefaultDescription = "Неизвестный тип лицензии";
        /// <summary>
        /// Shared fallback for unknown program numbers and unknown dongle numbers.
        /// </summary>
        static readonly string DefaultProgramNameDescription = "Неизвестный тип ПО";
        /// <summary>
        /// Filled with indexer assignments, so a key repeated here would silently overwrite the
        /// earlier text instead of throwing.
        /// </summary>
        static readonly Dictionary<object, string> CustomDescriptions = new()
        {
            [FirmwareOption.ChannelsCount] = "Максимальное число каналов",
            [AnalyticsDetectorType.EnterZone] = "Вторжение в зону",
            [AnalyticsDetectorType.LeftItems] = "Оставленные и забранные предметы",
            [AnalyticsDetectorType.MissingItems] = "Пропавшие предметы",
            [AnalyticsDetectorType.SmokeDetector] = "Детектор курения",
            [AnalyticsDetectorType.ObjectClassifier] = "Классификатор объектов",

            [AnalyticsDetectorType.EntryExit] = "Вторжение в зону 3.0",
            [AnalyticsDetectorType.PlateCoreLicensePlates] = "Распознавание номеров - PlateCore",
            [AnalyticsDetectorType.PlateCoreRailCars] = "Распознавание ЖД-вагонов - PlateCore",
            [AnalyticsDetectorType.TechnologicalPlanning] = "Контроль технологической планировки 3D",

            [AnalyticsDetectorOption.PeopleMask] = "Определение наличия маски",
            [AnalyticsDetectorOption.PeopleAlive] = "Определение \"живого\" лица",
            [AnalyticsDetectorOption.PeopleNeuroTracker] = "Нейротрекинг",
            [AnalyticsDetectorOption.PeopleDynamicAnalysis] = "Динамический анализ",
            [AnalyticsDetectorOption.PeopleSkeletonTracking] = "Трекинг по скелету",
            [AnalyticsDetectorOption.PeopleNeuroTracker3D] = "Нейротрекинг 3D",
            [AnalyticsDetectorOption.PeopleEvaluationAge] = "Оценка возраста",
            [AnalyticsDetectorOption.PeopleEvaluationSex] = "Оценка пола",
            [AnalyticsDetectorOption.PeopleEvaluationEmotions] = "Оценка эмоций",
            [AnalyticsDetectorOption.RegionRU] = "Регион Россия",
            [AnalyticsDetectorOption.RegionCIS] = "Регион СНГ",
            [AnalyticsDetectorOption.RegionAmerica] = "Регион Америка",
            [AnalyticsDetectorOption.RegionEurope] = "Регион Европа",
            [AnalyticsDetectorOption.RegionAsia] = "Регион Азия",

            [AnalyticsReportType.GenderExt] = "Уникальные посетители",

            [FirmwareOption.ReservationChannels] = "Резервирование каналов",
            [FirmwareOption.Triggers] = "Лицензий триггеров",
            [FirmwareOption.Radar] = "Лицензий радаров",
            [FirmwareOption.UserLogging] = "Логирование действий пользователя",
            [FirmwareOption.EventHandling] = "Подтверждение событий",
            [FirmwareOption.Tracking] = "Трекинг объектов",
            [FirmwareOption.Trassir] = "Трассир",
            [FirmwareOption.MaxExternalChannelsCount] = "Максимальное число внешних источников",

            [ProgramNumber.CSU] = "ЦСУ",
            [ProgramNumber.AnalyticsServer] = "Сервер видеоаналитики",
            [ProgramNumber.NVR] = "NVR",
            [ProgramNumber.IntegrationPlatform] = "Интеграционная платформа",

            [DongleNumber.CSU] = "ЦСУ",
            [DongleNumber.AnalyticsServer] = "Сервер видеоаналитики",
            [DongleNumber.NVR] = "NVR",
            [DongleNumber.IntegrationPlatform] = "Интеграционная платформа",
            [DongleNumber.LicenseServer] = "Сервер лицензий"
        };


        public static string GetDongleNameDescription(DongleNumber dongleNumber)
        {
            // DongleNumber.LicenseServer has an entry here but no ProgramNumber counterpart.
            return CustomDescriptions.GetValueOrDefault(dongleNumber, DefaultProgramNameDescription);
        }

        public static string GetProgramNameDescription(ProgramNumber programNumber)
        {
            return CustomDescriptions.GetValueOrDefault(programNumber, DefaultProgramNameDescription);
        }

        /// <summary>
        /// Получить описание значения для ключа
        /// </summary>
        /// <param name="programNumber">Программа</param>
        /// <param name="key">Ключ идентификатора опции</param>
        /// <param name="value">Значение</param>
        /// <returns>Значение для программы/ключа</returns>
        public static string GetValueDescription(ProgramNumber programNumber, ushort key, uint value)
        {
            // For these two CSU keys the value is read as a flag: 0 gives "НЕТ", while 1 or 5
            // gives "ДА". Because value is unsigned, the check only matches 0.
            if (programNumber == ProgramNumber.CSU && (key == 3 || key == 4))
            {
                if (value <= 0)
                {
                    return "НЕТ";
                }
                else
                {
                    return "ДА";
                }
            }
            else
            {
                // Any other key shows the number in decimal, for example 16 gives "16".
                return value.ToString();
            }
        }

        public static string GetDescription(ProgramNumber programNumber, ushort key)
        {
            // Two-level lookup: a missing program or a missing key both fall through to
            // DefaultDescription.
            if (FirmwareFeatures.AllTypes.TryGetValue(programNumber, out var typeMap))
            {
                if (typeMap.TryGetValue(key, out var typeValue))
                {
                    // Calls the object overload below, not this method again.
                    return GetDescription(typeValue);
                }
            }

            return DefaultDescription;
        }

        private static string GetDescription(object value)
        {
            // A dictionary entry takes precedence over any Description attribute on the enum
            // member.
            if (CustomDescriptions.TryGetValue(value, out var customValue))
            {
                return customValue;
            }
            else if (value is AnalyticsDetectorType detectorType)
            {
                // For a value that is not a named member, ToString gives a number or a comma list,
                // GetField returns null, and that string is returned as is.
                var fieldInfo = detectorType.GetType().GetField(detectorType.ToString());
                if (fieldInfo != null)
                {
                    if (fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[]
                            descriptionAttributes
                        && descriptionAttributes.Any())
                    {
                        // Only the first attribute is used, and inherit is false.
                        return descriptionAttributes.First().Description;
                    }
                }

                return detectorType.ToString();
            }

            // Values of other enum types that lack a dictionary entry get the default text, not
            // their member name.
            return DefaultDescription;
        }
    }
}
