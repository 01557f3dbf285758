/*
 * Creates a socket object for scripts and wraps a new PortObj in an object value. The PortObj is
 * bound to the current context, and an address string is passed in when one is given.
 */
using Qing.Lang;
using Qing.Proto;

namespace Qing.Std;

///<summary>
///创建套接字函数
///</summary>
class CreatePort:Native{
    public CreatePort(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "创建套接字";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，返回套接字；根据参数1的套接字地址，创建套接字";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // With no arguments, the PortObj is built from the context alone. A string first argument
        // is used as the address. Any other first-argument type returns an error, and later
        // arguments are ignored.
        if(args.Count==0){
            return new Expr(TP.Obj,new PortObj(ctx));
        }else if(args[0].Tp==TP.Str){
            return new Expr(TP.Obj,new PortObj(args[0].Str(),ctx));
        }else{
            return Expr.Err("创建套接字函数参数错误");
        }
    }
}
