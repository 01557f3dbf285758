/*
 * Sends an HTTP request with HttpWebRequest and returns the response body as text, or as binary on
 * request. The method and URL come from the first two arguments. An optional third argument
 * becomes the request body: a string is sent as-is, and an object is converted to JSON through
 * ToJson. Entries of an optional fourth object become request headers. When the server answers
 * with an error status, the body of that error response is returned as an ordinary string where it
 * can be read.
 */
using Qing.Lang;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Qing.Std;

///<summary>
///http发送请求的函数
///</summary>
class HttpRequest:Native{
    public HttpRequest(){

    }

    /// <summary>
    /// 名称
    /// </summary>
    public override String Name { get; set; } = "http请求";
    /// <summary>
    /// 描述
    /// </summary>
    public override String Desc { get; set; } = "参数1-字符串，参数2-字符串，可选参数3-对象，可选参数4-对象，可选参数5-逻辑，返回字符串|二进制；参数1是请求的方法GET或POST，参数2是HTTP请求的路径，参数3是要传送的数据，参数4是请求头，参数5为真时返回二进制，默认返回字符串";
    /// <summary>
    /// 运行
    /// </summary>
    public override Expr Run(List<Expr> args,Ctx ctx,Obj? obj=null,List<Expr>? namedArgs=null){
        if(args.Count<2){
            return Expr.Err("http请求函数参数不足");
        }
        if(args[0].Tp!=TP.Str||args[1].Tp!=TP.Str){
            return Expr.Err("http请求函数参数错误");
        }
        var r="";
        try{
            HttpWebRequest req=WebRequest.CreateHttp(args[1].Str());
            // Setting Proxy to null sends the request directly, without any system proxy.
            req.Proxy=null;
            req.Method=args[0].Str();
            var data="";
            if(args.Count>2){
                if(args[2].Tp==TP.Str){
                    data=args[2].Str();
                }else if(args[2].Tp==TP.Obj){
                    data=new ToJson().Run(new List<Expr>{args[2]},ctx).Str();
                    // An empty object serializes to "{}" and is treated as no body, so nothing is
                    // written. The JSON content type is still set.
                    if(data=="{}"){
                        data="";
                    }
                    req.ContentType="application/json";
                }
            }
            if(args.Count>3 && args[3].Tp==TP.Obj){
                // Each header name is the map key with its first character removed, so a key of
                // length one produces an empty header name. String values are used directly, and
                // other values are converted with ToStr.
                foreach(var key in args[3].Obj().Map.Keys){
                    Expr v=args[3].Obj().Map[key];
                    if(v.Tp==TP.Str){
                        req.Headers.Add(key[1..],v.Str());
                    }else{
                        req.Headers.Add(key[1..],v.ToStr());
                    }
                }
            }
            // The body is written only when it is non-empty. ContentLength is set to the UTF-8
            // byte count, not the character count, before the request stream is opened.
            if(data.Length>0){
                byte[] dt=Encoding.UTF8.GetBytes(data);
                req.ContentLength=dt.Length;
                using(Stream s=req.GetRequestStream()){
                    s.Write(dt,0,dt.Length);
                }
            }
            using HttpWebResponse res=(HttpWebResponse)req.GetResponse();
            // A truthy fifth argument reads the raw response byte by byte until ReadByte returns
            // -1, and returns the bytes as a binary value. Otherwise the body is decoded to text
            // by StreamReader.
            if(args.Count>4 && args[4].ToBool()){
                var bt=new List<byte>();
                var rs=res.GetResponseStream();
                while(true){
                    int b=rs.ReadByte();
                    if(b<0){
                        break;
                    }
                    bt.Add((byte)b);
                }
                return new Expr(TP.Bin,bt.ToArray());
            }
            using(Stream s=res.GetResponseStream()){
                using(StreamReader sr=new StreamReader(s)){
                    r=sr.ReadToEnd();
                }
            }
            return new Expr(TP.Str,r);
        }catch(HttpRequestException e){
            return Expr.Err("http请求错误：："+e.Message);
        }catch(WebException e){
            // A WebException for an HTTP error status usually carries a response, so its body is
            // returned as a normal string. If Response is null or the read fails, the outer
            // exception message is reported instead.
            try{
                using(Stream s=e.Response.GetResponseStream()){
                    using(StreamReader sr=new StreamReader(s)){
                        r=sr.ReadToEnd();
                    }
                }
                return new Expr(TP.Str,r);
            }catch(Exception){
                return Expr.Err("http请求错误：："+e.Message);
            }
        }catch(Exception e){
            return Expr.Err("http请求错误：："+e.Message);
        }
    }
}
