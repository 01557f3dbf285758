/*
 * Exposes RSA decryption as the native function rsa解密. Run checks that the data and key are
 * strings and passes them to SecurityUtil.RsaDecrypt. The decrypted text is returned as a string
 * value.
 */
using Qing.Lang;
using Qing.Util;

namespace Qing.Std;

///<summary>
///RSA解密函数
///</summary>
class RsaDecrypt:Native{
    public RsaDecrypt(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "rsa解密";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } ="参数1-字符串(待解密数据)，参数2-字符串(密钥)，返回字符串；使用RSA算法解密数据";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        if(args.Count<2){
            return Expr.Err("rsa解密函数的参数不足");
        }
        if(args[0].Tp!=TP.Str || args[1].Tp!=TP.Str){
            return Expr.Err("rsa解密函数的参数类型错误");
        }
        String data=args[0].Str();
        String secretKey = args[1].Str();
        // Unlike the AES and DES functions, RSA takes no initialization block, so only two
        // arguments are read. Any extra arguments are ignored.
        String decryptData=SecurityUtil.RsaDecrypt(data, secretKey);
        return new Expr(TP.Str,decryptData);
    }
}
