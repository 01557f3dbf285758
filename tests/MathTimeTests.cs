/*
 * Checks the math library through #数学库 and the date library through #时间库, plus @系统时间, @计时 and @休眠.
 * Results and exact error messages are both compared.
 */
using Qing.Lang;
using Xunit;

public class MathTimeTests
{
    /// <summary>
    /// Prefix for the time cases. #t is the leap day 2024-02-29 13:05:06.789, so setters that
    /// depend on the day can fail.
    /// </summary>
    const string T = "#L = #时间库\n#t = #L@创建(2024, 2, 29, 13, 5, 6, 789)\n";

    /// <summary>
    /// 向下取整(-2.1) gives -3, rounding toward negative infinity. 四舍五入(2.5) gives 3, so halves round
    /// away from zero here, and a second argument sets the decimal places.
    /// </summary>
    [Theory]
    [InlineData("@绝对值(-2.5)", "2.5")]
    [InlineData("@最大值(3, 7.5, -1)", "7.5")]
    [InlineData("@最大值([4, 9, 2])", "9")]
    [InlineData("@最小值(3, 7.5, -1)", "-1")]
    [InlineData("@最小值([4.5, 2, 8])", "2")]
    [InlineData("@向下取整(-2.1)", "-3")]
    [InlineData("@向上取整(2.1)", "3")]
    [InlineData("@四舍五入(2.5)", "3")]
    [InlineData("@四舍五入(3.14159, 2)", "3.14")]
    [InlineData("@乘方(2, -1)", "0.5")]
    [InlineData("@平方根(16)", "4")]
    [InlineData("#PI", "3.14159265358979")]
    public void MathNatives(string code, string want) => Assert.Equal(want, Q.Run("#数学库" + code).Val.ToStr());

    /// <summary>
    /// 向下取整 rejects an integer argument, and 随机数 needs an upper bound above its lower bound.
    /// </summary>
    [Theory]
    [InlineData("@绝对值(\"a\")", "#数学库@绝对值函数参数类型错误")]
    [InlineData("@最大值()", "#数学库@最大值函数参数不足")]
    [InlineData("@向下取整(2)", "#数学库@向下取整函数参数错误")]
    [InlineData("@四舍五入(2.5, \"x\")", "#数学库@四舍五入函数参数错误")]
    [InlineData("@随机数(3, 3)", "#数学库@随机数函数上限须大于下限")]
    [InlineData("@随机数(1.5)", "#数学库@随机数函数参数类型错误")]
    [InlineData("@随机数种子(\"a\")", "#数学库@随机数种子函数参数类型错误")]
    [InlineData("@acos(\"x\")", "#数学库@acos函数参数类型错误")]
    public void MathErrors(string code, string want) => Assert.Equal(want, Q.Err("#数学库" + code));

    [Fact]
    public void RandomRangesAndSeed()
    {
        // Over 200 rounds, #b counts any value outside [0, 1), [0, 3) or [-2, 1). #n counts rounds
        // where both the top integer 2 and the bottom -2 came up. Reseeding with 7 must repeat the
        // same triple.
        var v = Q.Run("#m = #数学库\n#b = 0\n#n = 0\n#i = 0\n当 #i < 200 {\n#x = #m@随机数(); #y = #m@随机数(3); #z = #m@随机数(-2, 1)\n" +
            "如果 #x < 0 || #x >= 1 || #y < 0 || #y >= 3 || #z < -2 || #z >= 1 { #b = #b + 1 }\n如果 #y == 2 && #z == -2 { #n = #n + 1 }\n#i = #i + 1\n}\n" +
            "@r() { 返回 [#m@随机数(), #m@随机数(3), #m@随机数(-2, 1)] }\n#m@随机数种子(7)\n#s = @r()\n#m@随机数种子(7)\n[#b, #n, #s, @r()]").Val.List!;
        Assert.Equal(0, v[0].Int());
        Assert.True(v[1].Int() > 0);
        Assert.Equal(v[2].ToStr(), v[3].ToStr());
        // 随机数 gives a Float with no arguments and an Int with integer bounds.
        Assert.Equal("Float Int Int", string.Join(" ", v[2].List!.Select(e => e.Tp)));
    }

