/*
 * Built-ins that report locations. Pwd returns the process's current directory. SourceDir and
 * SourceFile ignore the value of their first argument and read its Src tag, the origin label every
 * Expr carries. When that tag is missing, empty or the library tag "标准输入", they fall back: to the
 * current directory in SourceDir, and to an empty string in SourceFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qing.Std;
using Qing.Std.Extra;
using Qing.Lang;

namespace Qing.Std
{
    class Pwd : Native
    {
        public override string Name { get; set; } = "当前目录";
        public override string Desc { get; set; } = "无参，返回字符串；获取当前程序运行所处的目录";

        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            return new Expr(Qing.Lang.TP.Str, System.IO.Directory.GetCurrentDirectory(), "标准输入");
        }
    }

    class SourceDir : Native
    {
        public override string Name { get; set; } = "源目录";
        public override string Desc { get; set; } = "参数1-任意类型，返回字符串；获取代码所处的目录";

        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("源目录函数至少需要传入一个任意类型的参数（字面值）", "标准输入");
            }

            // Src is the origin label on the argument Expr. A value built by the standard library
            // carries "标准输入" rather than a file path, so the argument should be a literal written
            // in the script itself.
            var src = args[0].Src;
            // No usable file path in the tag, so the current directory stands in for the code's
            // directory.
            if (src == null || src == "" || src == "标准输入")
            {
                return new Expr(Qing.Lang.TP.Str, System.IO.Directory.GetCurrentDirectory(), "标准输入");
            }

            System.IO.FileInfo f = new(src);
            // DirectoryName takes the parent folder, for example "/home/u/main.qing" gives
            // "/home/u". It is null for a root path, which is then returned as an empty string.
            return new Expr(Qing.Lang.TP.Str, f.DirectoryName ?? "", "标准输入");
        }
    }

    class SourceFile : Native
    {
        public override string Name { get; set; } = "源文件";
        public override string Desc { get; set; } = "参数1-任意类型，返回字符串；获取代码所处的文件";

        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("源文件函数至少需要传入一个任意类型的参数（字面值）", "标准输入");
            }

            var src = args[0].Src;
            if (src == null || src == "" || src == "标准输入")
            {
                // Unlike SourceDir, which falls back to the current directory, this returns an
                // empty string when no file path is recorded.
                return new Expr(TP.Str, "", "标准输入");
            }

            return new Expr(TP.Str, src, "标准输入");
        }
    }

}
