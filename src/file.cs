/*
 * File built-ins for the interpreter. Each one checks its argument count and types and returns
 * Expr.Err on failure instead of throwing, then makes one System.IO call and wraps the result in
 * an Expr tagged "标准输入". The Exists, read and write built-ins treat a path that neither starts
 * with "/" nor contains ":" as relative and prefix it with the current directory plus "/". With
 * the current directory "/home/u", "data/a.txt" becomes "/home/u/data/a.txt", while "C:\x.txt" and
 * "/tmp/x" stay as they are. A trailing "/" marks a directory in Exists and RenameFile. Only
 * RenameFile turns exceptions into error values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qing.Std;
using Qing.Lang;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Qing.ClassLibs;
using System.Net.NetworkInformation;
using Qing.Std.Extra;
using System.Net.Sockets;

namespace Qing.Std
{
    /// <summary>
    /// Returns a Bool that answers for a directory or a file, depending on whether the path ends
    /// with "/".
    /// </summary>
    class Exists : Native
    {
        public override string Name { get; set; } = "文件是否存在";
        public override string Desc { get; set; } = "参数1-字符串，返回逻辑；判断参数1对应的文件是否存在";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("文件是否存在函数调用参数不足", "标准输入");
            }
            if (args[0].Tp != TP.Str)
            {
                return Expr.Err("文件是否存在函数的参数文件名必须为字符串", "标准输入");
            }
            string path = args[0].Str();
            // The relative-path rule: no leading "/" and no drive or scheme colon means the path
            // is joined to the current directory.
            if (!path.StartsWith("/") && !path.Contains(":"))
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            // A trailing slash selects the directory check, so "logs/" tests for a directory while
            // "logs" tests only for a file. An existing directory written without the slash
            // therefore yields false.
            if(path.EndsWith("/"))
            {
                return new Expr(TP.Bool, Directory.Exists(path), "标准输入");
            }else
            {
                return new Expr(TP.Bool, System.IO.File.Exists(path), "标准输入");
            }
        }
    }
    class ReadBinFile : Native
    {
        public override string Name { get; set; } = "读二进制文件";
        public override string Desc { get; set; } = "参数1-字符串，返回二进制；根据参数1的路径，读取文件的二进制数据";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("读二进制文件函数调用参数不足", "标准输入");
            }
            if (args[0].Tp != TP.Str)
            {
                return Expr.Err("读二进制文件函数的参数文件名必须为字符串", "标准输入");
            }
            string path = args[0].Str();
            if(!path.StartsWith("/")&&!path.Contains(":"))
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            // A missing path, or a path naming a directory, returns an error value before
            // ReadAllBytes is reached.
            if (!System.IO.File.Exists(path))
            {
                return Expr.Err("读取的文件不存在", "标准输入");
            }
            return new Expr(TP.Bin, System.IO.File.ReadAllBytes(path), "标准输入");
        }
    }

    class ReadTextFile : Native
    {
        public override string Name { get; set; } = "读文本文件";
        public override string Desc { get; set; } = "参数1-字符串，返回字符串；根据参数1的路径，读取文件的文本数据";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("读文本文件函数调用参数不足", "标准输入");
            }
            if (args[0].Tp != TP.Str)
            {
                return Expr.Err("读文本文件函数的参数文件名必须为字符串", "标准输入");
            }
            string path = args[0].Str();
            if (!path.StartsWith("/") && !path.Contains(":"))
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            if (!System.IO.File.Exists(path))
            {
                return Expr.Err("读取的文件不存在", "标准输入");
            }
            // ReadAllText detects the encoding from a byte order mark and reads UTF-8 when there
            // is none.
            return new Expr(TP.Str, System.IO.File.ReadAllText(path) , "标准输入");
        }
    }

    class WriteBinFile : Native
    {
        public override string Name { get; set; } = "写二进制文件";
        public override string Desc { get; set; } = "参数1-字符串，参数2-二进制，可选参数3-逻辑，返回逻辑；根据参数1的路径，将参数2的二进制数据写出到文件中，参数3为真时表示追加写入（默认覆盖）";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2)
            {
                return Expr.Err("写二进制文件函数调用参数不足", "标准输入");
            }
            // The data argument is checked before the path, so a call with both arguments wrong
            // reports the data error.
            if (args[1].Tp != TP.Bin)
            {
                return Expr.Err("写二进制文件函数参数错误", "标准输入");
            }
            if(args[0].Tp != TP.Str)
            {
                return Expr.Err("写二进制文件函数的参数文件名必须为字符串", "标准输入");
            }
            string path = args[0].Str();
            if (!path.StartsWith("/") && !path.Contains(":"))
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            if (!System.IO.File.Exists(path))
            {
                // Creates an empty file first when it is missing. The parent directory must
                // already exist, or File.Create throws.
                System.IO.File.Create(path).Close();
            }
            bool append = false;
            // Append mode applies only when a third argument is given and converts to true; with
            // two arguments the file is overwritten.
            if(args.Count>2)
            {
                append = args[2].ToBool();
            }
            // FileMode.Create truncates an existing file to zero length before writing, and
            // FileMode.Append writes after its current end. The using block disposes the writer,
            // which also closes the stream.
            using (var binaryWriter = new BinaryWriter(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write)))
            {
                binaryWriter.Write(args[1].Bin());
            }
            // Success always returns true; failures come back as Expr.Err values or as exceptions,
            // never as false.
            return new Expr(TP.Bool,true, "标准输入");
        }
    }

    class WriteTextFile : Native
    {
        public override string Name { get; set; } = "写文本文件";
        public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，可选参数3-逻辑，返回逻辑；根据参数1的路径，将参数2的字符串写出到文件中，参数3为真时表示追加写入（默认覆盖）";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2)
            {
                return Expr.Err("写文本文件函数调用参数不足", "标准输入");
            }
            if (args[0].Tp != TP.Str)
            {
                return Expr.Err("写文本文件函数的参数文件名必须为字符串", "标准输入");
            }
            // Unlike WriteBinFile, this checks the path argument before the data argument.
            if (args[1].Tp != TP.Str)
            {
                return Expr.Err("写文本文件函数参数错误", "标准输入");
            }
            string path = args[0].Str();
            if (!path.StartsWith("/") && !path.Contains(":"))
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            if (!System.IO.File.Exists(path))
            {
                System.IO.File.Create(path).Close();
            }
            bool append = false;
            if (args.Count > 2)
            {
                append = args[2].ToBool();
            }
            using (var binaryWriter = new BinaryWriter(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write)))
            {
                // Encoding.Default on .NET is UTF-8 without a BOM. The bytes go through
                // BinaryWriter.Write(byte[]), so no length prefix is written.
                binaryWriter.Write(System.Text.Encoding.Default.GetBytes(args[1].Str()));
            }
            // As with binary writes, the only Bool result is true.
            return new Expr(TP.Bool, true, "标准输入");
        }
    }

    /// <summary>
    /// Renames a file or directory in place, keeping it in the same parent directory. Returns true
    /// on success and false when the path does not match an existing entry of the kind its trailing
    /// slash asks for.
    /// </summary>
    class RenameFile : Native
    {
        public override string Name { get; set; } = "文件重命名";
        public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，返回逻辑；将参数1路径对应的文件名改为参数2对应的文件名";

        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2)
            {
                return Expr.Err("文件重命名函数调用参数不足", "标准输入");
            }
            if (args[0].Tp != TP.Str || args[1].Tp != TP.Str)
            {
                return Expr.Err("文件重命名函数的参数文件名必须为字符串", "标准输入");
            }
            // The path is used as given, without the current-directory prefix that the other file
            // built-ins add.
            var path = args[0].Str();
            if(path.EndsWith('/') && Directory.Exists(path))
            {
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Windows goes through the VisualBasic FileSystem.Rename; other platforms
                        // use MoveTo. Both receive the same sibling target path.
                        FileSystem.Rename(path, path + "../" + args[1].Str());
                    }
                    else
                    {
                        DirectoryInfo f = new(path);
                        // For "/data/old/" with new name "new", the target "/data/old/../new"
                        // resolves to the sibling "/data/new".
                        f.MoveTo(path + "../" + args[1].Str());
                    }

                }
                catch (Exception e)
                {
                    // Any failure, such as an existing target or a missing permission, comes back
                    // as an error value carrying the exception message.
                    return Expr.Err(e.Message, "标准输入");
                }
                return new Expr(TP.Bool, true, "标准输入");
            }else if(!path.EndsWith('/') && File.Exists(path))
            {
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // The file target adds "/../" after the file name. For example,
                        // "/data/a.txt" renamed to "b.txt" targets "/data/a.txt/../b.txt", which
                        // resolves to "/data/b.txt".
                        FileSystem.Rename(path, path + "/../" + args[1].Str());
                    }
                    else
                    {
                        FileInfo f = new(path);
                        f.MoveTo(path + "/../" + args[1].Str());
                    }

                }
                catch (Exception e)
                {
                    return Expr.Err(e.Message, "标准输入");
                }
                return new Expr(TP.Bool, true, "标准输入");
            }
            // Reached when the path is neither an existing directory ending in "/" nor an existing
            // file without one. For example, a directory given as "/data/old" without the slash
            // returns false.
            return new Expr(TP.Bool, false, "标准输入");
        }
    }

}