    [Fact]
    public void Trigonometry()
    {
        var r = Q.Run("#m = #数学库\n[#m@sin(1), #m@cos(0.5), #m@tan(1), #m@atan(2), #m@asin(0.5), #m@acos(0)]").Val.List!;
        double[] w = { Math.Sin(1), Math.Cos(0.5), Math.Tan(1), Math.Atan(2), Math.Asin(0.5), Math.Acos(0) };
        // Each result is compared with the Math value to 12 decimal places.
        for (int i = 0; i < 6; i++) Assert.Equal(w[i], (double)r[i].Float(), 12);
    }

    [Fact]
    public void NowAndCost()
    {
        // The first item is the local-time library clock minus the UTC @系统时间, both in milliseconds
        // since the epoch, so it is near 0. The second item times a 30 ms sleep.
        var r = Q.Run("#n = @系统时间()\n[#时间库@毫秒数(#时间库@系统时间()) - #n, @计时(@休眠, 30)]").Val.List!;
        Assert.True(Math.Abs(r[0].Float()) < 5000);
        Assert.True(r[1].Int() is >= 29 and < 10000);
        // An error inside the timed call ends the script with the callee's own message.
        Assert.Equal("休眠函数的参数必须为整数", Q.Err("@计时(@休眠, \"x\")"));
        Assert.Equal("计时函数的参数1必须为函数", Q.Err("@计时(1)"));
    }

    /// <summary>
    /// 2024-02-29 is a Thursday (4) and day 60 of the year. The setter chain moves to March before
    /// it sets day 1 and the year, because 2023-02-29 does not exist. The steps give 2024-03-29,
    /// then 2024-03-01, then 00:59:00.005, then 2023.
    /// </summary>
    [Theory]
    [InlineData("#L@格式化(#t)", TP.Str, "2024-02-29 13:05:06")]
    [InlineData("#L@格式化(#t, \"yyyy/M/d H:mm:ss.fff\")", TP.Str, "2024/2/29 13:05:06.789")]
    [InlineData("#L@格式化(#L@创建(\"2023-12-31 23:59:58\"))", TP.Str, "2023-12-31 23:59:58")]
    [InlineData("[#L@取年份(#t), #L@取月份(#t), #L@取日期(#t), #L@取周几(#t), #L@取年内日数(#t), #L@取小时(#t), #L@取分钟(#t), #L@取秒数(#t), #L@取毫秒(#t)]", TP.Arr, "[2024, 2, 29, 4, 60, 13, 5, 6, 789]")]
    [InlineData("#L@取时钟(#t)", TP.Float, "638448087067890000")]
    [InlineData("#L@毫秒数(#t) - #L@时间戳(#t) * 1000", TP.Float, "789")]
    [InlineData("#L@格式化(#L@设年份(#L@设毫秒(#L@设秒数(#L@设分钟(#L@设小时(#L@设日期(#L@设月份(#t, 3), 1), 0), 59), 0), 5), 2023), \"yyyy-MM-dd HH:mm:ss.fff\")", TP.Str, "2023-03-01 00:59:00.005")]
    public void TimeLibrary(string code, TP tp, string want)
    {
        var v = Q.Run(T + code).Val;
        Assert.Equal((tp, want), (v.Tp, v.ToStr()));
    }

    /// <summary>
    /// Feb 29 in 2023 and Feb 30 do not exist, and 创建 needs at least a year, month and day.
    /// </summary>
    [Theory]
    [InlineData("#L@设年份(#t, 2023)", "#时间库@设年份函数的时间不存在")]
    [InlineData("#L@设日期(#t, \"1\")", "#时间库@设日期函数参数错误")]
    [InlineData("#L@创建(2024, 2, 30)", "#时间库@创建函数的时间不存在")]
    [InlineData("#L@创建(2024)", "#时间库@创建函数参数错误")]
    [InlineData("#L@创建(\"不是时间\")", "#时间库@创建函数无法解析时间文本")]
    [InlineData("#L@取年份(1)", "#时间库@取年份函数参数错误")]
    [InlineData("#L@格式化(#t, 1)", "#时间库@格式化函数参数错误")]
    public void TimeErrors(string code, string want) => Assert.Equal(want, Q.Err(T + code));
}
