/*
 * Implements the file-system natives: move, copy and delete entries, change and create
 * directories, list a directory, and resolve an absolute path. Across these functions a trailing
 * '/' marks a path as a directory and its absence marks a file. The branches test both the slash
 * and the real kind of the entry, and a path whose slash and kind disagree falls through to false.
 * DeleteFile, ListDir and AbsPath resolve relative paths by prefixing
 * Directory.GetCurrentDirectory(), so ChangeDir affects how later calls read relative arguments.
 * Exceptions from moves, copies and deletes are caught and returned as error values holding the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Qing.Lang;

namespace Qing.Std
{
    //移动文件，函数 参数1-字符串，参数2-字符串，返回逻辑；将参数1路径对应的文件移动到参数2对应的路径
    internal class MoveFile : Native
    {
        public override string Name { get; set; } = "移动文件";
        public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，返回逻辑；将参数1路径对应的文件移动到参数2对应的路径";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            // Both arguments must be present and be strings before any file-system access happens.
            if (args.Count< 2)
            {
                return Expr.Err("移动文件函数调用参数不足");
            }
            else if (args[0].Tp != TP.Str || args[1].Tp != TP.Str)
            {
                return Expr.Err("移动文件函数的参数文件名必须为字符串");
            }
            string path = args[0].Str();
            string dest = args[1].Str();
            // The source must exist as a file or a directory. A missing source is an error,
            // whereas a kind mismatch further down returns false.
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return Expr.Err("源文件不存在");
            }
            // A directory is moved only when its path ends with '/'. For example, an existing
            // directory given as "data" passes the existence check above but matches neither
            // branch, so the call returns false.
            if (path.EndsWith('/')&&Directory.Exists(path))
            {
                //移动目录
                try
                {
                    var dir = new DirectoryInfo(path);
                    // DirectoryInfo.MoveTo moves the whole tree. Failures such as an existing
                    // destination reach the catch and are returned as an error.
                    dir.MoveTo(dest);
                }catch (Exception ex)
                {
                    return Expr.Err(ex.Message);
                }
                return new Expr(TP.Bool, true);
            }
            else if (!path.EndsWith('/') && File.Exists(path))
            {
                //移动文件
                try
                {
                    var file = new FileInfo(path);
                    // FileInfo.MoveTo(dest) does not replace an existing file, so such a
                    // destination ends in the catch as an error.
                    file.MoveTo(dest); 
                }catch (Exception ex)
                {
                    return Expr.Err(ex.Message);
                }
                return new Expr(TP.Bool, true);
            }
            //如果真的存在文件就但凡没滚到上边去说明是某种类型的意料之外的错误
            return new Expr(TP.Bool, false);
        }
    }

    /// <summary>
    /// Copies a file, or a whole directory tree when both paths end with '/'. An optional third
    /// argument, read with ToBool, allows existing destination files to be overwritten.
    /// </summary>
    internal class CopyFile : Native
    {
        public override string Name { get; set; } = "复制文件";
        public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，返回逻辑；将参数1路径对应的文件复制到参数2对应的路径";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2)
            {
                return Expr.Err("移动文件函数调用参数不足");
            }
            else if (args[0].Tp != TP.Str || args[1].Tp != TP.Str)
            {
                return Expr.Err("移动文件函数的参数文件名必须为字符串");
            }
            string path = args[0].Str();
            string dest = args[1].Str();
            bool overwrite = false;
            if (args.Count>2)
            {
                overwrite = args[2].ToBool();
            }
            // A directory copy needs the trailing slash on both source and destination, and a file
            // copy needs it on neither. Any mix of the two, or a source that does not exist,
            // returns false rather than an error.
            if (path.EndsWith('/') && dest.EndsWith('/') && Directory.Exists(path))
            {
                //复制目录
                return CopyFolder(path, dest, overwrite);
            }
            else if (!path.EndsWith('/') && !dest.EndsWith('/') && File.Exists(path))
            {
                //复制文件
                try
                {
                    // When overwrite is false, an existing destination file makes File.Copy throw,
                    // and that is reported as an error.
                    File.Copy(path, dest, overwrite);
                }
                catch (Exception ex)
                {
                    return Expr.Err(ex.Message);
                }
                return new Expr(TP.Bool, true);
            }
            //如果真的存在文件就但凡没滚到上边去说明是某种类型的意料之外的错误
            return new Expr(TP.Bool, false);
        }
        //复制文件夹
        public static Expr CopyFolder(string sourceFolder, string destFolder, bool rewrite)
        {
            try
            {
                if (!Directory.Exists(destFolder))
                {
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(destFolder);
                }
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (var file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    File.Copy(file, dest, rewrite);
                }
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (var folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    // A failure inside the subfolder is passed on to the caller.
                    Expr sub = CopyFolder(folder, dest, rewrite);
                    if (sub.Tp == TP.Err) return sub;
                }
                return new Expr(TP.Bool, true);
            }
            catch (Exception ex)
            {
                return Expr.Err(ex.Message);
            }
        }
    }

    //删除文件，函数 参数1-字符串，返回逻辑；删除参数1路径对应的文件，删除成功返回真，否则返回假
    internal class DeleteFile : Native
    {
        public override string Name { get; set; } = "删除文件";
        public override string Desc { get; set; } = "参数1-字符串，返回逻辑；删除参数1路径对应的文件，删除成功返回真，否则返回假";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("删除文件函数调用参数不足");
            }
            else if (args[0].Tp != TP.Str)
            {
                return Expr.Err("删除文件函数的参数文件名必须为字符串");
            }
            string path = args[0].Str();
            // A path that does not start with '/' and contains no ':' (no drive letter) is treated
            // as relative and gets the current directory prefixed. The resolved path is used for
            // the existence and kind checks below.
            if ( !(args[0].Str().StartsWith('/') || args[0].Str().Contains(':')) )
            {
                path = Directory.GetCurrentDirectory() + "/" + args[0].Str();
            }
            if (path.EndsWith('/') && Directory.Exists(path))
            {
                //删除目录
                try
                {
                    var dir = new DirectoryInfo(args[0].Str());
                    // Delete(true) removes the directory together with everything inside it.
                    dir.Delete(true);
                }catch (Exception ex)
                {
                    return Expr.Err(ex.Message);
                }
                return new Expr(TP.Bool, true);
            }else if (!path.EndsWith('/') && File.Exists(path))
            {
                //删除文件
                try
                {
                    var file = new FileInfo(args[0].Str());
                    file.Delete();
                }catch (Exception ex)
                {
                    return Expr.Err(ex.Message);
                }
                return new Expr(TP.Bool, true);
            }
            //如果真的存在文件就但凡没滚到上边去说明是某种类型的意料之外的错误
            return new Expr(TP.Bool, false);
        }
    }

    /// <summary>
    /// Changes the process-wide current directory. DeleteFile, ListDir and AbsPath read that
    /// directory on each call when they resolve relative paths.
    /// </summary>
    internal class ChangeDir : Native
    {
        public override string Name { get; set; } = "切换目录";
        public override string Desc { get; set; } = "参数1-字符串，返回逻辑；将当前程序运行所处的目录改为参数1对应的路径";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("切换目录函数调用参数不足");
            }else if (args[0].Tp != TP.Str)
            {
                return Expr.Err("切换目录函数的参数路径必须为字符串");
            }
            string p = args[0].Str();
            // The path must end with '/', which keeps the directory convention used across this
            // file. A path without the slash is an error, while a well-formed path to a missing
            // directory returns false.
            if (!p.EndsWith('/'))
            {
                return Expr.Err("切换目录函数的参数必须是合法的目录路径");
            }
            if(Directory.Exists(p))
            {
                Directory.SetCurrentDirectory(p);
                return new Expr(TP.Bool, true);
            }
            else
            {
                return new Expr(TP.Bool, false);
            }
        }
    }

    /// <summary>
    /// Creates a directory. It returns false when the directory already exists and true after
    /// creating it.
    /// </summary>
    internal class CreateDir : Native
    {
        public override string Name { get; set; } = "创建目录";
        public override string Desc { get; set; } = "参数1-字符串，返回逻辑；根据参数1对应的路径，创建新的目录";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("创建目录函数调用参数不足");
            }
            else if (args[0].Tp != TP.Str)
            {
                return Expr.Err("创建目录函数的参数路径必须为字符串");
            }
            string p = args[0].Str();
            if (!p.EndsWith('/'))
            {
                return Expr.Err("创建目录函数的参数必须是合法的目录路径");
            }
            if (Directory.Exists(p)) 
            {
                return new Expr(TP.Bool, false);
            }
            else
            {
                // Directory.CreateDirectory creates intermediate directories as well, so "a/b/c/"
                // works when only "a" exists.
                Directory.CreateDirectory(p);
                return new Expr(TP.Bool, true);
            }
        }
    }

    /// <summary>
    /// Lists the entries of a directory, files first and then subdirectories. Each subdirectory
    /// gets a trailing '/', so the results follow the same directory convention as the other
    /// functions and can be passed back to them.
    /// </summary>
    internal class ListDir : Native
    {
        /// <summary>
        /// Returns the text after the last separator of the current platform. For example, on Linux
        /// "/a/b/c.txt" gives "c.txt". On Windows, both '\\' and '/' are split.
        /// </summary>
        public static string TakeLastName(string path)
        {
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                //Windows系统目录斜杠用\
                string[] dirs = path.Split('\\', '/');
                return dirs[dirs.Length - 1];
            }
            else
            {
                //Linux系统目录斜杠用/
                string[] dirs = path.Split('/');
                return dirs[dirs.Length - 1];
            }
        }
        public override string Name { get; set; } = "目录列表";
        public override string Desc { get; set; } = "参数1-字符串，可选参数2-逻辑，返回字符串数组；根据参数1对应的路径找到目录，返回目录下所有的文件名，如果参数2为真则返回的是绝对路径";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            // Without a string first argument the path stays empty, which fails the existence
            // check and returns an error.
            string path = "";
            if (args.Count > 0 && args[0].Tp == TP.Str)
            {
                path = args[0].Str();
                // Relative paths are resolved the same way as in DeleteFile. For example, with
                // current directory /home/u, "docs" becomes "/home/u/docs".
                if (!(args[0].Str().StartsWith('/') || args[0].Str().Contains(':')))
                {
                    path = Directory.GetCurrentDirectory() + "/" + args[0].Str();
                }
            }
            if (!Directory.Exists(path))
            {
                return Expr.Err("目录列表函数的参数目录路径不存在");
            }
            string[] files = Directory.GetFiles(path);
            string[] dirs = Directory.GetDirectories(path);
            List<Expr> names = new List<Expr>();
            // A truthy second argument keeps the paths as GetFiles and GetDirectories return them,
            // which begin with the resolved path, e.g. "/home/u/docs/a.txt". Otherwise
            // TakeLastName keeps only the last name, "a.txt".
            if(args.Count > 1 && args[1].ToBool())
            {
                foreach (string file in files)
                {
                    names.Add(new Expr(TP.Str, file));
                }
                foreach (string dir in dirs)
                {
                    names.Add(new Expr(TP.Str, dir + "/"));
                }
            }
            else
            {
                foreach (string file in files)
                {
                    names.Add(new Expr(TP.Str, TakeLastName(file)));
                }
                foreach (string dir in dirs)
                {
                    names.Add(new Expr(TP.Str, TakeLastName(dir) + "/"));
                }
            }
            return new Expr(TP.Arr, names);
        }
    }

    /// <summary>
    /// Returns the absolute, normalized form of a path.
    /// </summary>
    internal class AbsPath : Native
    {
        public override string Name { get; set; } = "文件绝对路径";
        public override string Desc { get; set; } = "参数1-字符串，返回字符串；返回参数1对应的绝对路径";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1)
            {
                return Expr.Err("文件绝对路径函数调用参数不足");
            }
            if (args[0].Tp != TP.Str)
            {
                return Expr.Err("文件绝对路径函数的参数路径必须为字符串");
            }
            string path = args[0].Str();
            // Relative paths get the current directory prefixed, and then Path.GetFullPath
            // resolves "." and ".." segments. On Linux with current directory /w, "a/../b.txt"
            // gives "/w/b.txt".
            if (!(path.StartsWith("/") || path.Contains(":"))) 
            {
                path = Directory.GetCurrentDirectory() + "/" + path;
            }
            return new Expr(TP.Str, Path.GetFullPath(path));
        }
    }

}
