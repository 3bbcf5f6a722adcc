/*
 * xUnit tests that pin down DateTimeHelper's results: year-month-day breakdowns, baby ages and day
 * counts with preterm correction, whole-day, month and week differences, week boundaries and Unix
 * timestamps. Cases that depend on the current day build their inputs and expectations from
 * DateTime.Today, so they hold on any day they run. The timestamp cases show that local date-times
 * are read as UTC+8, while the millisecond and second clocks follow UTC.
 */
using System;
using QuaviNia.XTime.Common.Helper;
using Xunit;

namespace QuaviNia.XTime.Common.Tests
{
    public class DateTimeHelperTests
    {
        [Fact]
        public void CalculateDateGivesYearsMonthsAndDays()
        {
            // From 2020-01-01 to 2023-05-03 every part subtracts without borrowing: 3 years, 4
            // months, 2 days.
            Assert.Equal((3, 4, 2), DateTimeHelper.CalculateDate(new DateTime(2020, 1, 1), new DateTime(2023, 5, 3)));
            // A day borrow adds the days of February, the month before the end date's month.
            Assert.Equal((0, 0, 8), DateTimeHelper.CalculateDate(new DateTime(2023, 2, 25), new DateTime(2023, 3, 5)));
            // A month borrow over the new year, with a day borrow from January.
            Assert.Equal((0, 2, 26), DateTimeHelper.CalculateDate(new DateTime(2019, 11, 15), new DateTime(2020, 2, 10)));
            // An end date before the start date gives all zeros, not negative parts.
            Assert.Equal((0, 0, 0), DateTimeHelper.CalculateDate(new DateTime(2023, 3, 5), new DateTime(2023, 2, 25)));
        }

        [Fact]
        public void BabysAgeAndWeekCountTheBirthDay()
        {
            var today = DateTime.Today;
            // The birth day counts as day one, so a baby born today is (0, 0, 1).
            Assert.Equal((0, 0, 1), DateTimeHelper.GetBabysAge(today));
            var birthDay = today.AddYears(-1);
            // The expected days are computed, not written as 1, so the case still holds on 29
            // February. There, AddYears(-1) and then AddYears(1) land on the 28th, and the count
            // becomes 2.
            Assert.Equal((1, 0, (today.AddDays(1) - birthDay.AddYears(1)).Days), DateTimeHelper.GetBabysAge(birthDay));

            // Weeks are counted from 1. Born 6 days ago is still week 1, 7 days ago starts week 2,
            // and a birth day tomorrow gives 0.
            Assert.Equal(1, DateTimeHelper.GetBabysWeek(today.AddDays(-6)));
            Assert.Equal(2, DateTimeHelper.GetBabysWeek(today.AddDays(-7)));
            Assert.Equal(0, DateTimeHelper.GetBabysWeek(today.AddDays(1)));
        }

        [Fact]
        public void PretermAgeIsCorrectedBelow37WeeksAndTwoYears()
        {
            var birthDay = DateTime.Today.AddDays(-100);
            // 32 weeks 3 days is 32 days before 37 weeks: 100 - 32 = 68 days.
            Assert.Equal((0, 2, 8), DateTimeHelper.GetBabysAge(birthDay, 32, 3));
            // 37 weeks 0 days needs no correction, so it matches the plain age.
            Assert.Equal(DateTimeHelper.GetBabysAge(birthDay), DateTimeHelper.GetBabysAge(birthDay, 37, 0));

            var olderBirthDay = DateTime.Today.AddYears(-3);
            // At three years old the baby is past the two-year limit, so 30 weeks of gestation
            // changes nothing.
            Assert.Equal(DateTimeHelper.GetBabysAge(olderBirthDay), DateTimeHelper.GetBabysAge(olderBirthDay, 30, 0));
        }

        [Fact]
        public void BabysBirthDaysCountFromTheBirthDay()
        {
            // From 2024-01-01 to 2024-04-09 is 99 days apart. Counting the birth day makes it 100,
            // and 32 days of correction leave 68.
            var atDate = DateTimeHelper.GetBabysBirthDays(new DateTime(2024, 1, 1), 32, 3, new DateTime(2024, 4, 9));
            Assert.Equal(100, atDate.OriginalDays);
            Assert.Equal(68, atDate.CorrectedDays);
            Assert.Equal(3, atDate.OriginalMonths);
            Assert.Equal(2, atDate.CorrectedMonths);
            Assert.Equal(0, atDate.OriginalYears);

            // Day 100 of a baby born years ago is still under two, so it is corrected by 49 days.
            var onDay = DateTimeHelper.GetBabysBirthDays(new DateTime(2020, 1, 1), 100, 30, 0);
            // This overload takes a day number instead of a date: 100 - 49 = 51 corrected days,
            // which is one whole month.
            Assert.Equal(51, onDay.CorrectedDays);
            Assert.Equal(1, onDay.CorrectedMonths);

            // Day 1000 lies past two years, even for a baby born today.
            var pastTwo = DateTimeHelper.GetBabysBirthDays(DateTime.Today, 1000, 30, 0);
            // Uncorrected, CorrectedDays equals the day number itself, and day 1000 falls in the
            // third year.
            Assert.Equal(1000, pastTwo.CorrectedDays);
            Assert.Equal(2, pastTwo.CorrectedYears);
        }

