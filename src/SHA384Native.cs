/*
 * Computes the SHA-384 digest of a string's UTF-8 bytes and returns it as Base64 text.
 */
using System.Security.Cryptography;
using System.Text;
using Qing.Lang;

namespace Qing.Std;

///<summary>
///sha384计算函数
///</summary>
class SHA384Native:Native{
    public SHA384Native(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "sha384";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，返回字符串；返回字符串的sha384值";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // A missing or non-string first argument returns an error, and no conversion is attempted.
        if (args.Count<1 || args[0].Tp!=TP.Str){
            return Expr.Err("sha384函数需要一个字符串类型的参数");
        }
        // The 48-byte SHA-384 digest is a multiple of three bytes, so it encodes to exactly 64
        // Base64 characters with no padding.
        String sha384=System.Convert.ToBase64String(SHA384.HashData(Encoding.UTF8.GetBytes(args[0].Str())));
        return new Expr(TP.Str,sha384);
    }
}
