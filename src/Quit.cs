/*
 * Ends the whole process from a script, using an optional integer exit code.
 */
using Qing.Lang;

namespace Qing.Std;

///<summary>
///退出程序的函数
///</summary>
class Quit:Native{
    public Quit(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "退出";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "可选参数1-整数，返回空；退出程序，如果传入参数1，则作为程序的退出码";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // A first argument that is not an integer is ignored, and the exit code is 0.
        // Environment.Exit does not return, so the None value after it is not produced when the
        // process exits.
        if(args.Count>0 && args[0].Tp==TP.Int){
            Environment.Exit(args[0].Int());
        }else{
            Environment.Exit(0);
        }
        return new Expr(TP.None);
    }
}
