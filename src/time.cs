/*
 * Script-callable time natives: sleeping, reading the clock, timing a call, and a date library
 * that builds, formats, reads and changes DateTime values. Natives that take arguments check them
 * and return Expr.Err on a mismatch instead of going on. The getter and setter families each share
 * one Run through the abstract DateGet and DateSet bases. Their subclasses only supply a script
 * name, a description part, and either an extractor or a component index. DateCreate reuses
 * DateSet.Make, so building a date and changing one go through the same constructor and give the
 * same error for a date that does not exist.
 */
using System.Diagnostics;
using System.Globalization;
using Qing.Lang;

namespace Qing.Std
{
    class Sleep : Native
    {
        public override string Name { get; set; } = "休眠";
        public override string Desc { get; set; } = "参数1-整数，返回空；等待参数1毫秒";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Only the first argument is used, and a missing or non-integer one is rejected before
            // any wait starts.
            if (args.Count < 1 || args[0].Tp != TP.Int) return Expr.Err("休眠函数的参数必须为整数");
            Thread.Sleep(args[0].Int());
            return Expr.NoneExpr;
        }
    }

    class Now : Native
    {
        public override string Name { get; set; } = "系统时间";
        public override string Desc { get; set; } = "无参，返回小数；返回自1970-01-01（UTC）起的毫秒数";
        /// <summary>
        /// The UTC millisecond count comes back as a long and is widened to decimal, so the Float
        /// result holds it exactly.
        /// </summary>
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
            => new Expr(TP.Float, (decimal)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    class Cost : Native
    {
        public override string Name { get; set; } = "计时";
        public override string Desc { get; set; } = "参数1-函数，不定参数-任意，返回整数；以其余参数调用参数1函数，返回所用毫秒数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Script functions and natives are both accepted, and all remaining arguments are
            // passed unchanged to the call.
            if (args.Count < 1 || args[0].Tp is not (TP.Func or TP.Native)) return Expr.Err("计时函数的参数1必须为函数");
            var w = Stopwatch.StartNew();
            // The stopwatch starts after the argument check, so only the call is timed, and the
            // callee's return value is dropped.
            Interp.Call(args[0], args.Skip(1).ToList(), ctx);
            // ElapsedMilliseconds counts whole milliseconds, so a 30 ms sleep reads as about 30.
            return new Expr(TP.Int, (int)w.ElapsedMilliseconds);
        }
    }
}

