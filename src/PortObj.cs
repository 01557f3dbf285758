/*
 * Exposes TCP sockets to scripts as objects whose functions live in the object itself under "@"
 * plus their name. A script calls such a function as a member, so the interpreter passes the
 * owning PortObj as obj. PortFn.Run checks for that and hands the object to Do. Listen and Connect
 * share Where, which takes an optional address argument and keeps it in Addr for later calls. The
 * socket an accept returns is wrapped in a fresh PortObj, so it gets the same function set.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Qing.Lang;

namespace Qing.Proto
{
    //TCP套接字对象，地址为"主机:端口"；成员函数经obj找到套接字
    class PortObj : Obj
    {
        /// <summary>
        /// Every member function works on this socket. It is either passed in, as for an accepted
        /// connection, or created as a new TCP stream socket.
        /// </summary>
        public Socket S;
        /// <summary>
        /// Stored "host:port" text. Set by the constructor or by any address argument given to
        /// Listen or Connect, and reused when a later call omits the argument.
        /// </summary>
        public string? Addr;

        public PortObj(Ctx ctx, Socket? s = null) : base(ctx)
        {
            S = s ?? new Socket(SocketType.Stream, ProtocolType.Tcp);
            // Each PortObj gets its own instances of the six functions, so deleting or replacing a
            // member on one object leaves the others untouched.
            foreach (var f in new PortFn[] { new PortListen(), new PortAccept(), new PortConnect(), new PortSend(), new PortRecv(), new PortClose() })
                PutNow("@" + f.Name, new Expr(f, "标准输入"));
        }

        /// <summary>
        /// The address is only stored here; parsing it is left to Where, so a malformed address
        /// only fails when Listen or Connect runs.
        /// </summary>
        public PortObj(string addr, Ctx ctx) : this(ctx) { Addr = addr; }
    }

    abstract class PortFn : Native
    {
        /// <summary>
        /// obj is only a PortObj when the function is reached through a member call on a socket
        /// object. A bare call through a name, or a call on another object, gets an error value
        /// instead.
        /// </summary>
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
            => obj is PortObj p ? Do(p, args, ctx) : Expr.Err("套接字@" + Name + "函数只能由套接字调用");

        protected abstract Expr Do(PortObj p, List<Expr> args, Ctx ctx);

        //可选参数1为地址，省略时用套接字已有的地址
        protected Expr? Where(PortObj p, List<Expr> args, out string host, out int port)
        {
            // The out values must be assigned before any early return; callers only read them
            // after a null result.
            host = ""; port = 0;
            if (args.Count > 0)
            {
                if (args[0].Tp != TP.Str) return Expr.Err("套接字@" + Name + "函数参数类型错误");
                // An address argument overwrites Addr even if the parse below then fails, so a bad
                // address replaces a good one.
                p.Addr = args[0].Str();
            }
            if (p.Addr == null) return Expr.Err("套接字@" + Name + "函数缺少地址");
            // Splitting at the last colon keeps IPv6 literals intact. For example "[::1]:8080"
            // gives i at the final colon, port 8080 and, after trimming the brackets, host "::1".
            int i = p.Addr.LastIndexOf(':');
            if (i < 0 || !int.TryParse(p.Addr[(i + 1)..], out port)) return Expr.Err("套接字地址格式错误：" + p.Addr);
            host = p.Addr[..i].Trim('[', ']');
            return null;
        }
    }

    class PortListen : PortFn
    {
        public override string Name { get; set; } = "监听";
        public override string Desc { get; set; } = "可选参数1-字符串，返回空；在参数1或创建时给的地址上绑定并监听";
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx)
        {
            if (Where(p, args, out var host, out var port) is Expr e) return e;
            // The host is resolved through DNS and only the first address returned is bound, so a
            // name with several addresses binds just one of them.
            p.S.Bind(new IPEndPoint(Dns.GetHostAddresses(host)[0], port));
            p.S.Listen();
            return Expr.NoneExpr;
        }
    }

    class PortAccept : PortFn
    {
        public override string Name { get; set; } = "接受";
        public override string Desc { get; set; } = "无参，返回套接字；等待一个连接，返回与之通信的新套接字";
        /// <summary>
        /// Accept blocks until a peer connects. The new PortObj has no Addr, so Listen or Connect
        /// on it needs an address argument.
        /// </summary>
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx) => new Expr(TP.Obj, new PortObj(ctx, p.S.Accept()));
    }

    class PortConnect : PortFn
    {
        public override string Name { get; set; } = "连接";
        public override string Desc { get; set; } = "可选参数1-字符串，返回空；连接到参数1或创建时给的地址";
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx)
        {
            if (Where(p, args, out var host, out var port) is Expr e) return e;
            p.S.Connect(host, port);
            return Expr.NoneExpr;
        }
    }

    class PortSend : PortFn
    {
        public override string Name { get; set; } = "发送";
        public override string Desc { get; set; } = "参数1-字符串|二进制，返回整数；发送参数1(字符串按UTF-8)，返回发送的字节数";
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx)
        {
            if (args.Count < 1) return Expr.Err("套接字@发送函数参数不足");
            if (args[0].Tp is not (TP.Str or TP.Bin)) return Expr.Err("套接字@发送函数参数类型错误");
            // Strings are sent as UTF-8 bytes and binary values as is; the result is the byte
            // count reported by Socket.Send.
            return new Expr(TP.Int, p.S.Send(args[0].Tp == TP.Str ? Encoding.UTF8.GetBytes(args[0].Str()) : args[0].Bin()));
        }
    }

    class PortRecv : PortFn
    {
        public override string Name { get; set; } = "接收";
        public override string Desc { get; set; } = "可选参数1-逻辑，返回字符串|二进制|空；等待并接收数据，参数1为真时返回二进制，对方已关闭时返回空";
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx)
        {
            // A single Receive fills at most 64 KiB, so a larger or split message comes back over
            // several calls.
            var b = new byte[65536];
            int n = p.S.Receive(b);
            // Zero bytes from Receive means the peer has shut down its side, which is reported to
            // the script as none.
            if (n == 0) return Expr.NoneExpr;
            return args.Count > 0 && args[0].ToBool() ? new Expr(TP.Bin, b[..n]) : new Expr(TP.Str, Encoding.UTF8.GetString(b, 0, n));
        }
    }

    class PortClose : PortFn
    {
        public override string Name { get; set; } = "关闭";
        public override string Desc { get; set; } = "无参，返回空；关闭套接字";
        protected override Expr Do(PortObj p, List<Expr> args, Ctx ctx)
        {
            p.S.Close();
            return Expr.NoneExpr;
        }
    }
}
