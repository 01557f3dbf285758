/*
 * Runs scripts through Q and Proc to check built-in natives: type names, copying, deletion,
 * evaluation, inclusion, console input, exit codes, error texts and file and directory work. Most
 * cases compare the exact output of @显示, which writes its arguments back to back and ends with a
 * newline.
 */
using Qing.Lang;
using Xunit;

public class BuiltinTests
{
    /// <summary>
    /// Each value's two type names are joined with +, so 1 gives 整数Int. The binary case reads the
    /// running script file itself.
    /// </summary>
    [Theory]
    [InlineData("空", "空None")]
    [InlineData("真", "逻辑Bool")]
    [InlineData("1", "整数Int")]
    [InlineData("1.5", "小数Float")]
    [InlineData("'a'", "字符Rune")]
    [InlineData("\"a\"", "字符串Str")]
    [InlineData("[1]", "数组Arr")]
    [InlineData("{#a = 1}", "对象Obj")]
    [InlineData("@显示", "函数Native")]
    [InlineData("@读二进制文件(@源文件(1))", "二进制Bin")]
    public void TypeNames(string v, string want) => Assert.Equal(want, Q.Run($"@取类型({v}) + @内部类型({v})").Val.ToStr());

    [Fact]
    public void CopyIsShallowCloneIsDeep() => Assert.Equal("假[[1]]假9 9 9 7\n", Q.Out("""
        #a = [[1]]; #o = {#i = {#v = 1}}
        #p = @复制(#o); #q = @拷贝(#o); #p#i#v = 9; #q#i#v = 7
        @显示(@复制(#a) == #a, @复制(#a), #p == #o, #o#i#v, " ", #p#i#v, " ", @拷贝(#o)#i#v, " ", #q#i#v)
        """));

    [Fact]
    public void DeleteFromNearestContextAndObject() => Assert.Equal("真假真假{\"y\": 2}\n", Q.Out("""
        #a = 1; #o = {#x = 1, #y = 2}
        @f() { 返回 @删除("#a") }
        @显示(@f(), @删除("#a"), @删除(#o, "#x"), @删除(#o, "#x"), #o)
        """));

    [Fact]
    public void EvalRunsInCallerContextWithSourceTag()
    {
        // The evaluated code defines #z in @f's context, so 3 * 2 + #z gives 9. Evaluated code
        // also reports the running 脚本.txt as its source file.
        var (o, v) = Q.Run("@f() { 返回 @执行(\"#z = 3; #z * 2\") + #z }\n@显示(@f())\n@执行(\"@源文件(1)\")");
        Assert.Equal(("9\n", "脚本.txt"), (o, Path.GetFileName(v.Str())));
    }

    [Fact]
    public void IncludeAndImportTakePathFromScriptDir() => Assert.Equal("42 42 41\n", Q.Out("""
        @写文本文件(@源目录(1) + "/lib.txt", "#v = 41\n@f(#x) {\n返回 #x + #v\n}")
        #m = @引入("lib.txt")
        @包含("lib.txt")
        #v = 1
        @显示(@f(41), " ", #m@f(1), " ", #m#v)
        """));

    [Fact]
    public void AskReadsLinesCallCmdClearAndVersion()
    {
        // Input holds one line. The first read prints its prompt without a newline and gets 小明,
        // and the second reaches end of input and gives 空.
        var p = Proc.Run("@清屏()\n@垃圾回收()\n@显示(@获取输入(\"名：\"), @获取输入())\n@显示(@调用命令(\"echo a; echo b\"), @版本())\n@关于()", "小明\n");
        Assert.Equal((0, "名：小明空\na\nb\n1.0.0\n"), (p.Code, p.Out));
        Assert.Contains("1.0.0", Q.Run("@关于()").Val.Str());
    }

    [Fact]
    public void ExitGivesItsCode()
    {
        // Output is empty because the process ends at @退出 before @显示 runs.
        var p = Proc.Run("@退出(3)\n@显示(1)");
        Assert.Equal((3, ""), (p.Code, p.Out));
    }

    [Theory]
    [InlineData("@执行()", "执行函数调用参数不足")]
    [InlineData("@引入(3)", "引入函数的参数必须为字符串")]
    [InlineData("@包含(\"无.txt\")", "包含的文件不存在：")]
    [InlineData("@删除(1, \"#a\")", "删除函数的参数1必须为对象")]
    [InlineData("@删除(5)", "删除函数的参数名称必须为字符串")]
    [InlineData("@调用命令(1)", "调用命令函数的参数命令必须为字符串")]
    [InlineData("@写文本文件(\"a.txt\", 1)", "写文本文件函数参数错误")]
    [InlineData("@读文本文件(\"无.txt\")", "读取的文件不存在")]
    [InlineData("@切换目录(\"d\")", "切换目录函数的参数必须是合法的目录路径")]
    public void Errors(string code, string want) => Assert.StartsWith(want, Q.Err(code));

    /// <summary>
    /// The working directory belongs to the whole process, so it moves to a fresh temp directory
    /// and is restored in finally. The temp path is replaced by ~ so the expected text stays fixed.
    /// </summary>
    [Fact]
    public void FileAndDirectoryJobs()
    {
        var old = Directory.GetCurrentDirectory();
        var d = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(d);
        try
        {
            var o = Q.Out("""
                @显示(@当前目录(), " ", @源目录(1) == @文件绝对路径(@源文件(1) + "/.."))
                @显示(@写文本文件("a.txt", "甲乙"), @写文本文件("a.txt", "丙", 真), @读文本文件("a.txt"), @写文本文件("a.txt", "丁"), @读文本文件("a.txt"))
                @显示(@写二进制文件("b", @读二进制文件("a.txt")), @写二进制文件("b", @读二进制文件("a.txt"), 真), @读文本文件("b"))
                @显示(@创建目录("d/e/"), @创建目录("d/e/"), @写文本文件("d/e/y", "y"), @复制文件("a.txt", "d/x"))
                @显示(@复制文件("d/", "d2/"), @读文本文件("d2/e/y"), @目录列表("d2/"), @目录列表("d2", 真))
                @显示(@文件重命名("d2/x", "z"), @文件重命名("d2/", "d3"), @移动文件("d3/z", "z"), @移动文件("d3/", "d4"))
                @显示(@文件是否存在("z"), @文件是否存在("d3/"), @文件是否存在("d4/e/y"), @删除文件("z"), @删除文件("d4/"), @文件是否存在("d4/"))
                @显示(@切换目录("d/"), @当前目录(), @文件绝对路径("x"), @切换目录("无/"))
                """).Replace(d, "~");
            Assert.Equal("~ 真\n真真甲乙丙真丁\n真真丁丁\n真假真真\n真y[\"x\", \"e/\"][\"~/d2/x\", \"~/d2/e/\"]\n真真真真\n真假真真真假\n真~/d~/d/x假\n", o);
            // Copying d/ onto d5/, which already holds e/y, is expected to fail with a message
            // naming that file.
            Assert.Contains("d5/e/y", Q.Err($"@创建目录(\"{d}/d5/e/\")\n@写文本文件(\"{d}/d5/e/y\", \"\")\n@复制文件(\"{d}/d/\", \"{d}/d5/\")"));
        }
        finally { Directory.SetCurrentDirectory(old); }
    }
}
