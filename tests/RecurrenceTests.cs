using System;
using System.Data;
using System.IO;
using PrinoVex.Recovery.Email;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace Tests
{
    /// <summary>Recurrence and time zone of appointments and tasks, through their mappers.</summary>
    public class RecurrenceTests
    {
        /// <summary>
        /// A RecurrencePattern ([MS-OXOCAL]) that starts on 2018-03-05 with no deleted or modified
        /// instances: daily (every day) or weekly (Mondays), and a never-ending or a counted end.
        /// The appointment form adds ReaderVersion2, WriterVersion2 and 10:00 to 11:00.
        /// </summary>
        private static byte[] Pattern(bool p_bWeekly, uint p_uiEndType, uint p_uiCount, uint p_uiEndDate, bool p_bAppointment)
        {
            MemoryStream objStream = new MemoryStream();
            BinaryWriter objWriter = new BinaryWriter(objStream);
            // The frequency and pattern type differ by form: 0x200A with 0 for the daily form,
            // 0x200B with 1 for the weekly one.
            objWriter.Write((ushort)0x3004); objWriter.Write((ushort)0x3004);
            objWriter.Write((ushort)(p_bWeekly ? 0x200B : 0x200A)); objWriter.Write((ushort)(p_bWeekly ? 1 : 0));
            objWriter.Write((ushort)0); objWriter.Write(0u);
            // Daily periods count minutes, so 1440 means every day. Weekly periods count weeks, so
            // 1 means every week.
            objWriter.Write(p_bWeekly ? 1u : 1440u); objWriter.Write(0u);
            if (p_bWeekly)
                objWriter.Write(0x2u);
            objWriter.Write(p_uiEndType); objWriter.Write(p_uiCount); objWriter.Write(0u);
            objWriter.Write(0u); objWriter.Write(0u);
            // The start date is written as whole minutes since 1601-01-01, the same unit the task
            // test uses for its end date.
            objWriter.Write((uint)(new DateTime(2018, 3, 5) - new DateTime(1601, 1, 1)).TotalMinutes);
            objWriter.Write(p_uiEndDate);
            if (p_bAppointment)
            {
                // 600 and 660 are 10:00 and 11:00 as minutes after midnight.
                objWriter.Write(0x3006u); objWriter.Write(0x3009u); objWriter.Write(600u); objWriter.Write(660u);
                objWriter.Write((ushort)0); objWriter.Write(0u); objWriter.Write(0u);
            }
            return objStream.ToArray();
        }

        private static AppointmentItem MapAppointment(byte[] p_bytRecurrence)
        {
            DataTable objTable = new DataTable();
            objTable.Columns.Add("Appointment Recurrence type", typeof(int));
            objTable.Columns.Add("Appointment Recurrence", typeof(byte[]));
            objTable.Columns.Add("Appointment Start", typeof(string));
            objTable.Columns.Add("Appointment End", typeof(string));
            objTable.Columns.Add("Time Zone", typeof(string));
            // The file keeps PidLidRecurrenceType 1 (daily) beside the pattern; the reader gives
            // dates in this machine's time.
            objTable.Rows.Add(1, p_bytRecurrence,
                new DateTime(2018, 3, 5, 17, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(),
                new DateTime(2018, 3, 5, 18, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(),
                "(UTC-07:00) Mountain Time (US & Canada)");
            // The mapper fills objParams instead of returning the item, so the constructed mapper
            // itself is discarded.
            SysItemMapperParams objParams = new SysItemMapperParams(objTable.Rows[0], null, null);
            new SysAppointmentMapper(objParams);
            return objParams.m_objCalendar;
        }

        [Fact]
        public void DailyPatternGivesDailyAppointmentInItsZone()
        {
            // mtnman's "workout": every day from 10:00 to 11:00 Mountain time; here with no end.
            AppointmentItem objAppointment = MapAppointment(Pattern(false, 0x2023, 10, 0x5AE980DF, true));
            Assert.True(objAppointment.IsRecurring);
            Assert.Equal(olRecurrenceType.olRecursDaily, objAppointment.RecurrenceType);
            // 17:00 UTC is 10:00 at UTC-7, Mountain standard time, which applies on 2018-03-05.
            // Start and end in their zone are both 7 hours behind UTC.
            Assert.Equal(new DateTime(2018, 3, 5, 17, 0, 0), objAppointment.StartUTC);
            Assert.Equal(new DateTime(2018, 3, 5, 10, 0, 0), objAppointment.StartInStartTimeZone);
            Assert.Equal(new DateTime(2018, 3, 5, 11, 0, 0), objAppointment.EndInEndTimeZone);
        }

        [Fact]
        public void TruncatedPatternLeavesAppointmentAsRead()
        {
            byte[] bytPattern = Pattern(false, 0x2023, 10, 0x5AE980DF, true);
            // 30 bytes end right after the occurrence count of the daily form, cutting off the
            // rest. The appointment keeps IsRecurring and the type 1 from its PidLidRecurrenceType
            // column.
            AppointmentItem objAppointment = MapAppointment(bytPattern[..30]);
            Assert.True(objAppointment.IsRecurring);
            Assert.Equal((olRecurrenceType)1, objAppointment.RecurrenceType);
        }

        [Fact]
        public void CountedTaskPatternGivesCustomWithFirstAndLastDate()
        {
            // Every Monday for 10 weeks: the last is 2018-05-07.
            uint uiEnd = (uint)(new DateTime(2018, 5, 7) - new DateTime(1601, 1, 1)).TotalMinutes;
            DataTable objTable = new DataTable();
            objTable.Columns.Add("Task Recurrence", typeof(byte[]));
            objTable.Rows.Add(Pattern(true, 0x2022, 10, uiEnd, false));
            SysItemMapperParams objParams = new SysItemMapperParams(objTable.Rows[0], null, null);
            new SysMessagingTaskMapper(objParams);
            // A counted weekly task pattern comes back as Custom.
            Custom objCustom = Assert.IsType<Custom>(objParams.m_objTask.Recurrence);
            // Both dates are compared through DateTime.ToString(), so the expected strings follow
            // the machine's culture.
            Assert.Equal(new DateTime(2018, 3, 5).ToString(), objCustom.RepeatStartDates);
            Assert.Equal(new DateTime(2018, 5, 7).ToString(), objCustom.RepeatEndDates);
        }
    }
}
