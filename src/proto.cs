/*
 * Builds script objects backed by native methods: ProtoObj registers each Native under the part of
 * its name from the @ on, and Method<T> lets each such method reach the object it was called
 * through. SbObj wraps a StringBuilder, and HashObj wraps an insertion-ordered dictionary that
 * serves as either a map or a set. Each object gets fresh method instances, and the map and set
 * share the 包含, 删除 and 取长度 methods, whose names are built from the prefix passed in. StrBuilder,
 * CreateHashMapObj and CreateHashSetObj are the natives that create these objects.
 */
using System.Text;
using Qing.Lang;
using Qing.Std;

namespace Qing.Proto;

//方法名“类名@方法”，在对象中以“@方法”为键
class ProtoObj : Obj
{
    public ProtoObj(IEnumerable<Native> ms) { foreach (var m in ms) PutNow(m.Name[m.Name.IndexOf('@')..], new(m, "标准输入")); }
}

//方法经obj找到所属对象，不是T时报参数类型错误
abstract class Method<T>(int min) : CheckedNative(min) where T : Obj
{
    /// <summary>
    /// When the call did not come through an object of type T, the null result makes CheckedNative
    /// report a parameter type error; the argument count has already been checked against min.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => o is T t ? Call(t, a) : null;
    protected abstract Expr? Call(T t, List<Expr> a);
}

class SbObj(string s) : ProtoObj([new SbAppend(), new SbLength(), new SbToStr(), new SbClear()])
{
    /// <summary>
    /// Each SbObj owns its own builder, and the methods act on it through the object they are
    /// called on.
    /// </summary>
    public StringBuilder Sb = new(s);
}

class StrBuilder() : CheckedNative(0)
{
    public override string Name { get; set; } = "创建缓冲字符串";
    public override string Desc { get; set; } = "参数1-字符串（可选），返回对象；创建缓冲字符串";
    /// <summary>
    /// With no arguments the buffer starts empty; a first argument that is not a string gives null,
    /// which becomes a type error, and any further arguments are ignored.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) =>
        a.Count == 0 || a[0].Tp == TP.Str ? new(TP.Obj, new SbObj(a.Count > 0 ? a[0].Str() : "")) : null;
}

class SbAppend() : Method<SbObj>(0)
{
    public override string Name { get; set; } = "缓冲字符串@追加";
    public override string Desc { get; set; } = "不定参数-任意，返回对象；追加各参数的文本";
    protected override Expr? Call(SbObj t, List<Expr> a)
    {
        // Returns the object itself, so calls can be chained.
        foreach (var e in a) t.Sb.Append(e.ToStr());
        return new(TP.Obj, t);
    }
}

class SbLength() : Method<SbObj>(0)
{
    public override string Name { get; set; } = "缓冲字符串@取长度";
    public override string Desc { get; set; } = "无参，返回整数；缓冲字符串的长度";
    protected override Expr? Call(SbObj t, List<Expr> a) => new(TP.Int, t.Sb.Length);
}

class SbToStr() : Method<SbObj>(0)
{
    public override string Name { get; set; } = "缓冲字符串@转字符串";
    public override string Desc { get; set; } = "无参，返回字符串；缓冲字符串的文本";
    protected override Expr? Call(SbObj t, List<Expr> a) => new(TP.Str, t.Sb.ToString());
}

class SbClear() : Method<SbObj>(0)
{
    public override string Name { get; set; } = "缓冲字符串@清空";
    public override string Desc { get; set; } = "无参，返回空；清空缓冲字符串";
    protected override Expr? Call(SbObj t, List<Expr> a)
    {
        t.Sb.Clear();
        return Expr.NoneExpr;
    }
}

//以文本（ToStr）为键，按插入次序存原键与值
class HashObj(string of, params Native[] ms) : ProtoObj([.. ms, new HashHas(of), new HashDel(of), new HashLength(of)])
{
    /// <summary>
    /// Keys are the ToStr text of the key, so two keys with equal text share one entry; each entry
    /// keeps the original key Expr beside the value.
    /// </summary>
    public OrderedDictionary<string, (Expr K, Expr V)> D = new();
}

