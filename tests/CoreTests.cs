/*
 * Checks the core language by running scripts through Q, and the console program through Proc. It
 * covers control flow, precedence and operand typing, error messages, string escapes, closures,
 * named arguments and member access.
 */
using Qing.Lang;
using Xunit;

public class CoreTests
{
    [Fact]
    public void ScriptFileRunsFunctionsConditionsAndLoops()
    {
        var o = Q.Out("#甲 = 3\n@加(#x, #y) {\n    返回 #x + #y\n}\n如果 @加(1, 2) > 2 {\n    @显示(\"大\")\n} 否则 {\n    @显示(\"小\")\n}\n#i = 0\n当 #i < 3 { #i = #i + 1 }\n@显示(#甲, \",\", #i)");
        Assert.Equal("大\n3,3\n", o);
    }

    [Fact]
    public void ProgramReportsErrorsAndRunsThePrompt()
    {
        // A script error ends the program with exit code 1 and puts the message on standard error.
        var (code, _, err) = Proc.Run("#a = 1\n#未知");
        Assert.Equal((1, "错误：#未知未定义"), (code, err.Trim()));
        // With no script, the program reads lines from standard input and prints each value,
        // including an assignment's value. The undefined #b goes to standard error, and the
        // session goes on to print 5 and exits with code 0.
        var p = Proc.Run(null, "1 + 2\n#a = [1, \"x\"]\n#a\n#b\n@f() {\n返回 5\n}\n@f()\n");
        Assert.Equal((0, "3\n[1, \"x\"]\n[1, \"x\"]\n5\n", "错误：#b未定义"), (p.Code, p.Out.Replace("\r\n", "\n"), p.Err.Trim()));
    }

    [Fact]
    public void MathLibraryMembers()
    {
        Assert.Equal("2", Q.Run("#数学库@绝对值(-2)").Val.ToStr());
        Assert.Equal("3.14159265358979", Q.Run("#数学库#PI").Val.ToStr());
        Assert.Equal("1024", Q.Run("#数学库@乘方(2, 10)").Val.ToStr());
    }

    /// <summary>
    /// 2 ^ 3 ^ 2 groups to the right as 2 ^ 9. -2 ^ 2 gives 4, so unary minus applies before ^. A
    /// trailing operator carries the expression onto the next line.
    /// </summary>
    [Theory]
    [InlineData("1 + 2 * 3 ^ 2", "19")]
    [InlineData("(1 + 2) * 3 - 4 / 2", "7")]
    [InlineData("2 ^ 3 ^ 2", "512")]
    [InlineData("-2 ^ 2", "4")]
    [InlineData("1 < 2 == 真", "真")]
    [InlineData("!假 && 空 || 3 > 2", "真")]
    [InlineData("7 % 3 + 1 -\n  1", "1")]
    public void Precedence(string code, string want) => Assert.Equal(want, Q.Run(code).Val.ToStr());

    /// <summary>
    /// A result stays Int only when it is exact and fits: 7 / 2 and 2147483647 + 1 become Float. +
    /// with a string concatenates from left to right. Arrays with equal items still compare
    /// unequal.
    /// </summary>
    [Theory]
    [InlineData("7 / 2", TP.Float, "3.5")]
    [InlineData("6 / 3", TP.Int, "2")]
    [InlineData("2147483647 + 1", TP.Float, "2147483648")]
    [InlineData("3000000000", TP.Float, "3000000000")]
    [InlineData("1 + 0.5", TP.Float, "1.5")]
    [InlineData("2 ^ -1", TP.Float, "0.5")]
    [InlineData("\"a\" + 1 + 1.5", TP.Str, "a11.5")]
    [InlineData("1 + \"a\"", TP.Str, "1a")]
    [InlineData("1 == 1.0", TP.Bool, "真")]
    [InlineData("[1] == [1]", TP.Bool, "假")]
    [InlineData("'a' == 'a' && 空 == 空", TP.Bool, "真")]
    [InlineData("\"b\" > \"a\"", TP.Bool, "真")]
    public void OperatorTypeRules(string code, TP tp, string want)
    {
        var v = Q.Run(code).Val;
        Assert.Equal((tp, want), (v.Tp, v.ToStr()));
    }

