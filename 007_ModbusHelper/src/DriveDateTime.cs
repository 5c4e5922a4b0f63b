using System;
using System.Globalization;

namespace ModbusHelper
{
    /// <summary>
    /// This data type will talk about the drive date and time.
    /// Additionally it defines the structure to which store date and time information
    /// </summary>
    public class DriveDateTime
    {
        /// <summary>
        /// To store current year value receieved from the controller
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// To store current month value receieved from the controller
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// To store current date receieved from the controller
        /// </summary>
        public byte DayOfTheMonth { get; set; }

        /// <summary>
        /// To store current hour value receieved from the controller
        /// </summary>
        public int Hour { get; set; }

        /// <summary>
        /// To store current minutes value receieved from the controller
        /// </summary>
        public int Minutes { get; set; }

        /// <summary>
        /// To store current seconds value receieved from the controller
        /// </summary>
        public int Seconds { get; set; }

        /// <summary>
        /// To hold time in hh:mm:ss tt representation
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// To hold date in dd/MM/2yyy representation
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// To set current date and time
        /// </summary>
        public void SetCurrentDateTime()
        {
            // Any exception is swallowed, so fields assigned before the failure keep their new
            // values while Date and Time keep their old ones.
            try
            {
                // Each field reads DateTime.Now separately, and the value is local time even
                // though the offsets below are zero.
                Year = DateTime.Now.Year;
                Month = DateTime.Now.Month;
                DayOfTheMonth = (byte)DateTime.Now.Day;
                Hour = DateTime.Now.Hour;
                Minutes = DateTime.Now.Minute;
                Seconds = DateTime.Now.Second;

                //Format them so that they look cool and make sense
                var datetime = new DateTimeOffset(Year, Month, DayOfTheMonth, Hour, Minutes, Seconds, TimeSpan.Zero);
                // For year 2000 the year is written as literal digits; otherwise yyyy gives four
                // digits after day and month.
                Date = (Year == 2000 ? datetime.ToString("dd/MM/2000", CultureInfo.InvariantCulture) : datetime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                var timeofday = new DateTimeOffset(Year, Month, DayOfTheMonth, Hour, Minutes, Seconds, TimeSpan.Zero);
                // hh is the 12-hour clock and tt adds AM or PM, so hour 15 prints as 03 with PM.
                Time = timeofday.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// To update the current date and time to system drive
        /// </summary>
        /// <param name="year">year value to write</param>
        /// <param name="month">month value to write</param>
        /// <param name="date">date to write</param>
        /// <param name="hour">hourvalue to write</param>
        /// <param name="min">min value to write</param>
        /// <param name="seconds">seconds value to write</param>
        public void UpdateDataTimeValues(int year, int month, int date, int hour, int min, int seconds)
        {
            try
            {
                Year = year;
                Month = month;
                // The cast keeps only the low 8 bits, so 300 becomes 44; no range check is done
                // here.
                DayOfTheMonth = (byte)date;
                Hour = hour;
                Minutes = min;
                Seconds = seconds;
            }
            catch (Exception)
            {

            }
        } 
        /// <summary>
        /// To update the date and time variables to reflect the updated value
        /// </summary>
        internal void UpdateDriveDateTime()
        {
            try
            {
                // Only the low 5 bits are kept as the day (0 to 31), so a byte of 69 gives day 5.
                byte mask = 31;
                byte onlyDay = (byte)(DayOfTheMonth & mask);
                // DateTimeOffset rejects year 0, so a zero year from the drive is shown as 2000.
                var year = (Year == 0 ? 2000 : Year);

                // A month, day or hour out of range throws here; the catch leaves Date and Time
                // unchanged.
                var datetime = new DateTimeOffset(year, Month, onlyDay, Hour, Minutes, Seconds, TimeSpan.Zero);
                // With "2yyy" a one-byte year of 24 prints as 2024, because yyy pads to three
                // digits after the literal 2.
                Date = (year == 2000 ? datetime.ToString("dd/MM/2000", CultureInfo.InvariantCulture) : datetime.ToString("dd/MM/2yyy", CultureInfo.InvariantCulture));
                var timeofday = new DateTimeOffset(year, Month, onlyDay, Hour, Minutes, Seconds, TimeSpan.Zero);
                Time = timeofday.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture); 
            }
            catch(Exception)
            {
            }
        }        
    }    
}
