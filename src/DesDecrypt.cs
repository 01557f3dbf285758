/*
 * Exposes DES decryption as the native function des解密. Run checks that the data and key are
 * strings, chooses an initialization block, and returns the text produced by
 * SecurityUtil.DesDecrypt.
 */
using System.Security.Cryptography;
using Qing.Lang;
using Qing.Util;

namespace Qing.Std;

///<summary>
///DES解密函数
///</summary>
class DesDecrypt:Native{
    public DesDecrypt(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "des解密";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } ="参数1-字符串(加密后数据)，参数2-字符串(密钥)，可选参数3-字符串(初始块)，返回字符串；使用DES算法解密数据";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        if(args.Count<2){
            return Expr.Err("ase加密函数的参数不足");
        }
        if(args[0].Tp!=TP.Str || args[1].Tp!=TP.Str){
            return Expr.Err("ase加密函数的参数类型错误");
        }
        String data=args[0].Str();
        String secretKey = args[1].Str();
        String iv=SecurityUtil.DEFAULT_DES_IV;
        // Only a string third argument overrides SecurityUtil.DEFAULT_DES_IV; any other value
        // keeps the default. The block must equal the one used by des加密 for the data to decode.
        if(args.Count>2 && args[2].Tp==TP.Str){
            iv=args[2].Str();
        }
        // Whatever SecurityUtil.DesDecrypt returns is wrapped directly as a string; no further
        // check happens here.
        String decryptData=SecurityUtil.DesDecrypt(data, secretKey, iv);
        return new Expr(TP.Str,decryptData);
    }
}