    [Theory]
    [InlineData("1 / 0", "除数不能为零")]
    [InlineData("1.5 % 0", "除数不能为零")]
    [InlineData("1 - \"a\"", "减法运算的类型错误")]
    [InlineData("3 < \"a\"", "比较运算的类型错误")]
    [InlineData("#对象 = {#a = 1}\n#对象#b", "成员#b不存在")]
    [InlineData("#x = 1\n#x#b", "读取成员#b的值不是对象")]
    [InlineData("#x = 1\n#x()", "调用的不是函数")]
    [InlineData("#a = 1\n#b = (1 +", "第2行：语法错误，代码不完整")]
    [InlineData("如果 真 {\n#a = 1\n", "第3行：语法错误，缺少}")]
    [InlineData("#a = \"abc", "第1行：字符串缺少结束引号")]
    public void ErrorsEndTheScript(string code, string msg) => Assert.Equal(msg, Q.Err(code));

    [Fact]
    public void StringsAndEscapes()
    {
        var v = Q.Run("\"\\u5C0F\\n\\\"q\\\"\\t\\\\\"").Val;
        Assert.Equal("小\n\"q\"\t\\", v.Str());
        Assert.Equal("\"小\\n\\\"q\\\"\\t\\\\\\u0001\"", Q.Run("@转Json(\"小\\n\\\"q\\\"\\t\\\\\\u0001\")").Val.Str());
        Assert.Equal('三', Q.Run("'三'").Val.Char());
    }

    [Fact]
    public void FunctionsCloseOverTheirContext()
    {
        // @内 reads #n when it is called, after @外 has set the outer #n to 2: 100 + 10 + 2 = 112.
        // @无 returns null, and @执行 at top level defines #局部 globally.
        var code = "#n = 1\n@外() {\n  #局部 = 10\n  @内(#k) { 返回 #k + #局部 + #n }\n  #n = 2\n  返回 @内\n}\n#f = @外()\n#r = #f(100)\n@无() { #x = 1 }\n[#r, #n, @无(), @执行(\"#局部 = 5\"), #局部]";
        Assert.Equal("[112, 2, null, 5, 5]", Q.Run(code).Val.ToStr());
        // A name assigned inside a function is no longer defined after the function returns.
        Assert.Equal("#局部未定义", Q.Err("@f() { #局部 = 1 }\n@f()\n#局部"));
    }

    [Fact]
    public void NamedArgumentsAndMissingParameters()
    {
        // #b is matched by name, and #c gets no argument and is null.
        Assert.Equal("[1, 5, null]", Q.Run("@f(#a, #b, #c) { 返回 [#a, #b, #c] }\n@f(1, #b=5)").Val.ToStr());
        // A 128-bit key is 16 bytes, which is 24 base64 characters.
        Assert.Equal(24, Q.Run("@生成aes密钥(#密钥长度=128)").Val.Str().Length);
    }

    [Fact]
    public void IfElseChainsAndWhileReturn()
    {
        // 返回 inside 当 leaves the whole function. @找(50) stops at 8 because 7 * 7 = 49 < 50.
        var code = "@分(#x) {\n  如果 #x > 10 { 返回 \"大\" } 否则 如果 #x > 5 { 返回 \"中\" }\n  否则 { 返回 \"小\" }\n}\n@找(#n) {\n  #i = 0\n  当 真 { 如果 #i * #i >= #n { 返回 #i }; #i = #i + 1 }\n}\n[@分(11), @分(6), @分(1), @找(50)]";
        Assert.Equal("[\"大\", \"中\", \"小\", 8]", Q.Run(code).Val.ToStr());
    }

    [Fact]
    public void MembersAndMemberCalls()
    {
        // Assigning a nested member changes the inner object, and assigning a new name adds a
        // member.
        var code = "#人 = {#名字 = \"小明\", #家 = {#城 = \"京\"}}\n#人#家#城 = \"沪\"\n#人#年龄 = 12\n#模块 = {#x = 1}\n[#人#名字, #人#家#城, #人#年龄, #数学库@最大值(1, 7, 3), @源文件(1) != \"\"]";
        Assert.Equal("[\"小明\", \"沪\", 12, 7, true]", Q.Run(code).Val.ToStr());
    }
}
