/*
 * Checks the script concurrency natives, which are parallel tasks, locks, branches, timers and
 * delayed tasks. It uses timing bounds and exact error messages.
 */
using System.Diagnostics;
using Xunit;

public class TaskTests
{
    [Fact]
    public void TasksCountUnderLockExactly()
    {
        // 加一 reads, sleeps 1 ms and writes back, so the count stays exact only if calls do not
        // overlap. 400,400 shows that 并行锁 runs them one at a time.
        var o = Q.Out("#计数 = 0\n@加一() {\n#v = #计数\n@休眠(1)\n#计数 = #v + 1\n}\n@工作(#次) {\n#i = 0\n当 #i < #次 {\n@并行锁(@加一)\n#i = #i + 1\n}\n返回 #次\n}\n#甲 = @并行(@工作, 200)\n#乙 = @并行(@工作, 200)\n@显示(@等待任务(#甲) + @等待任务(#乙), \",\", #计数)");
        Assert.Equal("400,400\n", o);
    }

    /// <summary>
    /// Results follow argument order, not finish order, so the 300 ms function still comes first.
    /// </summary>
    [Fact]
    public void BranchGivesResultsInGivenOrder() =>
        Assert.Equal("[1, \"二\", 3]", Q.Run("@一() {\n@休眠(300)\n返回 1\n}\n@二() {\n@休眠(100)\n返回 \"二\"\n}\n@三() { 返回 3 }\n@分支(@一, @二, @三)").Val.ToStr());

    [Fact]
    public void BranchStartsAllAtOnce()
    {
        var w = Stopwatch.StartNew();
        // Twenty 1 s sleeps that finish within 4 s show that the branches run at the same time.
        Q.Run("@睡() { @休眠(1000) }\n@分支(" + string.Join(", ", Enumerable.Repeat("@睡", 20)) + ")");
        Assert.InRange(w.ElapsedMilliseconds, 1000, 4000);
    }

    [Theory]
    [InlineData("#定 = @创建定时器(@滴, 50)\n#定@启动()", "#定@停止()")]
    [InlineData("#定 = @定时任务(@滴, 50)\n@启动定时任务(#定)", "@停止定时任务(#定)")]
    public void TimerCallsUntilStopped(string start, string stop)
    {
        // At 50 ms intervals, the count must reach 3 within 1 s and must not change in the 300 ms
        // after stopping.
        var o = Q.Out("#n = 0\n@滴() { #n = #n + 1 }\n" + start + "\n@休眠(1000)\n" + stop + "\n#停时 = #n\n@休眠(300)\n@显示(#停时)\n@显示(#n)").Split('\n');
        Assert.True(int.Parse(o[0]) >= 3, o[0]);
        Assert.Equal(o[0], o[1]);
    }

    [Fact]
    public void DelayTaskGivesResultAfterDelay()
    {
        var w = Stopwatch.StartNew();
        Assert.Equal("晚到", Q.Run("@晚() { 返回 \"晚到\" }\n#任 = @延时任务(@晚, 300)\n@等待任务(#任)").Val.ToStr());
        // 250 rather than 300 leaves slack for timer resolution.
        Assert.True(w.ElapsedMilliseconds >= 250);
    }

    [Theory]
    [InlineData("@并行(1)", "并行函数的参数1必须为函数")]
    [InlineData("@分支(@显示, 3)", "分支函数的参数必须为函数")]
    [InlineData("@并行锁(\"x\")", "并行锁函数的参数1必须为函数")]
    [InlineData("@延时任务(@显示, -1)", "延时任务函数的参数2必须为非负整数")]
    [InlineData("@创建定时器(@显示, 0)", "创建定时器函数的参数2必须为正整数")]
    [InlineData("@定时任务(空, 10)", "定时任务函数的参数1必须为函数")]
    [InlineData("@停止定时任务({#a = 1})", "停止定时任务函数的参数必须为定时器")]
    [InlineData("@等待任务(1)", "等待任务函数的参数必须为任务")]
    [InlineData("@坏() { @休眠(\"x\") }\n@等待任务(@并行(@坏))", "休眠函数的参数必须为整数")]
    [InlineData("@坏() { @休眠(\"x\") }\n@分支(@显示, @坏)", "休眠函数的参数必须为整数")]
    public void Mistakes(string code, string msg) => Assert.Equal(msg, Q.Err(code));
}
