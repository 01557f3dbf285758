/*
 * Generates a random AES key for scripts and returns it Base64-encoded. If asked, it also returns
 * a random initialization block alongside the key. The key length can be changed through the named
 * argument #密钥长度 before the key is generated.
 */
using Qing.Lang;
using Qing.Util;
using System.Security.Cryptography;

namespace Qing.Std;

///<summary>
///创建AES密钥的函数
///</summary>
class CreateAesKey:Native{
    public CreateAesKey(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "生成aes密钥";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "可选参数1-逻辑(是否生成初始块)，命名参数-#密钥长度-265，返回字符串或字符串数组；创建随机的AES密钥";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        using var aes = Aes.Create();
        if(namedArgs!=null){
            // Every matching named argument sets KeySize, so when the name repeats, the last
            // integer wins. A size that Aes does not support makes the KeySize setter throw.
            foreach(var narg in namedArgs){
                if(narg.List[0].Str()=="#密钥长度" && narg.List[1].Tp == TP.Int){
                    aes.KeySize = narg.List[1].Int();
                }
            }
        }
        // The key is generated only after KeySize is final, so its length follows the requested
        // size. For example, 128 bits gives 16 bytes, which encode to 24 Base64 characters.
        aes.GenerateKey();
        String keyStr = System.Convert.ToBase64String(aes.Key);
        // When the first argument is truthy, the result is a two-element array of key and IV. The
        // AES IV is always 16 bytes, which gives 24 Base64 characters.
        if(args.Count>0 && args[0].ToBool()){
            aes.GenerateIV();
            String ivStr = System.Convert.ToBase64String(aes.IV);
            List<Expr> list=new List<Expr>();
            list.Add(new Expr(TP.Str,keyStr));
            list.Add(new Expr(TP.Str,ivStr));
            return new Expr(TP.Arr,list);
        }
        return new Expr(TP.Str,keyStr);
    }
}
