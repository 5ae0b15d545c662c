using System;
using System.Text.RegularExpressions;
using TORTEZA.SysMessagingItems;
using PrinoVex.Recovery.Email;

namespace TORTEZA.SysReader2Helper
{
    /// <summary>
    /// What the appointment and task mappers share: reading the recurrence and time-zone data that
    /// they copied from the row into the item's own fields.
    /// </summary>
    public class SysReader2CommanMethods
    {
        /// <summary>
        /// The recurrence structure counts its dates in minutes from 1601-01-01.
        /// </summary>
        private static readonly DateTime m_dtMinutesBase = new DateTime(1601, 1, 1);

        /// <summary>
        /// Reads the recurrence structure that the mappers keep as hex in RecurrenceState: the
        /// RecurrencePattern of [MS-OXOCAL] that PidLidAppointmentRecur begins with and that
        /// PidLidTaskRecurrence is. An appointment gets its RecurrenceType (olRecursDaily 0,
        /// olRecursWeekly 1, olRecursMonthly 2, olRecursMonthNth 3, olRecursYearly 5,
        /// olRecursYearNth 6; a daily pattern of weekdays counts as weekly). A task gets a Custom
        /// as its Recurrence with the date of the first occurrence and, when the pattern ends, the
        /// date of the last. An item without RecurrenceState, or whose structure does not read, is
        /// left as it is; the failure is logged.
        /// </summary>
        /// <param name="p_objItem">AppointmentItem or TaskItem</param>
        public void setRecuurence(object p_objItem)
        {
            AppointmentItem _objAppointment = p_objItem as AppointmentItem;
            TaskItem _objTask = p_objItem as TaskItem;
            string _strRecurrence = _objAppointment != null ? _objAppointment.RecurrenceState : (_objTask != null ? _objTask.RecurrenceState : null);
            if (string.IsNullOrEmpty(_strRecurrence))
                return;
            try
            {
                byte[] _bytPattern = Convert.FromHexString(_strRecurrence);
                // ReaderVersion and WriterVersion are 0x3004; RecurFrequency and PatternType follow.
                if (BitConverter.ToUInt16(_bytPattern, 0) != 0x3004)
                    throw new FormatException("Not a recurrence pattern");
                int _intFrequency = BitConverter.ToUInt16(_bytPattern, 4);
                int _intPatternType = BitConverter.ToUInt16(_bytPattern, 6);
                bool _bNth = _intPatternType == 0x3 || _intPatternType == 0xB;
                // CalendarType, FirstDateTime, Period and SlidingFlag end at 22; then come 4 bytes
                // for the day mask or the day of the month (8 for MonthNth, none for Day).
                int _intPos = 22 + (_intPatternType == 0 ? 0 : (_bNth ? 8 : 4));
                uint _uiEndType = BitConverter.ToUInt32(_bytPattern, _intPos);
                // EndType, OccurrenceCount and FirstDOW, then the deleted and the modified
                // instance dates, each list after its count; StartDate and EndDate close it.
                _intPos += 12;
                _intPos += 4 + 4 * BitConverter.ToInt32(_bytPattern, _intPos);
                _intPos += 4 + 4 * BitConverter.ToInt32(_bytPattern, _intPos);
                DateTime _dtStart = m_dtMinutesBase.AddMinutes(BitConverter.ToUInt32(_bytPattern, _intPos));
                DateTime _dtEnd = m_dtMinutesBase.AddMinutes(BitConverter.ToUInt32(_bytPattern, _intPos + 4));

                if (_objAppointment != null)
                {
                    if (_intPatternType == 0)
                        _objAppointment.RecurrenceType = olRecurrenceType.olRecursDaily;
                    else if (_intPatternType == 1)
                        _objAppointment.RecurrenceType = (olRecurrenceType)1;
                    else
                        _objAppointment.RecurrenceType = (olRecurrenceType)((_intFrequency == 0x200D ? 5 : 2) + (_bNth ? 1 : 0));
                }
                else
                {
                    Custom _objCustom = new Custom();
                    _objCustom.RepeatStartDates = _dtStart.ToString();
                    // 0x2021 ends by a date, 0x2022 after a count; 0x2023 and 0xFFFFFFFF never end.
                    if (_uiEndType == 0x2021 || _uiEndType == 0x2022)
                        _objCustom.RepeatEndDates = _dtEnd.ToString();
                    _objTask.Recurrence = _objCustom;
                }
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Error("Recurrence not read: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the UTC times and the times in the appointment's own zone from Start and End, which
        /// the reader gives in this machine's time. TimeZone holds the zone's description,
        /// "(UTC-07:00) Mountain Time (US &amp; Canada)" or, from older files, "(GMT-07:00) ...";
        /// its offset gives the own-zone times. The description holds no daylight-saving rule, so
        /// the standard offset is used. Without such an offset the zone is this machine's. An
        /// appointment without a start is left as it is.
        /// </summary>
        /// <param name="p_objAppointment">Appointment</param>
        public void setTimeZone(ref AppointmentItem p_objAppointment)
        {
            if (p_objAppointment == null || p_objAppointment.Start == DateTime.MinValue)
                return;
            p_objAppointment.StartUTC = p_objAppointment.Start.ToUniversalTime();
            p_objAppointment.EndUTC = p_objAppointment.End.ToUniversalTime();
            p_objAppointment.StartInStartTimeZone = p_objAppointment.Start;
            p_objAppointment.EndInEndTimeZone = p_objAppointment.End;
            Match _objOffset = Regex.Match(p_objAppointment.TimeZone ?? "", @"^\((?:UTC|GMT)([+-]\d\d:\d\d)?\)");
            if (_objOffset.Success)
            {
                TimeSpan _tsOffset = _objOffset.Groups[1].Success ? TimeSpan.Parse(_objOffset.Groups[1].Value.TrimStart('+')) : TimeSpan.Zero;
                p_objAppointment.StartInStartTimeZone = DateTime.SpecifyKind(p_objAppointment.StartUTC + _tsOffset, DateTimeKind.Unspecified);
                p_objAppointment.EndInEndTimeZone = DateTime.SpecifyKind(p_objAppointment.EndUTC + _tsOffset, DateTimeKind.Unspecified);
            }
        }
    }
}