class CreateHashMapObj() : CheckedNative(0)
{
    public override string Name { get; set; } = "创建哈希表";
    public override string Desc { get; set; } = "无参，返回对象；创建哈希表";
    /// <summary>
    /// The map adds 设置, 获取 and 所有键 to the shared methods.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => new(TP.Obj, new HashObj("哈希表", new MapSet(), new MapGet(), new MapKeys()));
}

class CreateHashSetObj() : CheckedNative(0)
{
    public override string Name { get; set; } = "创建哈希集";
    public override string Desc { get; set; } = "无参，返回对象；创建哈希集";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => new(TP.Obj, new HashObj("哈希集", new SetAdd(), new SetToArr()));
}

class MapSet() : Method<HashObj>(2)
{
    public override string Name { get; set; } = "哈希表@设置";
    public override string Desc { get; set; } = "参数1-任意，参数2-任意，返回空；设置键参数1的值";
    protected override Expr? Call(HashObj t, List<Expr> a)
    {
        // Setting an existing key replaces both its stored key and its value in place, keeping its
        // position in the order.
        t.D[a[0].ToStr()] = (a[0], a[1]);
        return Expr.NoneExpr;
    }
}

class MapGet() : Method<HashObj>(1)
{
    public override string Name { get; set; } = "哈希表@获取";
    public override string Desc { get; set; } = "参数1-任意，返回任意；键参数1的值，没有时为空";
    /// <summary>
    /// A missing key and a key stored with none both give none.
    /// </summary>
    protected override Expr? Call(HashObj t, List<Expr> a) => t.D.TryGetValue(a[0].ToStr(), out var p) ? p.V : Expr.NoneExpr;
}

class MapKeys() : Method<HashObj>(0)
{
    public override string Name { get; set; } = "哈希表@所有键";
    public override string Desc { get; set; } = "无参，返回数组；按插入次序的所有键";
    /// <summary>
    /// Returns a new array of the stored key Exprs in insertion order.
    /// </summary>
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Arr, t.D.Values.Select(p => p.K).ToList());
}

class SetAdd() : Method<HashObj>(1)
{
    public override string Name { get; set; } = "哈希集@添加";
    public override string Desc { get; set; } = "参数1-任意，返回逻辑；添加参数1，原来没有时为真";
    /// <summary>
    /// A set entry stores the value as both key and value; TryAdd leaves an existing entry
    /// untouched and returns false.
    /// </summary>
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Bool, t.D.TryAdd(a[0].ToStr(), (a[0], a[0])));
}

class SetToArr() : Method<HashObj>(0)
{
    public override string Name { get; set; } = "哈希集@转数组";
    public override string Desc { get; set; } = "无参，返回数组；按插入次序的所有值";
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Arr, t.D.Values.Select(p => p.V).ToList());
}

class HashHas(string of) : Method<HashObj>(1)
{
    public override string Name { get; set; } = of + "@包含";
    public override string Desc { get; set; } = "参数1-任意，返回逻辑；判断是否含有参数1";
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Bool, t.D.ContainsKey(a[0].ToStr()));
}

class HashDel(string of) : Method<HashObj>(1)
{
    public override string Name { get; set; } = of + "@删除";
    public override string Desc { get; set; } = "参数1-任意，返回逻辑；删除参数1，原来有时为真";
    /// <summary>
    /// The remaining entries keep their order after a removal.
    /// </summary>
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Bool, t.D.Remove(a[0].ToStr()));
}

class HashLength(string of) : Method<HashObj>(0)
{
    public override string Name { get; set; } = of + "@取长度";
    public override string Desc { get; set; } = "无参，返回整数；所含项数";
    protected override Expr? Call(HashObj t, List<Expr> a) => new(TP.Int, t.D.Count);
}
