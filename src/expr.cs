/*
 * Core value model. Expr is a tagged value: Tp picks which typed accessor may read Val, and arrays
 * also keep their list in List. Ctx is a chain of locked dictionaries; lookups and updates walk
 * toward the root, and new names go into the starting context. Env holds the shared standard and
 * user contexts. Native, Prop and Func are the callable and property forms that values can carry.
 */
using System.Globalization;
using Qing.Std;

namespace Qing.Lang
{
    public enum TP { None, Bool, Int, Float, Rune, Str, Bin, Arr, Obj, Func, Native, Prop, Err, Date, Task }

    //值，Src为字面值所在的脚本文件（"标准输入"为提示符与内置值）
    public class Expr
    {
        public TP Tp;
        public object? Val;
        public List<Expr>? List;
        public string? Src;

        public Expr(TP tp, object? val = null, string? src = null)
        {
            Tp = tp; Val = val; Src = src;
            // For arrays List and Val hold the same list, so code may use either.
            if (tp == TP.Arr) List = (List<Expr>?)val;
        }
        public Expr(Native native, string? src = null) : this(TP.Native, native, src) { }

        public static Expr Err(string msg, string? src = null) => new Expr(TP.Err, msg, src);
        /// <summary>
        /// Each read builds a new instance, so a caller may change the returned Expr without
        /// affecting others.
        /// </summary>
        public static Expr NoneExpr => new Expr(TP.None);

        public string Str() => (string)Val!;
        public int Int() => (int)Val!;
        /// <summary>
        /// Int values are widened, so arithmetic can always read operands as decimal whatever their
        /// numeric type.
        /// </summary>
        public decimal Float() => Val is int i ? i : (decimal)Val!;
        public bool Bool() => (bool)Val!;
        public char Char() => (char)Val!;
        public byte[] Bin() => (byte[])Val!;
        public Obj Obj() => (Obj)Val!;
        public Ctx Ctx() => (Ctx)Val!;

        /// <summary>
        /// Zero, the empty string, the empty array, false and none are false; every other type,
        /// including objects and errors, is true.
        /// </summary>
        public bool ToBool() => Tp switch
        {
            TP.None => false,
            TP.Bool => Bool(),
            TP.Int or TP.Float => Float() != 0,
            TP.Str => Str() != "",
            TP.Arr => List!.Count > 0,
            _ => true
        };

        public string ToStr() => Tp switch
        {
            TP.None => "空",
            TP.Bool => Bool() ? "真" : "假",
            TP.Int or TP.Float => Float().ToString(CultureInfo.InvariantCulture),
            TP.Rune => Char().ToString(),
            TP.Str or TP.Err => Str(),
            TP.Bin => Convert.ToBase64String(Bin()),
            TP.Arr or TP.Obj => ToJson.toJson(this),
            TP.Date => ((DateTime)Val!).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            TP.Task => "任务",
            _ => "函数"
        };

        //拷贝：数组与对象复制一层，deep时逐层复制，函数等共用
        public Expr Dup(bool deep = true)
        {
            if (Tp == TP.Arr) return new Expr(TP.Arr, List!.Select(e => deep ? e.Dup() : e).ToList(), Src);
            // The exact-type test leaves subclasses of Obj, such as socket or .NET-bound objects,
            // shared by reference in the final case instead of copied.
            if (Tp == TP.Obj && Val!.GetType() == typeof(Obj))
            {
                var n = new Obj(Obj().Parent);
                // The copy keeps the original's parent, so name lookups through it still reach the
                // same enclosing context.
                lock (Obj().Map) foreach (var kv in Obj().Map) n.Map[kv.Key] = deep ? kv.Value.Dup() : kv.Value;
                return new Expr(TP.Obj, n, Src);
            }
            return new Expr(Tp, Val, Src);
        }
    }

    //上下文，键带前缀：#名为值，@名为函数
    public class Ctx
    {
        public Dictionary<string, Expr> Map = new();
        public Ctx? Parent;
        public Ctx(Ctx? parent = null) { Parent = parent; }

        public void PutNow(string key, Expr val) { lock (Map) Map[key] = val; }

        public Expr? Get(string key)
        {
            // Each map is locked only while it is checked, so the walk as a whole is not atomic.
            for (var c = this; c != null; c = c.Parent)
                lock (c.Map) if (c.Map.TryGetValue(key, out var v)) return v;
            return null;
        }

        public void Set(string key, Expr val)
        {
            // An existing binding is updated where it was found, even in a parent. Only a name
            // found nowhere is created in this context.
            for (var c = this; c != null; c = c.Parent)
                lock (c.Map) if (c.Map.ContainsKey(key)) { c.Map[key] = val; return; }
            PutNow(key, val);
        }
    }

    public class Obj : Ctx
    {
        public Obj(Ctx? parent = null) : base(parent) { }
    }

    public static class Env
    {
        public static Ctx StdCtx = new(), UsrCtx = new(StdCtx);

        public static void Init()
        {
            // Fresh contexts replace the ones built by the static initializer. Init must run
            // before any script so that the standard functions exist.
            StdCtx = new Ctx();
            StdInit.InitStd(StdCtx);
            UsrCtx = new Ctx(StdCtx);
        }
    }

    public abstract class Native
    {
        public abstract string Name { get; set; }
        public abstract string Desc { get; set; }
        public abstract Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null);
    }

    //对象成员的属性，读写经由Qget与Qset
    public abstract class Prop
    {
        public Obj obj;
        public Prop(Obj obj) { this.obj = obj; }
        public abstract Expr Qget(Ctx? ctx = null);
        public abstract Expr Qset(Expr val, Ctx? ctx = null);
    }

    public class Func(List<string> pars, List<Node> body, Ctx closure)
    {
        public List<string> Params = pars;
        public List<Node> Body = body;
        public Ctx Closure = closure;
    }

    public class ScriptError(string msg) : Exception(msg) { }
}