        [Fact]
        public void DateDiffsCountWholeDaysMonthsAndWeeks()
        {
            // Only calendar days crossed count: two minutes over midnight is one day.
            Assert.Equal(1, DateTimeHelper.DateDiffOfDays(new DateTime(2024, 1, 1, 23, 59, 0), new DateTime(2024, 1, 2, 0, 1, 0)));
            // Swapping the dates gives a negative difference.
            Assert.Equal(-1, DateTimeHelper.DateDiffOfDays(new DateTime(2024, 1, 2), new DateTime(2024, 1, 1)));
            // A month is reached between January 29 and 30: 29 days after the start counts as one
            // month, 28 days does not.
            Assert.Equal(1, DateTimeHelper.DateDiffOfMonths(new DateTime(2024, 1, 1), new DateTime(2024, 1, 30)));
            Assert.Equal(0, DateTimeHelper.DateDiffOfMonths(new DateTime(2024, 1, 1), new DateTime(2024, 1, 29)));
            // January 1 to 7 covers seven days counting both ends, which makes one week; January 6
            // does not.
            Assert.Equal(1, DateTimeHelper.DateDiffOfWeeks(new DateTime(2024, 1, 1), new DateTime(2024, 1, 7)));
            Assert.Equal(0, DateTimeHelper.DateDiffOfWeeks(new DateTime(2024, 1, 1), new DateTime(2024, 1, 6)));
        }

        /// <summary>
        /// GetWeekDateTime picks a day in the Sunday-to-Saturday week of a date, while GetDateWeeks
        /// counts Monday-start weeks touched, so the two use different week boundaries.
        /// </summary>
        [Fact]
        public void WeekHelpersRunSundayToSaturday()
        {
            // 2024-01-06 is a Saturday.
            Assert.Equal(new DateTime(2023, 12, 31), DateTimeHelper.GetWeekDateTime(new DateTime(2024, 1, 6), DayOfWeek.Sunday));
            // The int overload takes the date as yyyyMMdd.
            Assert.Equal(new DateTime(2024, 1, 3), DateTimeHelper.GetWeekDateTime(20240106, DayOfWeek.Wednesday));
            Assert.Equal(2, DateTimeHelper.GetDateWeeks(new DateTime(2024, 1, 1), new DateTime(2024, 1, 14)));
            // Reversed dates give -1, not -2.
            Assert.Equal(-1, DateTimeHelper.GetDateWeeks(new DateTime(2024, 1, 14), new DateTime(2024, 1, 1)));
            // Weeks run Monday to Sunday: a Wednesday in the next week and a Sunday start both span two.
            Assert.Equal(2, DateTimeHelper.GetDateWeeks(new DateTime(2024, 1, 1, 12, 0, 0), new DateTime(2024, 1, 10, 8, 0, 0)));
            Assert.Equal(2, DateTimeHelper.GetDateWeeks(new DateTime(2024, 1, 7), new DateTime(2024, 1, 8)));
        }

        [Fact]
        public void TimeStampsRoundTrip()
        {
            var dt = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.Equal(dt, DateTimeHelper.GetDateTime(DateTimeHelper.GetTimeStamp(dt)));
            // 08:01 on 1970-01-01 gives 60 seconds, so the input is read as UTC+8, whatever the
            // machine's time zone.
            Assert.Equal(60, DateTimeHelper.GetTimeStamp(new DateTime(1970, 1, 1, 8, 1, 0)));

            var utcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Read after utcMs, so the difference is at least 0 if both clocks are UTC epoch
            // milliseconds.
            var ms = DateTimeHelper.GetTimeStampByTotalMilliseconds();
            Assert.InRange(ms - utcMs, 0, 2000);
            // Converting milliseconds back gives UTC plus 8 hours, the same offset GetTimeStamp
            // assumes.
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.AddHours(8), DateTimeHelper.GetDateTimeMilliseconds(ms));

            // The ±2 allows for whole-second truncation and the two calls landing in different
            // seconds.
            Assert.InRange(DateTimeHelper.GetTimeStampByTotalSeconds() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
        }
    }
}
