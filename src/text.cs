/*
 * Supplies string and array built-ins on top of CheckedNative, which checks the argument count
 * before calling Do and turns a null from Do into a type error, so each subclass signals a wrong
 * type by returning null. Array operations such as 追加 and 插入 change the array in place and return
 * it, while string operations return new strings. Indexes are checked against Len, and
 * out-of-range values give the OutOf error. The codec classes share encoding lookup in CodecNative
 * and differ only in the direction they convert.
 */
using System.Globalization;
using System.Text;
using Qing.Lang;

namespace Qing.Std;

//参数少于min个时报参数不足，Do给出null时报参数类型错误
abstract class CheckedNative(int min) : Native
{
    /// <summary>
    /// With fewer than min arguments Do is never called, so Do may index a[0] to a[min - 1] without
    /// checks; extra arguments are allowed.
    /// </summary>
    public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null) =>
        args.Count < min ? Expr.Err(Name + "函数参数不足") : Do(args, ctx, obj) ?? Expr.Err(Name + "函数参数类型错误");
    protected abstract Expr? Do(List<Expr> a, Ctx c, Obj? o);
    /// <summary>
    /// Reported for indexes outside the valid range, as distinct from the type error.
    /// </summary>
    protected Expr OutOf() => Expr.Err(Name + "函数下标超出范围");
    protected static bool Seq(Expr e) => e.Tp is TP.Str or TP.Arr;
    /// <summary>
    /// Valid only for strings and arrays; callers check Seq or the type first.
    /// </summary>
    protected static int Len(Expr e) => e.Tp == TP.Str ? e.Str().Length : e.List!.Count;
}

class Length() : CheckedNative(1)
{
    public override string Name { get; set; } = "取长度";
    public override string Desc { get; set; } = "参数1-字符串、数组、二进制或对象，返回整数；长度或成员数";
    /// <summary>
    /// For objects the count is the number of entries in Map.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => a[0].Tp switch
    {
        TP.Str or TP.Arr => new(TP.Int, Len(a[0])),
        TP.Bin => new(TP.Int, a[0].Bin().Length),
        TP.Obj => new(TP.Int, a[0].Obj().Map.Count),
        _ => null
    };
}

class Append() : CheckedNative(1)
{
    public override string Name { get; set; } = "追加";
    public override string Desc { get; set; } = "参数1-数组或字符串，不定参数-任意，返回数组或字符串；在参数1末尾追加各值";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        // Arrays are changed in place and the same Expr is returned, so every reference to the
        // array sees the added items.
        if (a[0].Tp == TP.Arr) { a[0].List!.AddRange(a.Skip(1)); return a[0]; }
        // For a string, the first argument and the rest are joined as text into a new string.
        return a[0].Tp == TP.Str ? new(TP.Str, string.Concat(a.Select(e => e.ToStr()))) : null;
    }
}

class Insert() : CheckedNative(3)
{
    public override string Name { get; set; } = "插入";
    public override string Desc { get; set; } = "参数1-数组或字符串，参数2-整数，参数3-任意，返回数组或字符串；在参数2下标处插入参数3";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        if (!Seq(a[0]) || a[1].Tp != TP.Int) return null;
        int i = a[1].Int();
        // The index may equal the length, which inserts at the end.
        if (i < 0 || i > Len(a[0])) return OutOf();
        // Strings insert the ToStr text of the value and return a new string; arrays take the
        // value itself.
        if (a[0].Tp == TP.Str) return new(TP.Str, a[0].Str().Insert(i, a[2].ToStr()));
        a[0].List!.Insert(i, a[2]);
        return a[0];
    }
}

class Take() : CheckedNative(2)
{
    public override string Name { get; set; } = "取出";
    public override string Desc { get; set; } = "参数1-数组、字符串或对象，参数2-整数或成员名，返回任意；取出元素或成员";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        Expr v = a[0], k = a[1];
        // Object members are read while holding a lock on Map; a Prop member is read through its
        // Qget, and a missing name returns an error value rather than null.
        if (v.Tp == TP.Obj && k.Tp == TP.Str)
            lock (v.Obj().Map)
                return v.Obj().Map.TryGetValue(k.Str(), out var m) ? m.Tp == TP.Prop ? ((Prop)m.Val!).Qget(c) : m
                    : Expr.Err("取出函数成员" + k.Str() + "不存在");
        if (!Seq(v) || k.Tp != TP.Int) return null;
        int i = k.Int();
        // Valid indexes run from 0 to length - 1; a string yields a single Rune.
        if (i < 0 || i >= Len(v)) return OutOf();
        return v.Tp == TP.Str ? new(TP.Rune, v.Str()[i]) : v.List![i];
    }
}

