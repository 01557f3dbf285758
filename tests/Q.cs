/*
 * Q runs a script in-process, as the program would from a file, and captures console output. Proc
 * runs the built program as a child dotnet process with piped standard streams. Test parallelism
 * is off for the assembly because Q swaps Console.Out and tests change the current directory, and
 * both belong to the whole process.
 */
using Qing.Lang;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//按程序的方式运行脚本：写入临时脚本文件，新建上下文后运行，收集输出
public static class Q
{
    public static (string Out, Expr Val) Run(string code)
    {
        // Each run gets a new temp directory, so relative files and @源目录 do not collide between
        // runs.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "脚本.txt");
        File.WriteAllText(path, code);
        Env.Init();
        var old = Console.Out;
        var w = new StringWriter();
        // Console.Out is restored in finally, including when RunFile throws the ScriptError that
        // Err expects.
        Console.SetOut(w);
        try
        {
            var v = Program.RunFile(path);
            return (w.ToString().Replace("\r\n", "\n"), v);
        }
        finally { Console.SetOut(old); }
    }

    public static string Out(string code) => Run(code).Out;

    /// <summary>
    /// The test fails if no ScriptError is thrown.
    /// </summary>
    public static string Err(string code) => Assert.Throws<ScriptError>(() => Run(code)).Message;
}

//以独立进程运行程序，脚本为null时经标准输入运行提示符
public static class Proc
{
    public static (int Code, string Out, string Err) Run(string? script, string input = "")
    {
        var psi = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(typeof(Program).Assembly.Location);
        if (script != null)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "脚本.txt");
            File.WriteAllText(path, script);
            psi.ArgumentList.Add(path);
        }
        using var p = System.Diagnostics.Process.Start(psi)!;
        // Closing stdin after the input makes any further reads see end of input.
        p.StandardInput.Write(input);
        p.StandardInput.Close();
        // Standard error drains asynchronously while stdout is read, so neither pipe can fill up
        // and stall the child.
        var err = p.StandardError.ReadToEndAsync();
        var o = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, o, err.Result);
    }
}
