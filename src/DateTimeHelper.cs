using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuaviNia.XTime.Common.Helper
{
    /// <summary>
    /// 时间辅助工具类
    /// </summary>
    public class DateTimeHelper
    {
        /// <summary>
        /// 计算两个日期相差的 年，月，日
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static (int, int, int ) CalculateDate(DateTime startDate, DateTime endDate)
        {
            try
            {
                if (endDate < startDate) {
                    return (0,0,0);
                }
                // The constructor takes a zero-based month, so one is subtracted.
                Sharpen.Calendar fromCalendar = new Sharpen.GregorianCalendar(startDate.Year, startDate.Month - 1, startDate.Day);
                Sharpen.Calendar toCalendar = Sharpen.Calendar.GetInstance(CultureInfo.CurrentCulture);
                toCalendar.SetTime(endDate);
                int day = toCalendar.Get(Sharpen.CalendarEnum.DayOfMonth) - fromCalendar.Get(Sharpen.CalendarEnum.DayOfMonth);
                int month = toCalendar.Get(Sharpen.CalendarEnum.Month) + 1 - (fromCalendar.Get(Sharpen.CalendarEnum.Month) + 1);
                int year = toCalendar.Get(Sharpen.CalendarEnum.Year) - fromCalendar.Get(Sharpen.CalendarEnum.Year);

                // A negative day difference borrows one month. toCalendar moves back one month, so
                // the day count adds the length of the month before the end date's month.
                if (day < 0)
                {
                    month--;
                    toCalendar.Set(Sharpen.CalendarEnum.Month, toCalendar.Get(Sharpen.CalendarEnum.Month) - 1);
                    day += toCalendar.GetMaximum(Sharpen.CalendarEnum.DayOfMonth);
                }

                if (month < 0)
                {
                    // month is between -11 and -1 here. Adding 12 and borrowing a year gives 1 to
                    // 11. Example: November to February gives -9, which becomes 3.
                    month = (month + 12) % 12;
                    year--;
                }
                // This text goes only to debug output and never to the caller.
                StringBuilder dif = new StringBuilder();
                if (year > 0)
                    dif.Append(year.ToString() + "岁");
                if (month > 0)
                    dif.Append(month.ToString() + "个月");
                if (day > 0)
                    dif.Append(day.ToString() + "天");
                if (year == 0 && month == 0 && day == 0)
                    dif.Append("今日出生");
                if (year < 0)
                    year = 0;
                System.Diagnostics.Debug.WriteLine(dif.ToString());
                return (year, month, day);
            }
            catch (Exception)
            {
                // Any exception gives (0,0,0), the same result as an end date before the start
                // date.
                return (0,0,0);
            }
        }

        /// <summary>
        /// 获取宝宝年龄
        /// </summary>
        /// <param name="birthDay"></param>
        /// <returns></returns>
        public static (int, int, int) GetBabysAge(DateTime birthDay)
        {
            // The extra day counts the birth day as day one, so a baby born today gets (0,0,1)
            // rather than (0,0,0).
            var realAge = CalculateDate(birthDay, DateTime.Now.AddDays(1));
            return realAge;
        }

        public static int GetBabysWeek(DateTime birthDay)
        {
            if (birthDay > DateTime.Now.Date)
                return 0;
            // The +1 counts the birth day, and a partial week rounds up. Example: 1 to 7 days give
            // week 1, and 8 days give week 2.
            var dif = (DateTime.Now.Date - birthDay).Days + 1;
            var wDif = dif / 7;
            var week = wDif;
            var wDifR = dif % 7;
            if (wDifR > 0)
                week++;
            return week;
        }

        /// <summary>
        /// 获取宝宝年龄
        /// 按早产儿修正方法计算
        /// </summary>
        /// <param name="birthDay"></param>
        /// <returns></returns>
        public static (int, int, int) GetBabysAge(DateTime birthDay,int birthWeeks,int birthWeekDays)
        {
            var realAge = CalculateDate(birthDay, DateTime.Now.AddDays(1));
            // Correction applies only to births before 37 weeks and to ages under 2 years.
            // Otherwise the calendar age is returned unchanged.
            if (birthWeeks < 37 && realAge.Item1 < 2)
            {
                //计算出实际出生天数 减少出生前的天数
                var dif = DateTime.Now.Subtract(birthDay).Days;//计算距离出生多少天了
                int gestationDays = birthWeeks * 7 + birthWeekDays;
                // 259 is 37 weeks times 7 days, the same 37-week limit as the test above.
                // pretermDays is how many days the birth came before that point. Example: born at
                // 32 weeks 3 days gives gestationDays 227 and pretermDays 32.
                int pretermDays = 259 - gestationDays;//计算矫正天数
                var correctedDays = dif - pretermDays;
                if (correctedDays > 0)
                {
                    // The corrected age uses 365-day years and 30-day months. Example:
                    // correctedDays 400 gives 1 year, 1 month and 5 days. If correctedDays is not
                    // positive, the uncorrected calendar age is returned.
                    realAge.Item1 = correctedDays / 365;
                    realAge.Item2 = (correctedDays % 365) / 30;
                    realAge.Item3 = (correctedDays % 365) % 30;
                }
            }
            return realAge;
        }

        /// <summary>
        /// 获取宝宝修正年龄数
        /// </summary>
        /// <param name="birthDay">出生时间</param>
        /// <param name="birthWeeks">出生周数</param>
        /// <param name="birthWeekDays">出生周天数</param>
        /// <param name="date">计算时间，默认计算到今天</param>
        /// <returns></returns>
        public static CorrectionDays GetBabysBirthDays(DateTime birthDay, int birthWeeks, int birthWeekDays,DateTime? date = null)
        {
            DateTime Date = date == null ? DateTime.Now : DateTime.Parse(date.ToString());
            CorrectionDays correction = new CorrectionDays();
            correction.birthDay = birthDay;
            var realAge = CalculateDate(birthDay, Date.AddDays(1));
            // The birth day counts as day 1. A date before birthDay gives zero or a negative
            // value.
            correction.OriginalDays = Date.Subtract(birthDay).Days+1;
            correction.CorrectedDays = correction.OriginalDays;
            if (birthWeeks < 37 && realAge.Item1 < 2)
            {
                int pretermDays = 259 - birthWeeks * 7 - birthWeekDays;
                correction.CorrectedDays = correction.CorrectedDays - pretermDays;
                // Corrected days never drop below 1.
                correction.CorrectedDays = correction.CorrectedDays<1?1: correction.CorrectedDays;
            }

            return correction;
        }

        /// <summary>
        /// 获取宝宝修正年龄数
        /// </summary>
        /// <param name="birthDay">出生时间</param>
        /// <param name="birthedDays">出生多少天就不做校正，如输入2，算出的便是两天后的矫正天数</param>
        /// <param name="birthWeeks">出生周数</param>
        /// <param name="birthWeekDays">出生周天数</param>
        /// <returns></returns>
        public static CorrectionDays GetBabysBirthDays(DateTime birthDay,int birthedDays, int birthWeeks, int birthWeekDays)
        {
            
            CorrectionDays correction = new CorrectionDays();
            correction.birthDay = birthDay;
            // The under-two check measures the age on day birthedDays, counting the birth day as
            // day 1. OriginalDays is birthedDays itself.
            var realAge = CalculateDate(birthDay, birthDay.AddDays(birthedDays));
            correction.OriginalDays = birthedDays ;
            correction.CorrectedDays = correction.OriginalDays;
            if (birthWeeks < 37 && realAge.Item1 < 2)
            {
                int pretermDays = 259 - birthWeeks * 7 - birthWeekDays;
                correction.CorrectedDays = correction.CorrectedDays - pretermDays;
                correction.CorrectedDays = correction.CorrectedDays < 1 ? 1 : correction.CorrectedDays;
            }

            return correction;
        }

        #region 计算日期之间的天数、月数、周数

        /// <summary>
        /// 计算两个日期字符串的相差天数
        /// </summary>
        /// <param name="dateStart">计算日开始日期</param>
        /// <param name="dateEnd">计算日结束日期</param>
        /// <returns>相差天数，大于0：结束日期大于开始日期；等于0 ：结束日期等于开始日期；负数：结束日期小于开始日期</returns>
        public static int DateDiffOfDays(DateTime dateStart, DateTime dateEnd)
        {
            // Going through the short date string drops the time of day. So 23:59 and 00:01 on the
            // next day are one day apart.
            DateTime startDate = System.Convert.ToDateTime(dateStart.ToShortDateString()); // 将日期开始时间设置为0时0分0秒，计算日期差只需精确到天
            DateTime endDate = System.Convert.ToDateTime(dateEnd.ToShortDateString()); // 将日期开始时间设置为0时0分0秒，计算日期差只需精确到天
            TimeSpan sp = endDate.Subtract(startDate);
            return sp.Days;
        }

        /// <summary>
        /// 计算两个日期字符串的相差月数
        /// </summary>
        /// <param name="dateStart">计算日开始日期</param>
        /// <param name="dateEnd">计算日结束日期</param>
        /// <returns>相差月数，， 大于0：结束日期大于开始日期；等于0 ：结束日期等于开始日期；负数：结束日期小于开始日期</returns>
        public static int DateDiffOfMonths(DateTime dateStart, DateTime dateEnd)
        {
            // Days are counted inclusively and months are a flat 30 days. Example: 29 days apart
            // gives dayDiff 30, which is 1 month.
            var dayDiff = DateDiffOfDays(dateStart, dateEnd) + 1;

            int r = dayDiff % 30;

            var monthsNum = (dayDiff - r) / 30;

            return monthsNum;
        }

        /// <summary>
        /// 计算两个日期字符串的相差周数
        /// </summary>
        /// <param name="dateStart">计算日开始日期</param>
        /// <param name="dateEnd">计算日结束日期</param>
        /// <returns>相差周数，， 大于0：结束日期大于开始日期；等于0 ：结束日期等于开始日期；负数：结束日期小于开始日期</returns>
        public static int DateDiffOfWeeks(DateTime dateStart, DateTime dateEnd)
        {
            // The count is inclusive and a partial week is dropped. Example: 6 days apart gives 7,
            // which is 1 week.
            var dayDiff = DateDiffOfDays(dateStart, dateEnd) + 1;

            int r = dayDiff % 7;

            var weeksNum = (dayDiff - r) / 7;

            return weeksNum;
        }

        #endregion 计算日期之间的天数

        #region 时间辅助方法

        //获取星期的日期
        /// <summary>
        /// 根据本周的一个日期返回本周其他某天的日期
        /// </summary>
        /// <param name="date">基础日期</param>
        /// <param name="dayOfWeek">获取星期的属性[System.DayOfWeek.???]</param>
        /// <returns></returns>
        public static DateTime GetWeekDateTime(DateTime date, DayOfWeek dayOfWeek)
        {
            // DayOfWeek runs from Sunday as 0, so weeks here run Sunday to Saturday. Asking for
            // Sunday from a Saturday goes back 6 days.
            DateTime theDate = date.AddDays(-(int)date.DayOfWeek + (int)dayOfWeek);
            return theDate;
        }

        /// <summary>
        /// 根据本周的一个日期返回本周其他某天的日期
        /// </summary>
        /// <param name="date">基础日期YYYYMMDD格式</param>
        /// <param name="dayOfWeek">获取星期的属性[System.DayOfWeek.???]</param>
        /// <returns></returns>
        public static DateTime GetWeekDateTime(int date, DayOfWeek dayOfWeek)
        {
            string sDate = date.ToString();
            // The int must be eight digits in yyyyMMdd form. Otherwise ParseExact throws
            // FormatException.
            DateTime baseDate = DateTime.ParseExact(sDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            return GetWeekDateTime(baseDate, dayOfWeek);
        }

        /// <summary>
        /// 获取一个时间间隔内的周数
        /// </summary>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>出错返回-1</returns>
        public static int GetDateWeeks(DateTime startDate, DateTime endDate)
        {
            if (endDate < startDate)
            {
                // -1 marks a reversed range. An empty span still counts as at least one week.
                return -1;
            }

            //获取本周第一天
            var theBaseDate = startDate.Date.AddDays(-(((int)startDate.DayOfWeek + 6) % 7));
            // Weeks run Monday to Sunday. The start and the end both move back to the Monday of
            // their week, so a Sunday belongs to the week before it. The day gap divided by 7,
            // plus 1, counts the weeks.
            var theEndDate = endDate.Date.AddDays(-(((int)endDate.DayOfWeek + 6) % 7));
            var ts = theEndDate - theBaseDate;
            var t1 = ts.Days;
            var week = t1 / 7 + 1;

            return week;
        }

        #endregion 时间辅助方法

        #region 返回时间戳

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>

        public static long GetTimeStampByTotalSeconds()
        {
            return Convert.ToInt64(((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds));
        }

        /// <summary>
        /// 获取时间戳(毫秒)
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStampByTotalMilliseconds()
        {
            return Convert.ToInt64(((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds));
        }

        /// <summary>
        /// 时间转换为时间戳
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long GetTimeStamp(DateTime dt)
        {
            // The epoch is moved to 08:00, so dt is read as UTC+8 wall time whatever its Kind.
            long unixTimestamp = Convert.ToInt64((dt - new DateTime(1970, 1, 1, 8, 0, 0)).TotalSeconds);
            return unixTimestamp;
        }

        /// <summary>
        /// 时间戳时间,+8小时
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(long timestamp)
        {
            // Appending seven zeros multiplies seconds by 10^7 to get ticks. Example: 60 becomes
            // 600000000 ticks, which is 60 seconds.
            long lTime = long.Parse(timestamp.ToString() + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            DateTime dtResult;
            DateTime dateStart = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
            dateStart = dateStart.Add(toNow);
            // A fixed 8 hours is added on top of the converted epoch.
            dtResult = dateStart.AddHours(8);
            return dtResult;
        }

        /// <summary>
        /// 时间戳(毫秒)转换为时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeMilliseconds(long timestamp)
        {
            var baseTime = TimeSpan.FromMilliseconds(timestamp);

            // UnixEpoch has Utc Kind and Add keeps it, so the result is UTC+8 wall time still
            // marked as Utc.
            return DateTime.UnixEpoch.Add(baseTime).AddHours(8);
        }

        #endregion 返回时间戳
    }

    /// <summary>
    /// 宝宝年龄修正工具类
    /// </summary>
    public class CorrectionDays
    {
        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime birthDay { get; set; }
        /// <summary>
        /// 出生天数
        /// </summary>
        public int OriginalDays { get; set; }
        /// <summary>
        /// 矫正后出生天数
        /// </summary>
        public int CorrectedDays { get; set; }
        /// <summary>
        /// 校正后年龄月数
        /// </summary>
        public int CorrectedMonths { get { 
                // Every getter recomputes from birthDay, which must be set first or it stays
                // DateTime.MinValue. Months are years times 12 plus the remaining months.
                var a = DateTimeHelper.CalculateDate(birthDay, birthDay.AddDays(CorrectedDays));
                return a.Item1*12+a.Item2; 
            } }
        /// <summary>
        /// 校正前年龄月数
        /// </summary>
        public int OriginalMonths { get {
                var a = DateTimeHelper.CalculateDate(birthDay, birthDay.AddDays(OriginalDays));
                return a.Item1*12+a.Item2;
            } }
        /// <summary>
        /// 校正前年龄
        /// </summary>
        public int OriginalYears
        {
            get
            {
                var a = DateTimeHelper.CalculateDate(birthDay, birthDay.AddDays(OriginalDays));
                return a.Item1;
            }
        }
        /// <summary>
        /// 校正后年龄
        /// </summary>
        public int CorrectedYears
        {
            get
            {
                var a = DateTimeHelper.CalculateDate(birthDay, birthDay.AddDays(CorrectedDays));
                return a.Item1;
            }
        }
    }
}
