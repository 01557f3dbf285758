/*
 * Exposes RSA encryption as the native function rsa加密. Run requires two strings, the data and the
 * key, and returns SecurityUtil.RsaEncrypt's result as a string value.
 */
using Qing.Lang;
using Qing.Util;

namespace Qing.Std;

///<summary>
///RSA加密函数
///</summary>
class RsaEncrypt:Native{
    public RsaEncrypt(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "rsa加密";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } ="参数1-字符串(待加密数据)，参数2-字符串(密钥)，返回字符串；使用RSA算法加密数据";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        if(args.Count<2){
            return Expr.Err("rsa加密函数的参数不足");
        }
        if(args[0].Tp!=TP.Str || args[1].Tp!=TP.Str){
            return Expr.Err("rsa加密函数的参数类型错误");
        }
        String data=args[0].Str();
        String secretKey = args[1].Str();
        // The key string is passed through unchanged. The keys that 生成rsa密钥 produces are XML
        // strings.
        String encryptData=SecurityUtil.RsaEncrypt(data,secretKey);
        return new Expr(TP.Str,encryptData);
    }
}
