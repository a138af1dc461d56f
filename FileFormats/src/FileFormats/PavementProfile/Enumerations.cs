/*
 * Defines the numeric codes used to tag pavement profile data: which metadata field a value
 * belongs to, which unit it uses, how it is stored as a type, and the order of the longitudinal
 * data. The values are exact codes rather than ordinal positions, so they must not be renumbered.
 */
using System;

namespace FileFormats.PavementProfile
{
    #region Enumerations

    /// <summary>
    /// The codes fall into groups by high byte: 0x01xx for descriptive run information, 0x02xx for
    /// channel and sampling layout, and 0x03xx for units. Within each group the codes have gaps.
    /// </summary>
    public enum MetadataTags
    {
        SectionTitle = 0x0102,
        ProfilerTradeNameAndModelNumber = 0x0103,
        VehicleIdentification = 0x0104,
        DateDataWasCollected = 0x0105,
        TimeDataWasCollected = 0x0106,
        ProfilerOperatorName = 0x0107,
        AverageVehicleSpeed = 0x0108,
        OriginalFilename = 0x0109,
        AgencyDistrict = 0x010F,
        AgencyDistrictNumber = 0x0110,
        CountyName = 0x0111,
        CountyNumber = 0x0112,
        NearbyCityName = 0x0113,
        RoadwayDesignation = 0x0119,
        LaneIdentification = 0x011A,
        StationNumberOfBeginningPoint = 0x011B,
        ReferenceMarkerOfBeginningPoint = 0x011C,
        /// <summary>
        /// See "Surface Type" for possible values.
        /// </summary>
        PavementSurfaceType = 0x011D,
        /// <summary>
        /// See "Direction of Travel" for possible values.
        /// </summary>
        DirectionOfTravel = 0x011E,
        StationNumberOfEndingPoint = 0x011F,
        ReferenceMarkerOfEndingPoint = 0x0120,
        AmbientTemperature = 0x0123,
        /// <summary>
        /// Temperature of actually profiled side.
        /// </summary>
        SurfaceTemperature = 0x0124,
        ClimaticConditions = 0x0125,
        DateFileImportedFromOriginalFile = 0x0129,
        TimeFileImportedFromOriginalFile = 0x012A,
        RunNumber = 0x012B,
        Profiler = 0x012C,
        CountryName = 0x012D,
        StateProvinceName = 0x012E,
        WindSpeed = 0x012F,
        WindDirection = 0x0130,
        /// <summary>
        /// From here on the tags describe the shape of the profile data, such as channel counts,
        /// point counts and spacings, rather than text about the run.
        /// </summary>
        NumberOfLongitudinalElevationChannels = 0x0200,
        NumberOfTransverseElevationChannels = 0x0201,
        NumberOfLongitudinalDataPoints = 0x0202,
        NumberOfTransverseProfilesDataPoints = 0x0203,
        LongitudinalDistanceBetweenLongitudinalDataPoints = 0x0204,
        LongitudinalDistanceBetweenTransverseProfiles = 0x0205,
        LongitudinalSensorSpacing = 0x0206,
        TransverseSensorSpacing = 0x0207,
        NamesForLongitudinalSensorsArray = 0x0208,
        NamesForTransverseSensorsArray = 0x0209,
        LongitudinalDataStorageFormat = 0x020A,
        /// <summary>
        /// The order is as follows: Profile indices (1-based) [Channel Types].  To decode, 
        /// split out by semicolons into an array.  For each item v in the array, use Channel.ForID(v+1)
        /// </summary>
        ChannelTypeForEachLongitudinalProfile = 0x020B,
        AdjustedLongitudinalSampleIntervalSingle = 0x020C,
        ProfileOffset = 0x020D,
        UnitsForLongitudinalDistances = 0x0300,
        /// <summary>
        /// Mils, inches, feet, cm, etc.
        /// </summary>
        UnitsForElevationData = 0x0301,
        UnitsOfSpeed = 0x0302,
        UnitsOfTemperature = 0x0303,
        UnitsOfSensorSpacing = 0x0304
    }

    /// <summary>
    /// Unit codes are not sequential and are not in numeric order within the enum. Compare them by
    /// value, never by position.
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// Set from a char literal, so its value is that character's code, far outside the small
        /// numbers used by the other units.
        /// </summary>
        Mils = 'I',
        Inches = 1,
        Feet = 2,
        Miles = 4,
        Millimeters = 5,
        Centimeters = 6,
        Meters = 7,
        Kilometers = 8,
        FeetPerSecond = 24,
        MilesPerHour = 28,
        MetersPerSecond = 27,
        KilometersPerHour = 26,
        DegreesFahrenheit = 35,
        DegreesCentigrade = 33,
        Sec = 36
        
    }

    /// <summary>
    /// Type codes for a tagged value. Only string, 32-bit integer and single-precision float are
    /// defined.
    /// </summary>
    public enum DataTypes
    {
        String = 0x0008,
        Int32 = 0x0003,
        Single = 0x0004
    }

    /// <summary>
    /// The two possible ways of ordering longitudinal data, by location or by array. The values
    /// start at 1, so a default of 0 matches neither.
    /// </summary>
    public enum DataStorageFormat
    {
        LocationWise = 1,
        ArrayWise = 2
    }

    #endregion
}
