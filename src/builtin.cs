/*
 * Defines the general built-in functions scripts call by name: console I/O, shell commands,
 * version text, deleting names, copying values, type names and running code or files. Each is a
 * Native whose Run reports bad input by returning an error value. Interp.Call turns that value
 * into a ScriptError. The single-argument functions share OneArg, which checks the count and, if
 * Need is set, the type before calling Do. Include and Import share path resolution and differ
 * only in the context the loaded script runs in.
 */
using System.Diagnostics;
using Qing.Lang;

namespace Qing.Std
{
    class Print : Native
    {
        public override string Name { get; set; } = "显示";
        public override string Desc { get; set; } = "不定参数-任意，返回空；依次显示各参数的文本，最后换行";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Arguments are joined with no separator, so 1 and "a" print as "1a".
            Console.WriteLine(string.Concat(args.Select(a => a.ToStr())));
            return Expr.NoneExpr;
        }
    }

    class Ask : Native
    {
        public override string Name { get; set; } = "获取输入";
        public override string Desc { get; set; } = "可选参数1-字符串，返回字符串；显示参数1作为提示，读取一行输入，输入结束时返回空";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count > 0) Console.Write(args[0].ToStr());
            var s = Console.ReadLine();
            // ReadLine gives null at end of input, and that is reported as none rather than as an
            // empty string.
            return s == null ? Expr.NoneExpr : new Expr(TP.Str, s);
        }
    }

    class CollectGarbage : Native
    {
        public override string Name { get; set; } = "垃圾回收";
        public override string Desc { get; set; } = "无参，返回空；进行一次垃圾回收";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            GC.Collect();
            return Expr.NoneExpr;
        }
    }

    class Clear : Native
    {
        public override string Name { get; set; } = "清屏";
        public override string Desc { get; set; } = "无参，返回空；清除控制台的内容（输出未重定向时）";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (!Console.IsOutputRedirected) Console.Clear();
            return Expr.NoneExpr;
        }
    }

    class CallCmd : Native
    {
        public override string Name { get; set; } = "调用命令";
        public override string Desc { get; set; } = "参数1-字符串，返回字符串；经系统命令行运行参数1，返回其标准输出";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1) return Expr.Err("调用命令函数调用参数不足");
            if (args[0].Tp != TP.Str) return Expr.Err("调用命令函数的参数命令必须为字符串");
            var win = OperatingSystem.IsWindows();
            // Windows runs the text through cmd /c and other systems through /bin/sh -c. Only
            // standard output is captured; standard error still goes to the console.
            var psi = new ProcessStartInfo(win ? "cmd" : "/bin/sh") { RedirectStandardOutput = true };
            psi.ArgumentList.Add(win ? "/c" : "-c");
            psi.ArgumentList.Add(args[0].Str());
            using var p = Process.Start(psi)!;
            // Output is read to the end before waiting for exit, so a child that fills the pipe
            // buffer cannot block forever.
            var o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return new Expr(TP.Str, o);
        }
    }

    class About : Native
    {
        public override string Name { get; set; } = "关于";
        public override string Desc { get; set; } = "无参，返回字符串；程序的简介与版本";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
            => new Expr(TP.Str, "以中文关键字书写的脚本语言解释器，版本" + Version.Text);
    }

    class Version : Native
    {
        /// <summary>
        /// Only the first three parts of the assembly version are shown, for example "1.2.3".
        /// </summary>
        public static string Text => typeof(Version).Assembly.GetName().Version!.ToString(3);
        public override string Name { get; set; } = "版本";
        public override string Desc { get; set; } = "无参，返回字符串；程序的版本号";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
            => new Expr(TP.Str, Text);
    }

    class Del : Native
    {
        public override string Name { get; set; } = "删除";
        public override string Desc { get; set; } = "参数1-字符串，返回逻辑；从上下文中删除参数1名称，有两个参数时删除参数1对象的参数2成员，不存在时返回假";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1) return Expr.Err("删除函数调用参数不足");
            var two = args.Count > 1;
            if (two && args[0].Tp != TP.Obj) return Expr.Err("删除函数的参数1必须为对象");
            var k = args[two ? 1 : 0];
            if (k.Tp != TP.Str) return Expr.Err("删除函数的参数名称必须为字符串");
            // With one argument the loop walks from the current context up through its parents and
            // removes the first match only. With two it checks just the given object's own map,
            // because the next step sets c to null.
            for (Ctx? c = two ? args[0].Obj() : ctx; c != null; c = two ? null : c.Parent)
                lock (c.Map) if (c.Map.Remove(k.Str())) return new Expr(TP.Bool, true);
            return new Expr(TP.Bool, false);
        }
    }

    //单参数函数的共同部分：检查参数个数与类型
    abstract class OneArg : Native
    {
        /// <summary>
        /// Null means any argument type is accepted.
        /// </summary>
        protected virtual TP? Need => null;
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1) return Expr.Err(Name + "函数调用参数不足");
            if (Need != null && args[0].Tp != Need) return Expr.Err(Name + "函数的参数必须为字符串");
            return Do(args[0], ctx);
        }
        protected abstract Expr Do(Expr a, Ctx ctx);
    }

    class Copy : OneArg
    {
        public override string Name { get; set; } = "复制";
        public override string Desc { get; set; } = "参数1-任意，返回任意；浅复制参数1，新的数组或对象持有相同的元素值";
        protected override Expr Do(Expr a, Ctx ctx) => a.Dup(false);
    }

    class Clone : OneArg
    {
        public override string Name { get; set; } = "拷贝";
        public override string Desc { get; set; } = "参数1-任意，返回任意；深拷贝参数1，数组与对象逐层复制";
        protected override Expr Do(Expr a, Ctx ctx) => a.Dup();
    }

    class TypeOf : OneArg
    {
        /// <summary>
        /// Entries are indexed by the TP value, so their order must match the enum. Func and Native
        /// both map to the same function name, and Prop maps to "-".
        /// </summary>
        static readonly string[] Names = "空 逻辑 整数 小数 字符 字符串 二进制 数组 对象 函数 函数 - 错误 时间 任务".Split(' ');
        public override string Name { get; set; } = "取类型";
        public override string Desc { get; set; } = "参数1-任意，返回字符串；参数1的类型名称，如“整数”";
        protected override Expr Do(Expr a, Ctx ctx) => new Expr(TP.Str, Names[(int)a.Tp]);
    }

    class RawType : OneArg
    {
        public override string Name { get; set; } = "内部类型";
        public override string Desc { get; set; } = "参数1-任意，返回字符串；参数1的内部类型名称，如“Int”";
        protected override Expr Do(Expr a, Ctx ctx) => new Expr(TP.Str, a.Tp.ToString());
    }

    class Eval : OneArg
    {
        protected override TP? Need => TP.Str;
        public override string Name { get; set; } = "执行";
        public override string Desc { get; set; } = "参数1-字符串，返回任意；在当前上下文中运行参数1的代码，返回最后一句的值";
        /// <summary>
        /// The code runs in the caller's context, so its assignments and definitions are visible
        /// afterward. The string's Src is passed on, so includes inside it resolve from the file
        /// where the string was written.
        /// </summary>
        protected override Expr Do(Expr a, Ctx ctx) => Interp.Run(a.Str(), ctx, a.Src);
    }

    class Include : OneArg
    {
        protected override TP? Need => TP.Str;
        public override string Name { get; set; } = "包含";
        public override string Desc { get; set; } = "参数1-字符串，返回任意；在当前上下文中运行参数1路径的脚本文件，相对路径从写它的脚本所在目录算起";
        protected override Expr Do(Expr a, Ctx ctx)
        {
            // SourceDir, given the path argument, supplies the directory used as the base.
            // Path.GetFullPath ignores that base when the argument is already absolute.
            var dir = new SourceDir().Run(new() { a }, ctx).Str();
            var path = Path.GetFullPath(a.Str(), dir);
            if (!File.Exists(path)) return Expr.Err(Name + "的文件不存在：" + path);
            return Load(File.ReadAllText(path), ctx, path);
        }
        protected virtual Expr Load(string code, Ctx ctx, string path) => Interp.Run(code, ctx, path);
    }

    class Import : Include
    {
        public override string Name { get; set; } = "引入";
        public override string Desc { get; set; } = "参数1-字符串，返回对象；在新对象中运行参数1路径的脚本文件，返回该对象";
        protected override Expr Load(string code, Ctx ctx, string path)
        {
            // The new object's parent is the standard context, so the loaded script sees the
            // built-ins but not the caller's variables. Its new top-level names end up in the
            // returned object.
            var o = new Obj(Env.StdCtx);
            Interp.Run(code, o, path);
            return new Expr(TP.Obj, o);
        }
    }
}
