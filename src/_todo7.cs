// TEMPORARY: placeholders so the build compiles while this issue is worked on. Delete this file when the issue is done.
namespace Qing.Std
{
    class LoadDll : Qing.Lang.Native { public override string Name { get; set; } = "LoadDll"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
    class RunCSharpScript : Qing.Lang.Native { public override string Name { get; set; } = "RunCSharpScript"; public override string Desc { get; set; } = ""; public override Qing.Lang.Expr Run(List<Qing.Lang.Expr> args, Qing.Lang.Ctx ctx, Qing.Lang.Obj? obj = null, List<Qing.Lang.Expr>? namedArgs = null) => throw new NotImplementedException(); }
}
namespace Qing.Lang { public class BindAnno : Attribute { public string attr = ""; public bool noSetter; public dynamic GetTargetValue(Obj o, System.Reflection.MemberInfo m) => throw new NotImplementedException(); public void SetTargetValue(Obj o, System.Reflection.MemberInfo m, object? v) => throw new NotImplementedException(); } }
namespace Qing.ClassLibs { class Placeholder { } }
namespace CSScripting { class Placeholder { } }
