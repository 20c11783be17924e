/*
 * Turns a scheduled-scan event into reminder display text and sends delay or skip requests for
 * that scan. UpdateSetting copies the event into bindable properties and private fields, and must
 * run first, because RequestDelay and RequestSkip read only those fields. Both requests convert
 * their delay to minutes and go through RequestDelayImp, which rejects non-positive values and
 * waits at most one minute for the bridge client. Skip length follows the stored frequency: a
 * fixed day or week, or a calendar-based span for the monthly kinds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;
using System.Globalization;
using System.Reflection;
using UiBridge;
using EvdeViaTray.L10N;

namespace EvdeViaTray.ViewModels
{
    public partial class ScheduledScanReminderViewModel : ObservableObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        [ObservableProperty]
        private string _scheduleScanSetting = string.Empty;

        [ObservableProperty]
        private DateTime _scheduleScanTime;

        [ObservableProperty]
        private bool _isDelayAllowed;

        [ObservableProperty]
        private bool _isSkipAllowed;

        [ObservableProperty]
        private string _delayTime = string.Empty;

        /// <summary>
        /// Raw delay values from the last event; RequestDelay uses the minutes value, or the hours
        /// value times 60, depending on m_isDelayInMinutes.
        /// </summary>
        private bool m_isDelayInMinutes;
        private int m_delayMinutes;
        private int m_delayHours;
        /// <summary>
        /// Schedule from the last event, stored even when it fails validation; GetDelayTimeForSkip
        /// reads its frequency and week fields.
        /// </summary>
        private AgentStatusData.Types.ScheduledScanSetting? m_setting;

        // Updates the schedule scan setting information.
        public void UpdateSetting(ScheduleScanEvent scheduleScanEvent)
        {
            // The event time is in Unix seconds and is converted to local time; the monthly skip
            // calculations also start from this value.
            ScheduleScanTime = DateTimeOffset.FromUnixTimeSeconds(scheduleScanEvent.NextScanTime).LocalDateTime;
            IsDelayAllowed = scheduleScanEvent.IsDelayAllowed;
            IsSkipAllowed = scheduleScanEvent.IsSkipAllowed;

            m_isDelayInMinutes = scheduleScanEvent.IsDelayInMinutes;
            m_delayMinutes = scheduleScanEvent.DelayMinutes;
            m_delayHours = scheduleScanEvent.DelayHours;
            m_setting = scheduleScanEvent.ScheduledScanSetting;

            // Only the unit the event selects is formatted, e.g. IsDelayInMinutes true with
            // DelayMinutes 30 fills the minutes resource with 30.
            DelayTime = m_isDelayInMinutes ?
                        string.Format(Resources.ScheduleScanDelayMinutes, m_delayMinutes) :
                        string.Format(Resources.ScheduleScanDelayHours, m_delayHours);

            // On a missing or invalid schedule, ScheduleScanSetting keeps whatever text it had
            // before, while the delay fields above have already been updated.
            if (m_setting == null || !IsValidScheduleSetting(m_setting))
            {
                return;
            }

            // Builds the time of day on today's date and formats it with the current culture's
            // short time pattern, e.g. Hour 14 and Minute 5 give 2:05 PM under en-US.
            string time = DateTime.Today.AddHours(m_setting.Hour).AddMinutes(m_setting.Minute).ToString("t");

            // A frequency not listed here leaves the text unchanged, but validation has already
            // rejected such values.
            switch (m_setting.Frequency)
            {
                case ScheduleFrequency.Daily:
                    ScheduleScanSetting = string.Format(Resources.ScheduleScanDaily, time);
                    break;
                case ScheduleFrequency.Weekly:
                    // AbbreviatedDayNames starts at Sunday, so 7 is folded onto index 0 and both 0
                    // and 7 show Sunday; validation keeps the value within 0 to 7.
                    int weekDayId = m_setting.DayOfWeek == 7 ? 0 : m_setting.DayOfWeek;
                    string weekDay = CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames[weekDayId];
                    ScheduleScanSetting = string.Format(Resources.ScheduleScanWeekly, weekDay, time);
                    break;
                case ScheduleFrequency.Monthly:
                    ScheduleScanSetting = string.Format(Resources.ScheduleScanMonthly, m_setting.DayOfMonth, time);
                    break;
                case ScheduleFrequency.DateMonthly:
                    // Index 0 is empty so WeekOrdinalOfMonth 1 to 5 indexes directly.
                    string[] ordinals = ["", Resources.ScheduleScanWeekFirst, Resources.ScheduleScanWeekSecond, Resources.ScheduleScanWeekThird, Resources.ScheduleScanWeekFourth, Resources.ScheduleScanWeekFifth];
                    // Same Sunday folding as the weekly case, bounded to 0 to 7 by validation.
                    int dayId = m_setting.WeekdayOfMonth == 7 ? 0 : m_setting.WeekdayOfMonth;
                    string day = CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames[dayId];
                    string ordinal = ordinals[m_setting.WeekOrdinalOfMonth];
                    ScheduleScanSetting = string.Format(Resources.ScheduleScanDateMonthly, ordinal, day, time);
                    break;
            }
        }

        // Verify whether the frequency and date-related properties are valid.
        private bool IsValidScheduleSetting(AgentStatusData.Types.ScheduledScanSetting setting)
        {
            // Hour and minute are checked for every frequency, and the first failure is logged and
            // returns false; the per-frequency checks below match the indices that UpdateSetting
            // uses.
            if (setting.Hour < 0 || setting.Hour > 23)
            {
                _logger.Error($"Invalid hour for schedule scan setting: {setting.Hour}");
                return false;
            }

            if (setting.Minute < 0 || setting.Minute > 59)
            {
                _logger.Error($"Invalid minute for schedule scan setting: {setting.Minute}");
                return false;
            }

            switch (setting.Frequency)
            {
                // The upper bound 7 is accepted because the formatter treats 7 as Sunday.
                case ScheduleFrequency.Weekly:
                    if (setting.DayOfWeek < 0 || setting.DayOfWeek > 7)
                    {
                        _logger.Error($"Invalid day-of-week for schedule scan setting: {setting.DayOfWeek}");
                        return false;
                    }
                    return true;
                case ScheduleFrequency.Monthly:
                    if (setting.DayOfMonth < 1 || setting.DayOfMonth > 31)
                    {
                        _logger.Error($"Invalid day-of-month for schedule scan setting: {setting.DayOfMonth}");
                        return false;
                    }
                    return true;
                case ScheduleFrequency.DateMonthly:
                    if (setting.WeekOrdinalOfMonth < 1 || setting.WeekOrdinalOfMonth > 5)
                    {
                        _logger.Error($"Invalid week-ordinal-of-month for schedule scan setting: {setting.WeekOrdinalOfMonth}");
                        return false;
                    }
                    if (setting.WeekdayOfMonth < 0 || setting.WeekdayOfMonth > 7)
                    {
                        _logger.Error($"Invalid weekday-of-month for schedule scan setting: {setting.WeekdayOfMonth}");
                        return false;
                    }
                    return true;
                case ScheduleFrequency.Daily:
                    return true;
                // Any other frequency value is rejected, so UpdateSetting only formats the four
                // known kinds.
                default:
                    _logger.Error($"Invalid schedule scan frequency: {setting.Frequency}");
                    return false;
            }
        }

        // Request for scan delay.
        public async Task<bool> RequestDelay()
        {
            // Converts to minutes, e.g. DelayHours 2 in the hours unit requests 120; a zero result
            // is refused in RequestDelayImp.
            return await RequestDelayImp(m_isDelayInMinutes ? m_delayMinutes : m_delayHours * 60);
        }

        // Request to skip the current scheduled scan.
        public async Task<bool> RequestSkip()
        {
            // The skip is sent as a delay long enough to pass the current occurrence; a zero from
            // GetDelayTimeForSkip makes this return false without contacting the bridge.
            return await RequestDelayImp(GetDelayTimeForSkip());
        }

        // Request to delay the schedule scan.
        private async Task<bool> RequestDelayImp(int delayTime)
        {
            // This also catches the zero that results when UpdateSetting has not run or the
            // frequency is unknown.
            if (delayTime <= 0)
            {
                _logger.Error($"Invalid delay time: {delayTime}");
                return false;
            }

            // Starts as Failed, and only an Ok reply from the bridge makes the method return true.
            ScheduleScanRequestResult scheduleScanRequestResult = ScheduleScanRequestResult.Failed;
            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            try
            {
                // The token cancels after one minute, which surfaces as OperationCanceledException
                // and is logged as a timeout; any other exception is logged too, and both give
                // false.
                scheduleScanRequestResult = await Utility.UiBridgeClient.RequestScheduleScanAsync(delayTime, cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error("Timeout in RequestScheduleScanAsync: [" + ex.Message + "]");
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in RequestScheduleScanAsync: [" + ex.Message + "]");
                return false;
            }

            return scheduleScanRequestResult == ScheduleScanRequestResult.Ok;
        }

        // Gets the delay time to skip the current schedule based on the settings.
        private int GetDelayTimeForSkip()
        {
            // With no schedule from UpdateSetting there is no skip length, and RequestSkip reports
            // failure.
            if (m_setting == null)
            {
                return 0;
            }

            int skipTimeMinutes;
            switch (m_setting.Frequency)
            {
                case ScheduleFrequency.Daily:
                    // Daily skips one day, which is 1440 minutes; weekly below skips 7 days, which
                    // is 10080 minutes.
                    skipTimeMinutes = 24 * 60;
                    break;
                case ScheduleFrequency.Weekly:
                    skipTimeMinutes = 7 * 24 * 60;
                    break;
                case ScheduleFrequency.Monthly:
                    // Day counts from the calendar helper start from the next scan time and are
                    // scaled to minutes.
                    skipTimeMinutes = Utility.CalendarUtility.CalculateDaysToNextMonth(ScheduleScanTime) * 24 * 60;
                    break;
                case ScheduleFrequency.DateMonthly:
                    skipTimeMinutes = Utility.CalendarUtility.CalculateDaysToNextMonthlyDate(ScheduleScanTime, m_setting.WeekOrdinalOfMonth, m_setting.WeekdayOfMonth) * 24 * 60;
                    break;
                default:
                    // An unknown frequency yields 0, which RequestDelayImp rejects.
                    skipTimeMinutes = 0;
                    break;
            }

            return skipTimeMinutes;
        }
    }
}
