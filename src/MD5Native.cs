/*
 * Computes the MD5 digest of a string's UTF-8 bytes for scripts. The result is returned as Base64
 * text, not hex.
 */
using System.Security.Cryptography;
using System.Text;
using Qing.Lang;

namespace Qing.Std;

///<summary>
///md5计算函数
///</summary>
class MD5Native:Native{
    public MD5Native(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "md5";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，返回字符串；返回字符串的md5值";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        if (args.Count<1 || args[0].Tp!=TP.Str){
            return Expr.Err("md5函数需要一个字符串类型的参数");
        }
        // The 16-byte MD5 digest encodes to 24 Base64 characters. The string is encoded as UTF-8,
        // so equal text always hashes the same way.
        String md5=System.Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(args[0].Str())));
        return new Expr(TP.Str,md5);
    }
}
