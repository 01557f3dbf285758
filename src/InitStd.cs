/*
 * Registers the interpreter's standard library in a context. Each built-in is wrapped in an Expr
 * tagged with the source "标准输入" and bound with PutNow. Names starting with "@" hold callables, and
 * names starting with "#" hold values or objects. The math and date built-ins are not bound
 * directly to the context. They are first stored on a new Obj, and that Obj is then bound under a
 * single "#" name, so scripts reach them through that object. These names exist only after InitStd
 * has been called on the context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Qing.Std;
using Qing.Std.Extra;
using Qing.Lang;

namespace Qing.Std
{
    /// <summary>
    /// Holds the single entry point that fills a context with the standard built-ins; it has no
    /// state of its own.
    /// </summary>
    public class StdInit
    {
        /// <summary>
        /// 标准库初始化
        /// </summary>
        /// <param name="ctx"></param>
        public static void InitStd(Ctx ctx)
        {
            // Standalone functions that belong to no library object: console I/O, process exit,
            // garbage collection, shell commands, value copying and type queries, and loading
            // further code through include, import, a DLL or a C# script.
            ctx.PutNow("@退出", new Expr(new Quit(), "标准输入"));
            ctx.PutNow("@显示", new Expr(new Print(), "标准输入"));
            ctx.PutNow("@获取输入", new Expr(new Ask(), "标准输入"));
            ctx.PutNow("@垃圾回收", new Expr(new CollectGarbage(), "标准输入"));
            ctx.PutNow("@清屏", new Expr(new Clear(), "标准输入"));
            ctx.PutNow("@调用命令", new Expr(new CallCmd(), "标准输入"));
            ctx.PutNow("@关于", new Expr(new About(), "标准输入"));
            ctx.PutNow("@版本", new Expr(new Std.Version(), "标准输入"));
            ctx.PutNow("@删除", new Expr(new Del(), "标准输入"));
            ctx.PutNow("@复制", new Expr(new Copy(), "标准输入"));
            ctx.PutNow("@拷贝", new Expr(new Clone(), "标准输入"));
            ctx.PutNow("@执行", new Expr(new Eval(), "标准输入"));
            ctx.PutNow("@取类型", new Expr(new TypeOf(), "标准输入"));
            ctx.PutNow("@内部类型", new Expr(new RawType(), "标准输入"));
            ctx.PutNow("@包含", new Expr(new Include(), "标准输入"));
            ctx.PutNow("@引入", new Expr(new Import(), "标准输入"));
            ctx.PutNow("@加载动态库", new Expr(new LoadDll(), "标准输入"));
            ctx.PutNow("@运行原生脚本", new Expr(new RunCSharpScript(), "标准输入"));
            
            // Concurrency built-ins. The script names are bound to these classes as written: "@分支"
            // to Parallel and "@并行" to Spawn.
            ctx.PutNow("@分支", new Expr(new Parallel(), "标准输入"));
            ctx.PutNow("@并行", new Expr(new Spawn(), "标准输入"));
            ctx.PutNow("@并行锁", new Expr(new Lock(), "标准输入"));

            //  以上是独立的函数（不属于任何库对象）

            //  目录操作库对象

            ctx.PutNow("@当前目录", new Expr(new Pwd(), "标准输入"));
            // Both take an argument and read the source tag it carries, not its value; see their
            // Run methods in src/dir.cs.
            ctx.PutNow("@源目录", new Expr(new SourceDir(), "标准输入"));
            ctx.PutNow("@源文件", new Expr(new SourceFile(), "标准输入"));

            //  文件库对象

            ctx.PutNow("@文件是否存在", new Expr(new Exists(), "标准输入"));
            // Every file built-in resolves a relative path against the process current directory,
            // which "@切换目录" can change at run time.
            ctx.PutNow("@读二进制文件", new Expr(new ReadBinFile(), "标准输入"));
            ctx.PutNow("@读文本文件", new Expr(new ReadTextFile(), "标准输入"));
            ctx.PutNow("@写二进制文件", new Expr(new WriteBinFile(), "标准输入"));
            ctx.PutNow("@写文本文件", new Expr(new WriteTextFile(), "标准输入"));
            ctx.PutNow("@文件重命名", new Expr(new RenameFile(), "标准输入"));
            ctx.PutNow("@移动文件", new Expr(new MoveFile(), "标准输入"));
            ctx.PutNow("@复制文件", new Expr(new CopyFile(), "标准输入"));

            ctx.PutNow("@删除文件", new Expr(new DeleteFile(), "标准输入"));
            ctx.PutNow("@切换目录", new Expr(new ChangeDir(), "标准输入"));
            ctx.PutNow("@创建目录", new Expr(new CreateDir(), "标准输入"));
            ctx.PutNow("@目录列表", new Expr(new ListDir(), "标准输入"));
            ctx.PutNow("@文件绝对路径", new Expr(new AbsPath(), "标准输入"));

            //  时间&&定时任务库对象

            ctx.PutNow("@计时", new Expr(new Cost(), "标准输入"));
            // This top-level "@系统时间" is Std.Now. It is separate from the "@系统时间" entry that the
            // time object gets further down, which is DateNow, so the two names live in different
            // scopes and do not collide.
            ctx.PutNow("@系统时间", new Expr(new Std.Now(), "标准输入"));
            ctx.PutNow("@休眠", new Expr(new Sleep(), "标准输入"));
            ctx.PutNow("@定时任务", new Expr(new Timer(), "标准输入"));
            ctx.PutNow("@启动定时任务", new Expr(new TimerStart(), "标准输入"));
            ctx.PutNow("@停止定时任务", new Expr(new TimerStop(), "标准输入"));
            ctx.PutNow("@延时任务", new Expr(new TimeoutTask(), "标准输入"));
            ctx.PutNow("@等待任务", new Expr(new WaitTask(), "标准输入"));

            // Unlike the "@定时任务" family above, which comes from Qing.Std, this timer factory comes
            // from the Qing.Proto namespace.
            ctx.PutNow("@创建定时器",new Expr(new Qing.Proto.CreateTimer(),"标准输入"));
            //  字符串库对象

            //  基操
            ctx.PutNow("@取长度", new Expr(new Std.Length(), "标准输入"));
            // Generic sequence operations exposed as plain functions, taking the target as an
            // argument rather than as a method receiver.
            ctx.PutNow("@追加", new Expr(new Std.Append(), "标准输入"));
            ctx.PutNow("@插入", new Expr(new Std.Insert(), "标准输入"));
            ctx.PutNow("@取出", new Expr(new Std.Take(), "标准输入"));
            ctx.PutNow("@切片", new Expr(new Std.TakeSub(), "标准输入"));
            ctx.PutNow("@替换", new Expr(new Std.Replace(), "标准输入"));
            ctx.PutNow("@查找", new Expr(new Std.Find(), "标准输入"));
            ctx.PutNow("@分割", new Expr(new Std.Split(), "标准输入"));
            ctx.PutNow("@裁切", new Expr(new Std.Trim(), "标准输入"));
            ctx.PutNow("@范围", new Expr(new Std.Range(), "标准输入"));
            //  进阶
            ctx.PutNow("@创建缓冲字符串", new Expr(new Qing.Proto.StrBuilder(),"标准输入"));
            ctx.PutNow("@起于", new Expr(new Std.StrStartsWith(),"标准输入"));
            ctx.PutNow("@止于", new Expr(new Std.StrEndsWith(),"标准输入"));

            //  数据库对象

            ctx.PutNow("@创建哈希表", new Expr(new Proto.CreateHashMapObj(), "标准输入"));
            // Both collection factories are exposed as top-level functions, not as members of a
            // library object.
            ctx.PutNow("@创建哈希集", new Expr(new Proto.CreateHashSetObj(), "标准输入"));

            //  类型相关库对象

            ctx.PutNow("@转换", new Expr(new Std.Cast(), "标准输入"));
            // Conversion and serialization helpers; "@转Json" and "@解析Json" are the two directions
            // of the same JSON mapping.
            ctx.PutNow("@保留小数", new Expr(new Std.DecimalRound(), "标准输入"));
            ctx.PutNow("@解码字符串", new Expr(new Std.DecodeStr(), "标准输入"));
            ctx.PutNow("@编码字符串", new Expr(new Std.EncodeStr(), "标准输入"));
            ctx.PutNow("@转Json", new Expr(new Std.ToJson(), "标准输入"));
            ctx.PutNow("@解析Json", new Expr(new Std.ParseJson(), "标准输入"));

            //  数学库对象
            var mathObj = new Expr(TP.Obj, new Obj(), "标准输入");
            // Math functions are put into mathObj's own Obj, reached through Obj(), not into ctx.
            // A script therefore reaches them only through "#数学库" once that name is bound below.
            mathObj.Obj().PutNow("@绝对值", new Expr(new MathAbs(), "标准输入"));
            mathObj.Obj().PutNow("@最大值", new Expr(new MathMax(), "标准输入"));
            mathObj.Obj().PutNow("@最小值", new Expr(new MathMin(), "标准输入"));
            mathObj.Obj().PutNow("@向下取整", new Expr(new MathFloor(), "标准输入"));
            mathObj.Obj().PutNow("@向上取整", new Expr(new MathCeil(), "标准输入"));
            mathObj.Obj().PutNow("@四舍五入", new Expr(new MathRound(), "标准输入"));
            mathObj.Obj().PutNow("@乘方", new Expr(new MathPow(), "标准输入"));
            mathObj.Obj().PutNow("@平方根", new Expr(new MathSqrt(), "标准输入"));
            mathObj.Obj().PutNow("@随机数", new Expr(new MathRandom(), "标准输入"));
            mathObj.Obj().PutNow("@随机数种子", new Expr(new MathRandomSeed(), "标准输入"));
            // PI is Math.PI as a decimal, which keeps 14 fractional digits (3.14159265358979).
            mathObj.Obj().PutNow("#PI", new Expr(TP.Float, (decimal)Math.PI, "标准输入"));
            // The trigonometric entries keep lowercase Latin names, while the other math entries
            // use Chinese names.
            mathObj.Obj().PutNow("@tan", new Expr(new MathTan(), "标准输入"));
            mathObj.Obj().PutNow("@sin", new Expr(new MathSin(), "标准输入"));
            mathObj.Obj().PutNow("@cos", new Expr(new MathCos(), "标准输入"));
            mathObj.Obj().PutNow("@atan", new Expr(new MathAtan(), "标准输入"));
            mathObj.Obj().PutNow("@asin", new Expr(new MathAsin(), "标准输入"));
            mathObj.Obj().PutNow("@acos", new Expr(new MathAcos(), "标准输入"));
            // The object is bound only after all its members are in place, so the bound value
            // already carries every math entry.
            ctx.PutNow("#数学库", mathObj);

            //  时间库
            var timeObj = new Expr(TP.Obj, new Obj(), "标准输入");
            // Date built-ins follow the same pattern as the math object: getters ("@取…") and
            // setters ("@设…") live on timeObj and are reachable only through "#时间库".
            timeObj.Obj().PutNow("@系统时间", new Expr(new DateNow(), "标准输入"));
            timeObj.Obj().PutNow("@格式化", new Expr(new DateFormat(), "标准输入"));
            timeObj.Obj().PutNow("@创建", new Expr(new DateCreate(), "标准输入"));
            timeObj.Obj().PutNow("@时间戳", new Expr(new DateStamp(), "标准输入"));
            timeObj.Obj().PutNow("@毫秒数", new Expr(new DateMill(), "标准输入"));
            timeObj.Obj().PutNow("@取年份", new Expr(new DateGetYear(), "标准输入"));
            timeObj.Obj().PutNow("@取月份", new Expr(new DateGetMonth(), "标准输入"));
            timeObj.Obj().PutNow("@取日期", new Expr(new DateGetDay(), "标准输入"));
            timeObj.Obj().PutNow("@取周几", new Expr(new DateGetDayOfWeek(), "标准输入"));
            timeObj.Obj().PutNow("@取年内日数", new Expr(new DateGetDayOfYear(), "标准输入"));
            timeObj.Obj().PutNow("@取小时", new Expr(new DateGetHours(), "标准输入"));
            timeObj.Obj().PutNow("@取分钟", new Expr(new DateGetMinutes(), "标准输入"));
            timeObj.Obj().PutNow("@取秒数", new Expr(new DateGetSecond(), "标准输入"));
            timeObj.Obj().PutNow("@取毫秒", new Expr(new DateGetMill(), "标准输入"));
            timeObj.Obj().PutNow("@取时钟", new Expr(new DateGetTicks(), "标准输入"));
            timeObj.Obj().PutNow("@设年份", new Expr(new DateSetYear(), "标准输入"));
            timeObj.Obj().PutNow("@设月份", new Expr(new DateSetMonth(), "标准输入"));
            timeObj.Obj().PutNow("@设日期", new Expr(new DateSetDay(), "标准输入"));
            timeObj.Obj().PutNow("@设小时", new Expr(new DateSetHours(), "标准输入"));
            timeObj.Obj().PutNow("@设分钟", new Expr(new DateSetMinutes(), "标准输入"));
            timeObj.Obj().PutNow("@设秒数", new Expr(new DateSetSecond(), "标准输入"));
            timeObj.Obj().PutNow("@设毫秒", new Expr(new DateSetMill(), "标准输入"));
            // Binds the completed time object; from here on scripts can reach every date getter
            // and setter listed above.
            ctx.PutNow("#时间库", timeObj);

            //  网络请求相关

            ctx.PutNow("@创建套接字", new Expr(new CreatePort(), "标准输入"));
            // Socket creation and HTTP requests are standalone functions, not members of a library
            // object.
            ctx.PutNow("@http请求", new Expr(new HttpRequest(), "标准输入"));

            //  加密解密

            ctx.PutNow("@md5", new Expr(new MD5Native(), "标准输入"));
            ctx.PutNow("@sha1", new Expr(new SHA1Native(), "标准输入"));
            ctx.PutNow("@sha256", new Expr(new SHA256Native(), "标准输入"));
            ctx.PutNow("@sha384", new Expr(new SHA384Native(), "标准输入"));
            ctx.PutNow("@sha512", new Expr(new SHA512Native(), "标准输入"));
            // Symmetric and asymmetric ciphers come in key-generation, encrypt and decrypt
            // triples. The key from a "@生成…密钥" call is meant for the encrypt and decrypt pair of
            // the same algorithm.
            ctx.PutNow("@生成aes密钥", new Expr(new CreateAesKey(), "标准输入"));
            ctx.PutNow("@aes加密", new Expr(new AesEncrypt(), "标准输入"));
            ctx.PutNow("@aes解密", new Expr(new AesDecrypt(), "标准输入"));
            ctx.PutNow("@生成des密钥", new Expr(new CreateDesKey(), "标准输入"));
            ctx.PutNow("@des加密", new Expr(new DesEncrypt(), "标准输入"));
            ctx.PutNow("@des解密", new Expr(new DesDecrypt(), "标准输入"));
            ctx.PutNow("@生成rsa密钥", new Expr(new CreateRsaKey(), "标准输入"));
            ctx.PutNow("@rsa加密", new Expr(new RsaEncrypt(), "标准输入"));
            ctx.PutNow("@rsa解密", new Expr(new RsaDecrypt(), "标准输入"));           
        }
    }
}
