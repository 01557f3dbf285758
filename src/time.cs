using Qing.Lang;

namespace Qing.Std
{
    class Sleep : Native
    {
        public override string Name { get; set; } = "休眠";
        public override string Desc { get; set; } = "参数1-整数，返回空；等待参数1毫秒";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp != TP.Int) return Expr.Err("休眠函数的参数必须为整数");
            Thread.Sleep(args[0].Int());
            return Expr.NoneExpr;
        }
    }
}
