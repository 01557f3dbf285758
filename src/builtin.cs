using Qing.Lang;

namespace Qing.Std
{
    class Print : Native
    {
        public override string Name { get; set; } = "显示";
        public override string Desc { get; set; } = "不定参数-任意，返回空；依次显示各参数的文本，最后换行";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            Console.WriteLine(string.Concat(args.Select(a => a.ToStr())));
            return Expr.NoneExpr;
        }
    }
}