namespace Qing.Std.Extra
{
    class DateNow : Native
    {
        public override string Name { get; set; } = "系统时间";
        public override string Desc { get; set; } = "无参，返回时间；返回当前时间";
        /// <summary>
        /// Uses local time, unlike the UTC Float of Now, and stores a DateTime that the other date
        /// natives cast back from Val.
        /// </summary>
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null) => new Expr(TP.Date, DateTime.Now);
    }

    class DateCreate : Native
    {
        public override string Name { get; set; } = "创建";
        public override string Desc { get; set; } = "参数1至3-整数（年、月、日），参数4至7-整数（时、分、秒、毫秒，可省），或参数1-字符串，返回时间；创建时间";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // A single string is parsed with the invariant culture, so text such as 2023-12-31
            // 23:59:58 reads the same under every machine locale.
            if (args.Count == 1 && args[0].Tp == TP.Str)
                return DateTime.TryParse(args[0].Str(), CultureInfo.InvariantCulture, out var t) ? new Expr(TP.Date, t) : Expr.Err("#时间库@创建函数无法解析时间文本");
            // Otherwise 3 to 7 integers are required: year, month and day, then optional hour,
            // minute, second and millisecond.
            if (args.Count < 3 || args.Count > 7 || args.Any(a => a.Tp != TP.Int)) return Expr.Err("#时间库@创建函数参数错误");
            // Slots that are not given stay 0, so (2024, 2, 29) becomes midnight with 0 ms.
            var p = new int[7];
            for (int i = 0; i < args.Count; i++) p[i] = args[i].Int();
            // A base of tick 0 adds no sub-millisecond remainder in Make and gives the result an
            // Unspecified kind.
            return DateSet.Make(Name, p, new DateTime(0));
        }
    }

    class DateFormat : Native
    {
        public override string Name { get; set; } = "格式化";
        public override string Desc { get; set; } = "参数1-时间，参数2-字符串（格式，默认yyyy-MM-dd HH:mm:ss），返回字符串；按格式把时间转为文本";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // && binds tighter than ||, so the format is checked only when it is given, and any
            // arguments after the second are ignored.
            if (args.Count < 1 || args[0].Tp != TP.Date || args.Count > 1 && args[1].Tp != TP.Str) return Expr.Err("#时间库@格式化函数参数错误");
            // The default format drops milliseconds, so 2024-02-29 13:05:06.789 prints as
            // 2024-02-29 13:05:06. The invariant culture keeps / and : in a custom format as
            // written.
            return new Expr(TP.Str, ((DateTime)args[0].Val!).ToString(args.Count > 1 ? args[1].Str() : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }
    }

    // 取时间某一部分，f给出int时返回整数，否则返回小数
    abstract class DateGet(string name, string part, Func<DateTime, object> f, string tp = "整数") : Native
    {
        public override string Name { get; set; } = name;
        public override string Desc { get; set; } = $"参数1-时间，返回{tp}；返回参数1时间的{part}";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // The message uses Name, so each subclass reports errors under its own script name.
            if (args.Count < 1 || args[0].Tp != TP.Date) return Expr.Err($"#时间库@{Name}函数参数错误");
            var v = f((DateTime)args[0].Val!);
            // The boxed value decides the type: an int becomes Int and anything else, here the
            // decimal extractors, becomes Float.
            return new Expr(v is int ? TP.Int : TP.Float, v);
        }
    }

    /// <summary>
    /// DateTimeOffset reads a DateTime whose kind is not UTC as local time, and ToUnixTimeSeconds
    /// drops the milliseconds before the cast to int.
    /// </summary>
    class DateStamp() : DateGet("时间戳", "自1970-01-01（UTC）起的秒数", d => (int)new DateTimeOffset(d).ToUnixTimeSeconds());
    /// <summary>
    /// This uses the same conversion as the seconds getter but keeps milliseconds as decimal. For
    /// 13:05:06.789 it exceeds seconds × 1000 by 789.
    /// </summary>
    class DateMill() : DateGet("毫秒数", "自1970-01-01（UTC）起的毫秒数", d => (decimal)new DateTimeOffset(d).ToUnixTimeMilliseconds(), "小数");
    class DateGetYear() : DateGet("取年份", "年份", d => d.Year);
    class DateGetMonth() : DateGet("取月份", "月份", d => d.Month);
    class DateGetDay() : DateGet("取日期", "日期", d => d.Day);
    /// <summary>
    /// DayOfWeek counts Sunday as 0, so 2024-02-29, a Thursday, gives 4.
    /// </summary>
    class DateGetDayOfWeek() : DateGet("取周几", "周几（0为周日）", d => (int)d.DayOfWeek);
    class DateGetDayOfYear() : DateGet("取年内日数", "年内日数", d => d.DayOfYear);
    class DateGetHours() : DateGet("取小时", "小时", d => d.Hour);
    class DateGetMinutes() : DateGet("取分钟", "分钟", d => d.Minute);
    class DateGetSecond() : DateGet("取秒数", "秒数", d => d.Second);
    class DateGetMill() : DateGet("取毫秒", "毫秒", d => d.Millisecond);
    /// <summary>
    /// Ticks are 100-nanosecond units since 0001-01-01, which is far beyond int, so the value is
    /// returned as a decimal.
    /// </summary>
    class DateGetTicks() : DateGet("取时钟", "时钟刻数", d => (decimal)d.Ticks, "小数");

    // 设时间某一部分，i为年、月、日、时、分、秒、毫秒中的序号
    abstract class DateSet(string name, string part, int i) : Native
    {
        public override string Name { get; set; } = name;
        public override string Desc { get; set; } = $"参数1-时间，参数2-整数，返回时间；返回把参数1时间的{part}设为参数2的新时间";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2 || args[0].Tp != TP.Date || args[1].Tp != TP.Int) return Expr.Err($"#时间库@{Name}函数参数错误");
            var d = (DateTime)args[0].Val!;
            // The order of this array fixes the indices that subclasses pass, from 0 for year
            // through 6 for millisecond.
            var p = new[] { d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, d.Millisecond };
            // Only one slot changes, and the date is checked only when Make builds it. Setting
            // year 2023 on 2024-02-29 therefore fails there.
            p[i] = args[1].Int();
            return Make(Name, p, d);
        }

        internal static Expr Make(string name, int[] p, DateTime d)
        {
            // Builds from whole milliseconds and keeps the source Kind, then adds back the ticks
            // below one millisecond (Ticks % 10000) so that only the chosen part changes. A
            // component that is out of range or names a missing day throws
            // ArgumentOutOfRangeException, an ArgumentException, and that becomes the 时间不存在 error.
            try { return new Expr(TP.Date, new DateTime(p[0], p[1], p[2], p[3], p[4], p[5], p[6], d.Kind).AddTicks(d.Ticks % TimeSpan.TicksPerMillisecond)); }
            catch (ArgumentException) { return Expr.Err($"#时间库@{name}函数的时间不存在"); }
        }
    }

    /// <summary>
    /// Each index points to a position in the array built in Run.
    /// </summary>
    class DateSetYear() : DateSet("设年份", "年份", 0);
    class DateSetMonth() : DateSet("设月份", "月份", 1);
    class DateSetDay() : DateSet("设日期", "日期", 2);
    class DateSetHours() : DateSet("设小时", "小时", 3);
    class DateSetMinutes() : DateSet("设分钟", "分钟", 4);
    class DateSetSecond() : DateSet("设秒数", "秒数", 5);
    class DateSetMill() : DateSet("设毫秒", "毫秒", 6);
}
