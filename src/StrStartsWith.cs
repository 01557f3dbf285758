/*
 * Tests whether one string begins with another and returns a boolean value to the script.
 */
using Qing.Lang;

namespace Qing.Std;

///<summary>
///判断一个字符串是否以另一个字符串开头的函数
///</summary>
class StrStartsWith:Native{
    public StrStartsWith(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "起于";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，参数2-字符串，返回逻辑象；判断参数1字符串是否以参数2字符串开头";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // Both arguments must be strings; a missing or wrong-typed argument yields an error value
        // rather than false.
        if(args.Count<2 || args[0].Tp!=TP.Str || args[1].Tp!=TP.Str){
            return Expr.Err("@起于 函数参数错误");
        }
        // String.StartsWith with a string argument compares by the current culture, and an empty
        // prefix always matches. For example, "abc" starting with "ab" is true.
        return new Expr(TP.Bool,args[0].Str().StartsWith(args[1].Str()));
    }
}
