// TEMPORARY: placeholders so the build compiles while this issue is worked on. Delete this file when the issue is done.
namespace Qing.Std
{
    class Parallel : Qing.Lang.Native { public override string Name { get; set; } = "Parallel"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class Lock : Qing.Lang.Native { public override string Name { get; set; } = "Lock"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class Timer : Qing.Lang.Native { public override string Name { get; set; } = "Timer"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class TimerStart : Qing.Lang.Native { public override string Name { get; set; } = "TimerStart"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class TimerStop : Qing.Lang.Native { public override string Name { get; set; } = "TimerStop"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class TimeoutTask : Qing.Lang.Native { public override string Name { get; set; } = "TimeoutTask"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
}
namespace Qing.Proto
{
    class CreateTimer : Qing.Lang.Native { public override string Name { get; set; } = "CreateTimer"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
}
