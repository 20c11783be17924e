/*
 * Supplies display text and visibility for a detection-log page's combo boxes through WPF
 * bindings. Each option class wraps one enum value, and some also carry an item count. Its
 * ToString turns them into a localized resource string, so a plain ComboBox shows that text. The
 * two value converters are one-way: one formats a day count into a keep-duration string, and the
 * other shows an element only for a chosen detection type. Every parameterless constructor
 * forwards the enum's default (zero) value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using UiBridge;
using EvdeVia.L10N;

namespace EvdeVia.ViewModels.Pages;

[ValueConversion(typeof(long), typeof(string))]
public class DetectionLogsKeepDurationStringConverter : IValueConverter
{
    /// <summary>
    /// The bound value must be a boxed long. Unboxing any other type, even a boxed int, fails with
    /// InvalidCastException, and null fails too.
    /// </summary>
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
#pragma warning disable CA1416 //(this project does not need to support macOS or Linux)
        long keepDays = (long)value;
        // The day count is passed as the only format argument to the localized keep-duration
        // template.
        return string.Format(Resources.DetectionLogsKeepDuration, keepDays);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Binding back to the source is not supported and throws for every write-back attempt.
        throw new NotSupportedException();
    }
}



/// <summary>
/// Only Type affects the display text; IsTriggeredByExternalProcess and TraceId ride along with the
/// option without changing what ToString returns.
/// </summary>
public class DetectionTypeComboBoxOption(DetectionType type)
{
    /// <summary>
    /// Forwards default(DetectionType), the enum's zero value, so an instance can be created
    /// without arguments and Type set afterwards.
    /// </summary>
    public DetectionTypeComboBoxOption() : this(default)
    {
    }

    public DetectionType Type { get; set; } = type;
    public bool IsTriggeredByExternalProcess { get; set; }
    public string TraceId { get; set; } = string.Empty;
    public override string ToString()
    {
        // Any detection type not listed here, for example a value cast from an unknown number,
        // displays as an empty string.
        return Type switch
        {
            DetectionType.AntiMalware => Resources.DetectionTypeAntiMalware,
            DetectionType.WebReputation => Resources.DetectionTypeWebReputation,
            DetectionType.Firewall => Resources.DetectionTypeFirewall,
            DetectionType.DeviceControl => Resources.DetectionTypeDeviceControl,
            _ => string.Empty
        };
    }
}



public class TimeRangeComboBoxOption(
#pragma warning disable CA1416 //(this project does not need to support macOS or Linux)
    TimeRange range)
{
    public TimeRangeComboBoxOption() : this(default)
    {
    }

    public TimeRange Range { get; set; } = range;
    public override string ToString()
    {
        // Ranges other than the three listed render as an empty string.
        return Range switch
        {
            TimeRange.Last15Days => Resources.TimeRangeLast15days,
            TimeRange.Last24Hours => Resources.TimeRangeLast24hours,
            TimeRange.Last7Days => Resources.TimeRangeLast7days,
            _ => string.Empty
        };
    }
}

/// <summary>
/// Pairs a result category with the number of detections in it, and ItemCount appears in every
/// label.
/// </summary>
public class AntiMalwareResultComboBoxOption(AntiMalwareResultCategory resultCategory)
{
    public AntiMalwareResultComboBoxOption() : this(default)
    {
    }

    public AntiMalwareResultCategory Result { get; set; } = resultCategory;
    public long ItemCount { get; set; }
    public override string ToString()
    {
        // Unlike the other options, an unlisted category does not give an empty string but falls
        // to the Others template, still with the count. For example, ItemCount 5 on Quarantined
        // formats 5 into the Quarantined template.
        return Result switch
        {
            AntiMalwareResultCategory.All => string.Format(Resources.AllWithCount, ItemCount),
            AntiMalwareResultCategory.AccessDenied =>
                string.Format(Resources.DetectionActionItemAccessDenied, ItemCount),
            AntiMalwareResultCategory.ActionRequired =>
                string.Format(Resources.DetectionActionItemActionRequired, ItemCount),
            AntiMalwareResultCategory.Blocked => string.Format(Resources.DetectionActionItemBlocked, ItemCount),
            AntiMalwareResultCategory.Cleaned => string.Format(Resources.DetectionActionItemCleaned, ItemCount),
            AntiMalwareResultCategory.Logged => string.Format(Resources.DetectionActionItemLogged, ItemCount),
            AntiMalwareResultCategory.Quarantined => string.Format(Resources.DetectionActionItemQuarantined, ItemCount),
            AntiMalwareResultCategory.Terminated => string.Format(Resources.DetectionActionItemTerminated, ItemCount),
            _ => string.Format(Resources.DetectionActionItemOthers, ItemCount)
        };
    }
}

public class TrafficDirectionComboBoxOption(FirewallRecord.Types.Direction direction)
{
    public TrafficDirectionComboBoxOption() : this(default)
    {
    }

    public FirewallRecord.Types.Direction Direction { get; set; } = direction;
    public long ItemCount { get; set; }
    public override string ToString()
    {
        // Only Outgoing and Incoming have their own labels; any other direction, including the
        // default, uses the Both template with the count.
        return Direction switch
        {
            FirewallRecord.Types.Direction.Outgoing => string.Format(Resources.TrafficDirectionOutgoingWithCount,
                ItemCount),
            FirewallRecord.Types.Direction.Incoming => string.Format(Resources.TrafficDirectionIncomingWithCount,
                ItemCount),
            _ => string.Format(Resources.TrafficDirectionBothWithCount, ItemCount),
        };
    }
}

[ValueConversion(typeof(DetectionTypeComboBoxOption), typeof(Visibility))]
public class SelectedComboBoxOptionToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Returns Visible only when value is a DetectionTypeComboBoxOption whose Type equals the
    /// parameter. A null value or parameter gives Collapsed.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
#pragma warning disable CA1416 //(this project does not need to support macOS or Linux)
        if (value != null && parameter != null)
        {
            var option = (DetectionTypeComboBoxOption)value;
            // The parameter must be a boxed DetectionType, not its name as a string, because this
            // cast is an unboxing and a string would throw.
            var type = (DetectionType)parameter;
            if (option.Type == type)
            {
                return Visibility.Visible;
            }
        }

        // Collapsed rather than Hidden, so a non-matching element takes no layout space.
        return Visibility.Collapsed;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