class TakeSub() : CheckedNative(2)
{
    public override string Name { get; set; } = "切片";
    public override string Desc { get; set; } = "参数1-数组或字符串，参数2-整数，参数3-整数（可选），返回数组或字符串；取参数2到参数3前的部分";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        var v = a[0];
        if (!Seq(v) || a[1].Tp != TP.Int || a.Count > 2 && a[2].Tp != TP.Int) return null;
        // The end defaults to the length, so 切片("hello", 1) gives "ello" and 切片("hello", 1, 3)
        // gives "el"; a start equal to the end gives an empty result.
        int s = a[1].Int(), e = a.Count > 2 ? a[2].Int() : Len(v);
        if (s < 0 || s > e || e > Len(v)) return OutOf();
        // An array slice is a new list holding the same element Exprs.
        return v.Tp == TP.Str ? new(TP.Str, v.Str()[s..e]) : new(TP.Arr, v.List!.GetRange(s, e - s));
    }
}

class Replace() : CheckedNative(3)
{
    public override string Name { get; set; } = "替换";
    public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，参数3-字符串，返回字符串；将参数2都替换为参数3";
    /// <summary>
    /// Only the first three arguments are checked and used.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) =>
        a.Take(3).All(e => e.Tp == TP.Str) ? new(TP.Str, a[0].Str().Replace(a[1].Str(), a[2].Str())) : null;
}

class Find() : CheckedNative(2)
{
    public override string Name { get; set; } = "查找";
    public override string Desc { get; set; } = "参数1-字符串或数组，参数2-任意，返回整数；参数2首次出现的下标，没有时为-1";
    /// <summary>
    /// String search is ordinal and accepts a Rune as a one-character needle; array search applies
    /// Op.Same to each element.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => a[0].Tp switch
    {
        TP.Str when a[1].Tp is TP.Str or TP.Rune => new(TP.Int, a[0].Str().IndexOf(a[1].ToStr(), StringComparison.Ordinal)),
        TP.Arr => new(TP.Int, a[0].List!.FindIndex(e => Op.Same(e, a[1]))),
        _ => null
    };
}

class Split() : CheckedNative(2)
{
    public override string Name { get; set; } = "分割";
    public override string Desc { get; set; } = "参数1-字符串，参数2-字符串，返回数组；以参数2分割参数1";
    /// <summary>
    /// A Rune separator is turned into its text first; the pieces become new Str values.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => a[0].Tp == TP.Str && a[1].Tp is TP.Str or TP.Rune
        ? new(TP.Arr, a[0].Str().Split(a[1].ToStr()).Select(s => new Expr(TP.Str, s)).ToList()) : null;
}

class Trim() : CheckedNative(1)
{
    public override string Name { get; set; } = "裁切";
    public override string Desc { get; set; } = "参数1-字符串，返回字符串；去掉两端的空白";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => a[0].Tp == TP.Str ? new(TP.Str, a[0].Str().Trim()) : null;
}

class Range() : CheckedNative(1)
{
    public override string Name { get; set; } = "范围";
    public override string Desc { get; set; } = "参数1-整数，参数2-整数，参数3-整数，返回数组；开始（默认0）到结束前按步长（默认1）的整数";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        if (a.Any(e => e.Tp != TP.Int)) return null;
        // One argument is the end, two are the start and end, and three add the step: 范围(5) gives
        // 0 to 4, 范围(1, 10, 3) gives 1, 4, 7, and 范围(5, 0, -2) gives 5, 3, 1.
        int s = a.Count > 1 ? a[0].Int() : 0, e = a[a.Count > 1 ? 1 : 0].Int(), st = a.Count > 2 ? a[2].Int() : 1;
        if (st == 0) return Expr.Err("范围函数步长不能为零");
        var l = new List<Expr>();
        // The counter is a long, so adding the step near int.MaxValue cannot wrap around; a range
        // that is already past its end, as in 范围(3, 1), gives an empty array.
        for (long i = s; st > 0 ? i < e : i > e; i += st) l.Add(new(TP.Int, (int)i));
        return new(TP.Arr, l);
    }
}

