/*
 * Computes the SHA-256 digest of a string's UTF-8 bytes and returns it as Base64 text.
 */
using System.Security.Cryptography;
using System.Text;
using Qing.Lang;

namespace Qing.Std;

///<summary>
///sha256计算函数
///</summary>
class SHA256Native:Native{
    public SHA256Native(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "sha256";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，返回字符串；返回字符串的sha256值";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        // A missing or non-string first argument returns an error, and no conversion is attempted.
        if (args.Count<1 || args[0].Tp!=TP.Str){
            return Expr.Err("sha256函数需要一个字符串类型的参数");
        }
        // The 32-byte SHA-256 digest encodes to 44 Base64 characters, ending with one padding
        // character.
        String sha256=System.Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(args[0].Str())));
        return new Expr(TP.Str,sha256);
    }
}
