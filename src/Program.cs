/*
 * Starts the interpreter. Env.Init builds the standard context first, then either a script file
 * named on the command line runs, or standard input is read and run chunk by chunk. Both paths
 * evaluate in Env.UsrCtx.
 */
namespace Qing.Lang;

//程序入口：有脚本文件时运行它，否则从标准输入逐段运行
public static class Program
{
    public static int Main(string[] args)
    {
        Env.Init();
        if (args.Length == 0)
        {
            Prompt();
            return 0;
        }
        try
        {
            RunFile(args[0]);
            return 0;
        }
        catch (Exception e)
        {
            // Only file mode turns an error into exit code 1; the prompt loop reports errors and
            // keeps reading.
            Console.Error.WriteLine("错误：" + e.Message);
            return 1;
        }
    }

    public static Expr RunFile(string path)
    {
        // The full path becomes the source of every literal in the script, which lets relative
        // includes resolve against the script's own directory.
        path = Path.GetFullPath(path);
        if (!File.Exists(path)) throw new ScriptError("脚本文件不存在：" + path);
        return Interp.Run(File.ReadAllText(path), Env.UsrCtx, path);
    }

    static void Prompt()
    {
        string code = "";
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            code += line + "\n";
            // Lines keep accumulating while more '{' than '}' have been seen. For example "x {"
            // waits for more input, and the next line "}" completes the chunk. Braces inside
            // strings are counted too.
            if (code.Count(c => c == '{') > code.Count(c => c == '}')) continue;
            try
            {
                var v = Interp.Run(code, Env.UsrCtx, "标准输入");
                if (v.Tp != TP.None) Console.WriteLine(v.ToStr());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("错误：" + e.Message);
            }
            // The buffer is cleared after both success and failure, so a failed chunk is not rerun
            // with the next line.
            code = "";
        }
    }
}