class Cast() : CheckedNative(2)
{
    public override string Name { get; set; } = "转换";
    public override string Desc { get; set; } = "参数1-任意，参数2-字符串，返回任意；将参数1转换为参数2类型";
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        if (a[1].Tp != TP.Str) return null;
        // r stays null for any unsupported pair, so once the target check passes Do never returns
        // null, and such cases report the conversion error below.
        Expr v = a[0], r = null;
        string s = v.ToStr();
        var inv = CultureInfo.InvariantCulture;
        try
        {
            // Target names are matched exactly. A Rune gives its character code as 整数, and 字符 from
            // an integer uses a checked cast, so a negative code or one above 65535 throws
            // OverflowException, which is caught and leaves r null.
            r = a[1].Str() switch
            {
                "整数" => v.Tp switch
                {
                    TP.Int or TP.Float => new(TP.Int, (int)v.Float()),
                    TP.Str when int.TryParse(s, inv, out var i) => new(TP.Int, i),
                    TP.Bool => new(TP.Int, v.Bool() ? 1 : 0),
                    TP.Rune => new(TP.Int, (int)v.Char()),
                    _ => null
                },
                "小数" => v.Tp switch
                {
                    TP.Int or TP.Float => new(TP.Float, v.Float()),
                    TP.Str when decimal.TryParse(s, NumberStyles.Float, inv, out var d) => new(TP.Float, d),
                    _ => null
                },
                "字符串" => new(TP.Str, s),
                "逻辑" => new(TP.Bool, v.ToBool()),
                "字符" => v.Tp switch
                {
                    TP.Int => new(TP.Rune, checked((char)v.Int())),
                    TP.Str when s.Length == 1 => new(TP.Rune, s[0]),
                    TP.Rune => v,
                    _ => null
                },
                _ => null
            };
        }
        catch (OverflowException) { }
        return r ?? Expr.Err("转换函数无法将" + s + "转换为" + a[1].Str());
    }
}

class DecimalRound() : CheckedNative(2)
{
    public override string Name { get; set; } = "保留小数";
    public override string Desc { get; set; } = "参数1-数字，参数2-整数，返回小数；保留参数2位小数，中间值远离零";
    /// <summary>
    /// AwayFromZero moves midpoints outward, so 2.5 rounded to 0 places gives 3 and -2.5 gives -3.
    /// </summary>
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o) => a[0].Tp is TP.Int or TP.Float && a[1].Tp == TP.Int
        ? new(TP.Float, Math.Round(a[0].Float(), a[1].Int(), MidpointRounding.AwayFromZero)) : null;
}

abstract class CodecNative() : CheckedNative(1)
{
    protected override Expr? Do(List<Expr> a, Ctx c, Obj? o)
    {
        // A second argument, when present, must be a string that names the encoding.
        if (a.Count > 1 && a[1].Tp != TP.Str) return null;
        Encoding e;
        // Without it UTF-8 is used; an unknown name makes GetEncoding throw ArgumentException,
        // which is reported as an unsupported encoding.
        try { e = a.Count > 1 ? Encoding.GetEncoding(a[1].Str()) : Encoding.UTF8; }
        catch (ArgumentException) { return Expr.Err(Name + "函数不支持编码" + a[1].Str()); }
        return Code(a[0], e);
    }
    protected abstract Expr? Code(Expr v, Encoding e);
}

class EncodeStr : CodecNative
{
    public override string Name { get; set; } = "编码字符串";
    public override string Desc { get; set; } = "参数1-字符串，参数2-字符串（可选），返回二进制；按参数2编码（默认utf-8）";
    /// <summary>
    /// Only a Str is encoded; any other type gives null and so a type error.
    /// </summary>
    protected override Expr? Code(Expr v, Encoding e) => v.Tp == TP.Str ? new(TP.Bin, e.GetBytes(v.Str())) : null;
}

class DecodeStr : CodecNative
{
    public override string Name { get; set; } = "解码字符串";
    public override string Desc { get; set; } = "参数1-二进制，参数2-字符串（可选），返回字符串；按参数2编码（默认utf-8）";
    /// <summary>
    /// Only Bin input is decoded; any other type gives a type error.
    /// </summary>
    protected override Expr? Code(Expr v, Encoding e) => v.Tp == TP.Bin ? new(TP.Str, e.GetString(v.Bin())) : null;
}
