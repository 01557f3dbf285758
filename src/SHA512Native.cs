/*
 * Computes the SHA-512 digest of a string's UTF-8 bytes and returns it as Base64 text.
 */
using System.Security.Cryptography;
using System.Text;
using Qing.Lang;

namespace Qing.Std;

///<summary>
///sha512计算函数
///</summary>
class SHA512Native:Native{
    public SHA512Native(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "sha512";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，返回字符串；返回字符串的sha512值";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // A missing or non-string first argument returns an error, and no conversion is attempted.
        if (args.Count<1 || args[0].Tp!=TP.Str){
            return Expr.Err("sha512函数需要一个字符串类型的参数");
        }
        // The 64-byte SHA-512 digest encodes to 88 Base64 characters, ending with two padding
        // characters.
        String sha512=System.Convert.ToBase64String(SHA512.HashData(Encoding.UTF8.GetBytes(args[0].Str())));
        return new Expr(TP.Str,sha512);
    }
}
