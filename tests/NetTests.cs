/*
 * Tests hashing, symmetric and RSA encryption, HTTP requests and sockets from scripts. Script
 * results are checked against .NET's own crypto classes and a local HTTP listener. The expected
 * hash texts are base64 digests of the UTF-8 bytes of 你好.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class NetTests
{
    /// <summary>
    /// Binding to port 0 lets the system pick a free port, and the listener is stopped so the test
    /// server can take that port.
    /// </summary>
    static int FreePort()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        var p = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return p;
    }

    [Theory]
    [InlineData("md5", "fsponw0zidnepmrhEuXP1w==")]
    [InlineData("sha1", "RA7ghTrR6Z+WK2PkWe+ZLXwhFyI=")]
    [InlineData("sha256", "Zw2XQ1Qsrj6n6+Nq9WvVNkiwoRJhYueNgaMpNKcRMC4=")]
    [InlineData("sha384", "BfB2x9GA6R2ApW1wsib8oB4jU1VMMVrB6Mqq7KLODcDZ2E4gaivxFDoK4bm+m8+o")]
    [InlineData("sha512", "UjIYG8DZiI9cl0bkELR0DrRhcGul2s+8k1h87PyNBousdzfpKHDWdFsRol6c14tV9P/HBvc8/K5TRfG1P7j2tQ==")]
    public void HashesGiveBase64OfUtf8Digest(string f, string want) => Assert.Equal(want, Q.Run($"@{f}(\"你好\")").Val.Str());

    [Theory]
    [InlineData("aes", "真, #密钥长度=128", 16, 32)]
    [InlineData("des", "真", 8, 8)]
    public void SymmetricKeysAndRoundTrips(string c, string genArgs, int keyLen, int aloneLen)
    {
        // With no arguments the generator returns one base64 key: 32 bytes for aes and 8 for des.
        Assert.Equal(aloneLen, Convert.FromBase64String(Q.Run($"@生成{c}密钥()").Val.Str()).Length);
        // With 真 it returns a key and IV pair, and #密钥长度=128 makes the AES key 16 bytes.
        var kv = Q.Run($"@生成{c}密钥({genArgs})").Val.List!.Select(x => x.Str()).ToArray();
        var (k, iv) = (kv[0], kv[1]);
        Assert.Equal(keyLen, Convert.FromBase64String(k).Length);
        // Output lines are the encryption without an IV, the encryption with the IV, then both
        // decryptions joined as 甲乙甲乙.
        var o = Q.Out($"@显示(@{c}加密(\"你好，世界\", \"{k}\"))\n@显示(@{c}加密(\"你好，世界\", \"{k}\", \"{iv}\"))\n" +
            $"@显示(@{c}解密(@{c}加密(\"甲乙\", \"{k}\"), \"{k}\"), @{c}解密(@{c}加密(\"甲乙\", \"{k}\", \"{iv}\"), \"{k}\", \"{iv}\"))").Split('\n');
        using SymmetricAlgorithm a = c == "aes" ? Aes.Create() : DES.Create();
        a.Key = Convert.FromBase64String(k);
        string Dec(string s, byte[] v) => Encoding.UTF8.GetString(a.DecryptCbc(Convert.FromBase64String(s), v));
        // Text encrypted without an IV decrypts in CBC with a zero-filled IV of BlockSize / 8
        // bytes.
        Assert.Equal("你好，世界", Dec(o[0], new byte[a.BlockSize / 8]));
        // Text encrypted with the IV decrypts in CBC with that same IV.
        Assert.Equal("你好，世界", Dec(o[1], Convert.FromBase64String(iv)));
        Assert.Equal("甲乙甲乙", o[2]);
    }

    [Fact]
    public void RsaKeysAndRoundTrip()
    {
        // Reads the key size back from the XML form that the generator returns.
        int Size(string xml) { using var r = RSA.Create(); r.FromXmlString(xml); return r.KeySize; }
        // The default size is 1024 bits. Item 0 of the pair encrypts and item 1 decrypts.
        Assert.Equal(1024, Size(Q.Run("@生成rsa密钥()").Val.List![1].Str()));
        var k = Q.Run("@生成rsa密钥(2048)").Val.List!;
        Assert.Equal(2048, Size(k[0].Str()));
        Assert.Equal("你好", Q.Run($"@rsa解密(@rsa加密(\"你好\", \"{k[0].Str()}\"), \"{k[1].Str()}\")").Val.Str());
    }

    /// <summary>
    /// Matched by prefix because .NET exception texts can follow the message. An empty prefix only
    /// requires that the script fails.
    /// </summary>
    [Theory]
    [InlineData("@md5(1)", "md5函数需要一个字符串类型的参数")]
    [InlineData("@aes加密(\"x\", \"YWJj\")", "Specified key is not a valid size")]
    [InlineData("#k = \"YWJjYWJjYWJjYWJjYWJjYQ==\"\n@aes解密(#k, #k)", "Padding is invalid")]
    [InlineData("@rsa解密(\"YWJj\", @rsa加密(\"x\", \"<RSAKeyValue/>\"))", "")]
    [InlineData("@创建套接字()@发送(1)", "套接字@发送函数参数类型错误")]
    [InlineData("@创建套接字(\"abc\")@连接()", "套接字地址格式错误：abc")]
    [InlineData("@创建套接字()@监听()", "套接字@监听函数缺少地址")]
    [InlineData("#s = @创建套接字()\n#f = #s@关闭\n#f()", "套接字@关闭函数只能由套接字调用")]
    public void WrongArgumentsGiveErrors(string code, string want) => Assert.StartsWith(want, Q.Err(code));

    [Fact]
    public void HttpGetPostHeadersBinaryAndErrorStatus()
    {
        var port = FreePort();
        using var l = new HttpListener();
        l.Prefixes.Add($"http://127.0.0.1:{port}/");
        l.Start();
        // The listener echoes the method, path, content type, X-Token header and body, and it
        // answers /bad with status 500.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var c = await l.GetContextAsync();
                var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                var q = c.Request;
                var b = Encoding.UTF8.GetBytes($"{q.HttpMethod} {q.Url!.AbsolutePath} {q.ContentType} {q.Headers["X-Token"]} {body}");
                c.Response.StatusCode = q.Url.AbsolutePath == "/bad" ? 500 : 200;
                c.Response.OutputStream.Write(b);
                c.Response.Close();
            }
        });
        // An object body is sent as JSON with application/json, and the parsed object supplies the
        // headers. A string body is sent as is with no content type. A fifth argument of 真 returns
        // the body as base64 binary, and a 500 response still yields its body.
        var o = Q.Out($"#u = \"http://127.0.0.1:{port}/\"\n@显示(@http请求(\"GET\", #u + \"a\"))\n" +
            "@显示(@http请求(\"POST\", #u, {#名 = \"小明\"}, @解析Json(\"{\\\"X-Token\\\": \\\"t1\\\"}\")))\n" +
            "@显示(@http请求(\"POST\", #u + \"s\", \"原样\"))\n@显示(@http请求(\"GET\", #u + \"b\", \"\", {}, 真))\n@显示(@http请求(\"GET\", #u + \"bad\"))");
        Assert.Equal($"GET /a   \nPOST / application/json t1 {{\"名\": \"小明\"}}\nPOST /s   原样\n{Convert.ToBase64String(Encoding.UTF8.GetBytes("GET /b   "))}\nGET /bad   \n", o);
    }

    [Fact]
    public void SocketServerTaskAndClient()
    {
        var a = $"\"127.0.0.1:{FreePort()}\"";
        // One script runs the server side as a @并行 task and the client in the main flow. The
        // server echoes what it receives as binary and returns it as the task result.
        var t = Task.Run(() => Q.Run($"#服 = @创建套接字({a})\n#服@监听()\n@应答() {{\n#连 = #服@接受()\n#收 = #连@接收(真)\n#连@发送(#收)\n#连@关闭()\n返回 #收\n}}\n" +
            $"#任务 = @并行(@应答)\n#客 = @创建套接字()\n#客@连接({a})\n@显示(#客@发送(\"你好\"))\n@显示(#客@接收())\n@显示(#客@接收())\n#客@关闭()\n#服@关闭()\n@等待任务(#任务)"));
        // Waits at most 30 seconds before failing rather than blocking on the socket script.
        Assert.True(t.Wait(30000));
        var (o, v) = t.Result;
        // 发送 reports 6, the UTF-8 byte count of 你好. The second 接收 comes after the server has
        // closed and gives 空.
        Assert.Equal("6\n你好\n空\n", o);
        Assert.Equal("你好", Encoding.UTF8.GetString(v.Bin()));
    }
}
