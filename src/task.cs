/*
 * Gives scripts concurrency. 并行 and 分支 start script functions on separate tasks through Spawn.Go,
 * 等待任务 blocks for a task's result, 并行锁 runs calls under one process-wide monitor, and 延时任务 runs a
 * function after a delay. Timers pair TimerObj, which starts a background thread each time it is
 * switched on, with natives that create it and switch it on or off, either as object members or as
 * plain functions. Called functions receive the caller's ctx, which is then used from several
 * threads. Bad arguments are returned as Expr.Err values.
 */
using Qing.Lang;

namespace Qing.Std
{
    class Spawn : Native
    {
        public override string Name { get; set; } = "并行";
        public override string Desc { get; set; } = "参数1-函数，不定参数-任意，返回任务；在另一线程上以其余参数调用参数1函数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp is not (TP.Func or TP.Native)) return Expr.Err("并行函数的参数1必须为函数");
            // The remaining arguments are passed to the function; the task starts at once, and its
            // result is kept until 等待任务 reads it.
            return new Expr(TP.Task, Go(() => Interp.Call(args[0], args.Skip(1).ToList(), ctx)));
        }

        //各自的线程：线程池在阻塞的调用多时迟迟才开始新任务
        internal static Task<Expr> Go(Func<Expr> f) => Task.Factory.StartNew(f, TaskCreationOptions.LongRunning);
    }

    class WaitTask : Native
    {
        public override string Name { get; set; } = "等待任务";
        public override string Desc { get; set; } = "参数1-任务，返回任意；等待任务结束并返回其结果";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp != TP.Task) return Expr.Err("等待任务函数的参数必须为任务");
            // Result blocks until the task finishes; an exception from the called function arrives
            // wrapped in AggregateException, and its inner message becomes the error value. Tasks
            // from 延时任务 are Task<Expr> as well, so the cast holds for them too.
            try { return ((Task<Expr>)args[0].Val!).Result; }
            catch (AggregateException e) { return Expr.Err(e.InnerException!.Message); }
        }
    }

    class Parallel : Native
    {
        public override string Name { get; set; } = "分支";
        public override string Desc { get; set; } = "不定参数-函数，返回数组；同时调用各函数，等待全部结束，按参数顺序返回其结果";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Any(a => a.Tp is not (TP.Func or TP.Native))) return Expr.Err("分支函数的参数必须为函数");
            // All tasks are started before any waiting begins, and each function is called with no
            // arguments.
            var ts = args.Select(f => Spawn.Go(() => Interp.Call(f, new(), ctx))).ToArray();
            // WaitAll returns only after every task has finished, even when one fails; only the
            // first failure's message is reported.
            try { Task.WaitAll(ts); }
            catch (AggregateException e) { return Expr.Err(e.InnerException!.Message); }
            // Results follow argument order, not the order in which the tasks finished.
            return new Expr(TP.Arr, ts.Select(t => t.Result).ToList());
        }
    }

    class Lock : Native
    {
        /// <summary>
        /// Static, so all 并行锁 calls in the process exclude one another whatever function they run;
        /// the monitor is reentrant, so a locked function may itself call 并行锁 on the same thread.
        /// </summary>
        static readonly object Gate = new();
        public override string Name { get; set; } = "并行锁";
        public override string Desc { get; set; } = "参数1-函数，不定参数-任意，返回任意；持有各并行锁调用共用的锁，以其余参数调用参数1函数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp is not (TP.Func or TP.Native)) return Expr.Err("并行锁函数的参数1必须为函数");
            lock (Gate) return Interp.Call(args[0], args.Skip(1).ToList(), ctx);
        }
    }

    class TimeoutTask : Native
    {
        public override string Name { get; set; } = "延时任务";
        public override string Desc { get; set; } = "参数1-函数，参数2-整数，返回任务；等待参数2毫秒后调用参数1函数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2 || args[0].Tp is not (TP.Func or TP.Native)) return Expr.Err("延时任务函数的参数1必须为函数");
            // A delay of zero is allowed; negative values are rejected before Task.Delay sees
            // them.
            if (args[1].Tp != TP.Int || args[1].Int() < 0) return Expr.Err("延时任务函数的参数2必须为非负整数");
            // The function is called with no arguments once the delay ends; the returned
            // continuation is the task that 等待任务 waits on.
            return new Expr(TP.Task, Task.Delay(args[1].Int()).ContinueWith(_ => Interp.Call(args[0], new(), ctx)));
        }
    }

    //定时器对象：启动后每隔Ms毫秒在后台线程调用F，停止后不再调用
    class TimerObj : Obj
    {
        /// <summary>
        /// F is called with no arguments every Ms milliseconds, using context C.
        /// </summary>
        readonly Expr F; readonly int Ms; readonly Ctx C;
        /// <summary>
        /// Set while a timer thread should run, and cleared by stop or after a failed call; each
        /// start makes a new source, so a stopped timer can start again.
        /// </summary>
        CancellationTokenSource? cts;
        public TimerObj(Expr f, int ms, Ctx c)
        {
            (F, Ms, C) = (f, ms, c);
            // The members are registered in the constructor, so a new timer can be started through
            // @启动 right away.
            PutNow("@启动", new Expr(new TimerStart(), "标准输入"));
            PutNow("@停止", new Expr(new TimerStop(), "标准输入"));
        }

        public void Switch(bool on)
        {
            // The timer thread holds this same lock during each call, so stopping waits for a
            // running call to finish, and no call starts after stop returns.
            lock (this)
            {
                if (!on) { cts?.Cancel(); cts = null; return; }
                // Starting a timer that is already running changes nothing.
                if (cts != null) return;
                var t = (cts = new()).Token;
                new Thread(() =>
                {
                    // WaitOne returns true as soon as the token is cancelled, which ends the loop;
                    // otherwise it times out after Ms milliseconds. The wait begins after the
                    // previous call releases the lock, so a slow call pushes later calls back.
                    while (!t.WaitHandle.WaitOne(Ms))
                        lock (this)
                        {
                            // Stop may have run between waking and taking the lock, so
                            // cancellation is checked again here.
                            if (t.IsCancellationRequested) return;
                            // An exception from the function is written to standard error and ends
                            // this thread; clearing cts lets a later start launch a new thread.
                            try { Interp.Call(F, new(), C); }
                            catch (Exception e) { Console.Error.WriteLine("错误：" + e.Message); cts = null; return; }
                        }
                }) { IsBackground = true }.Start();
            }
        }
    }

    abstract class MakeTimer : Native
    {
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Name comes from the subclass, so error messages read 定时任务 or 创建定时器.
            if (args.Count < 2 || args[0].Tp is not (TP.Func or TP.Native)) return Expr.Err(Name + "函数的参数1必须为函数");
            if (args[1].Tp != TP.Int || args[1].Int() <= 0) return Expr.Err(Name + "函数的参数2必须为正整数");
            // The timer is created stopped; nothing runs until it is started.
            return new Expr(TP.Obj, new TimerObj(args[0], args[1].Int(), ctx));
        }
    }

    class Timer : MakeTimer
    {
        public override string Name { get; set; } = "定时任务";
        public override string Desc { get; set; } = "参数1-函数，参数2-整数，返回定时器；启动后每隔参数2毫秒在后台线程调用参数1函数，直到停止";
    }

    //作为定时器成员@启动/@停止调用时由obj得到定时器，否则由参数1
    abstract class TimerSwitch(bool on) : Native
    {
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Called as a member, obj is the timer; called as 启动定时任务 or 停止定时任务, the first argument
            // must hold one.
            var t = obj as TimerObj ?? (args.Count > 0 ? args[0].Val as TimerObj : null);
            if (t == null) return Expr.Err(Name + "函数的参数必须为定时器");
            t.Switch(on);
            return Expr.NoneExpr;
        }
    }

    class TimerStart() : TimerSwitch(true)
    {
        public override string Name { get; set; } = "启动定时任务";
        public override string Desc { get; set; } = "参数1-定时器，返回空；启动定时器，已启动则不变";
    }

    class TimerStop() : TimerSwitch(false)
    {
        public override string Name { get; set; } = "停止定时任务";
        public override string Desc { get; set; } = "参数1-定时器，返回空；停止定时器，正在进行的调用结束后不再调用";
    }
}

namespace Qing.Proto
{
    /// <summary>
    /// Same checks and same result as 定时任务, under another name.
    /// </summary>
    class CreateTimer : Qing.Std.MakeTimer
    {
        public override string Name { get; set; } = "创建定时器";
        public override string Desc { get; set; } = "参数1-函数，参数2-整数，返回定时器；定时器的@启动()起每隔参数2毫秒在后台线程调用参数1函数，@停止()止";
    }
}
