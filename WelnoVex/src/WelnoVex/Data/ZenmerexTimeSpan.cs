/*
 * Holds a duration as one double count of seconds, which is NaN until set, and derives minutes and
 * hours from it on each read and write. Convert and the ToString overloads format the value in
 * "s", "min" or "h". ParseFromString reads such text back, and ToHumanString picks the unit
 * itself. The arithmetic and comparison operators all act on the seconds value. An implicit
 * conversion turns any double into a span of that many seconds.
 */
using System;
using System.Globalization;

namespace WelnoVex.Data
{
    /// <summary>
    /// TimeSpan representation which can be serialized as ISO double number and supports a broad range of values.
    /// </summary>
    public class ZenmerexTimeSpan
    {
        /// <summary>
        /// NaN marks an unset span; the parameterless constructor leaves it so, and ToString prints
        /// it as "NaN".
        /// </summary>
        private double seconds = double.NaN;

        public ZenmerexTimeSpan()
            : base() { }

        public ZenmerexTimeSpan(double value) : base() { this.seconds = value; }

        /// <summary>
        /// The hash comes only from Seconds, so spans that are equal by == hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return 17 * 23 + this.Seconds.GetHashCode();
            }
        }

        /// <summary>
        /// Two spans are equal when they are the same reference or when == finds equal Seconds.
        /// Since NaN == NaN is false for double, two separate unset spans are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj) || (obj is ZenmerexTimeSpan && this == (ZenmerexTimeSpan)obj);
        }

        /// <summary>
        /// Returns time in seconds
        /// </summary>
        public double Seconds { get { return this.seconds; } set { this.seconds = value; } }

        /// <summary>
        /// Returns time in minutes
        /// </summary>
        public double Minutes { get { return this.seconds / 60; } set { this.seconds = value * 60; } }

        /// <summary>
        /// Returns time in hours
        /// </summary>
        public double Hours { get { return this.Minutes / 60; } set { this.Minutes = value * 60; } }

        /// <summary>
        /// Unit names are matched exactly and case-sensitively, and anything other than "h", "min"
        /// or "s" throws. For example, 5400 seconds gives 90 for "min" and 1.5 for "h".
        /// </summary>
        public double Convert(string unit)
        {
            if (unit == "h") { return this.Hours; }
            if (unit == "min") { return this.Minutes; }
            if (unit == "s") { return this.Seconds; }
            throw new Exception("Cannot convert to target unit");
        }

        public override string ToString()
        {
            if (double.IsNaN(this.Seconds))
                return "NaN";

            return this.Seconds.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike ToString(), this overload formats with the current culture, so 1.5 h may print as
        /// "1,5".
        /// </summary>
        public string ToString(string unit)
        {
            return Convert(unit).ToString();
        }

        /// <summary>
        /// format is a composite format string with the converted value as argument 0, for example
        /// "{0:F1}".
        /// </summary>
        public string ToString(string unit, string format)
        {
            return String.Format(format, Convert(unit));
        }

        /// <summary>
        /// Picks the largest unit that keeps the number readable. Up to 120 s stays in seconds,
        /// unrounded. 121 s gives "2.02" with "min". Above 120 minutes, 7800 s gives "2.17" with
        /// "h". An unset span fails both tests and returns "NaN" with "h".
        /// </summary>
        public string ToHumanString(out string unit)
        {
            unit = "";
            if (this.Seconds <= 120)
            {
                unit = "s";
                return this.Seconds.ToString(CultureInfo.InvariantCulture);
            }
            else if (this.Minutes <= 120)
            {
                unit = "min";
                return Math.Round(this.Minutes, 2).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                unit = "h";
                return Math.Round(this.Hours, 2).ToString(CultureInfo.InvariantCulture);
            }

        }


        /// <summary>
        /// Parses a string to a ZenmerexTimeSpan object, unit can be optionally set ("s", "min", "h")
        /// if nothing is passed seconds is taken as default.
        /// </summary>
        public static bool ParseFromString(string parseString, out ZenmerexTimeSpan time, string unit = "s")
        {
            // A suffix in the text always overrides the unit argument, which applies only to a
            // bare number. For example, "5 min" gives 300 s. The number is read as ToString writes
            // it (invariant, "1.5") and else in the current culture ("1,5" on a German machine).
            // On failure the result is false and time stays NaN. A null parseString throws at
            // EndsWith.
            bool succeed = false;
            time = new ZenmerexTimeSpan();

            if (unit == null)
                unit = "s";

            double result;
            // A text ending in "min" does not end in "s", so these suffix tests cannot catch each
            // other's input.
            if (parseString.EndsWith("s"))
            {
                parseString = parseString.Replace("s", "");
                parseString = parseString.Trim();
                time = new ZenmerexTimeSpan();
                if (double.TryParse(parseString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(parseString, out result))
                {
                    time.Seconds = result;
                    succeed = true;
                }
            }
            else if (parseString.EndsWith("min"))
            {
                parseString = parseString.Replace("min", "");
                parseString = parseString.Trim();
                time = new ZenmerexTimeSpan();
                if (double.TryParse(parseString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(parseString, out result))
                {
                    time.Minutes = result;
                    succeed = true;
                }
            }
            else if (parseString.EndsWith("h"))
            {
                parseString = parseString.Replace("h", "");
                parseString = parseString.Trim();
                time = new ZenmerexTimeSpan();
                if (double.TryParse(parseString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(parseString, out result))
                {
                    time.Hours = result;
                    succeed = true;
                }
            }
            else
                if (double.TryParse(parseString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(parseString, out result))
            {
                if (unit == "s")
                {
                    time = new ZenmerexTimeSpan(result);
                    succeed = true;
                }
                else if (unit == "min")
                {
                    time = new ZenmerexTimeSpan(result * 60);
                    succeed = true;
                }
                else if(unit == "h")
                {
                    time = new ZenmerexTimeSpan(result * 3600);
                    succeed = true;
                }
               
            }

            return succeed;
        }

        /// <summary>
        /// Sum and difference are taken in seconds and yield new spans; neither operand is changed.
        /// </summary>
        public static ZenmerexTimeSpan operator +(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return new ZenmerexTimeSpan(first.Seconds + second.Seconds);
        }

        public static ZenmerexTimeSpan operator -(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return new ZenmerexTimeSpan(first.Seconds - second.Seconds);
        }

        /// <summary>
        /// Dividing two spans gives a plain ratio, for example 90 s / 30 s = 3.
        /// </summary>
        public static double operator /(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first.Seconds / second.Seconds;
        }

        public static double operator *(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first.Seconds * second.Seconds;
        }

        public static ZenmerexTimeSpan  operator *(ZenmerexTimeSpan first, double value)
        {
            return new ZenmerexTimeSpan( first.Seconds * value);
        }

        public static ZenmerexTimeSpan operator *(ZenmerexTimeSpan first, int value)
        {
            return new ZenmerexTimeSpan(first.Seconds * value);
        }

        public static ZenmerexTimeSpan operator /(ZenmerexTimeSpan first, double value)
        {
            return new ZenmerexTimeSpan(first.Seconds / value);
        }

        public static ZenmerexTimeSpan operator /(ZenmerexTimeSpan first, int value)
        {
            return new ZenmerexTimeSpan(first.Seconds / value);
        }

        /// <summary>
        /// Through ?. a null operand becomes a null double?, and lifted comparisons with null are
        /// false. So a null on either side makes &lt;, &gt;, &lt;= and &gt;= false.
        /// </summary>
        public static Boolean operator >(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds > second?.Seconds;
        }

        public static Boolean operator <(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds < second?.Seconds;
        }

        public static Boolean operator >=(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds >= second?.Seconds;
        }

        public static Boolean operator <=(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds <= second?.Seconds;
        }

        /// <summary>
        /// Two nulls compare equal and one null compares unequal, so span == null tests for a null
        /// reference. A NaN span is never == to any span, itself included.
        /// </summary>
        public static Boolean operator ==(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds == second?.Seconds;
        }

        public static Boolean operator !=(ZenmerexTimeSpan first, ZenmerexTimeSpan second)
        {
            return first?.Seconds != second?.Seconds;
        }

        /// <summary>
        /// Lets a double be used wherever a span is expected, read as seconds; for example, span +
        /// 30.0 adds 30 s.
        /// </summary>
        public static implicit operator ZenmerexTimeSpan(double value)
        {
            return new ZenmerexTimeSpan(value);
        }

    }
}
