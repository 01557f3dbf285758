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
            return new Expr(TP.Task, Task.Run(() => Interp.Call(args[0], args.Skip(1).ToList(), ctx)));
        }
    }

    class WaitTask : Native
    {
        public override string Name { get; set; } = "等待任务";
        public override string Desc { get; set; } = "参数1-任务，返回任意；等待任务结束并返回其结果";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp != TP.Task) return Expr.Err("等待任务函数的参数必须为任务");
            try { return ((Task<Expr>)args[0].Val!).Result; }
            catch (AggregateException e) { return Expr.Err(e.InnerException!.Message); }
        }
    }
}
