/*
 * Generates a fresh RSA key pair and returns both halves as XML strings in a two-element array.
 * The key size comes from an optional integer argument.
 */
using System.Security.Cryptography;
using Qing.Lang;

namespace Qing.Std;

///<summary>
///创建RSA公私钥的函数
///</summary>
class CreateRsaKey:Native{
    public CreateRsaKey(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "生成rsa密钥";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "可选参数1-整数，返回字符串数组；创建随机的RSA密钥，可选参数1为公钥长度，默认为1024";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        int size=1024;
        // A first argument that is not an integer is ignored, and the size stays at 1024 bits.
        // RSA.Create throws on sizes it does not support.
        if(args.Count>0 && args[0].Tp==TP.Int){
            size=args[0].Int();
        }
        using RSA rsa=RSA.Create(size);
        // ToXmlString(false) writes only the public modulus and exponent. ToXmlString(true) also
        // includes the private parameters. The array therefore holds the public key at index 0 and
        // the private key at index 1.
        String publicKey = rsa.ToXmlString(false);
        String privateKey = rsa.ToXmlString(true);
        List<Expr> list=new List<Expr>();
        list.Add(new Expr(TP.Str,publicKey));
        list.Add(new Expr(TP.Str,privateKey));
        return new Expr(TP.Arr,list);
    }
}
