/*
 * Implements the operator functions behind BinOp and UnOp. Each takes a two-element or one-element
 * argument list. Problems come back as error values rather than exceptions, and Interp.Check turns
 * them into script errors. Int-with-Int results pass through Fit, which keeps an Int only when the
 * decimal result is whole and within int range.
 */
namespace Qing.Lang
{
    //运算符，整数与整数得整数（溢出时为小数），与小数运算得小数
    public static class Op
    {
        static bool Num(Expr e) => e.Tp is TP.Int or TP.Float;

        /// <summary>
        /// Results outside int range or with a fraction become Float. For example 2147483647 + 1
        /// gives Float 2147483648, 7 / 2 gives Float 3.5 and 6 / 2 gives Int 3.
        /// </summary>
        static Expr Fit(decimal v) => v >= int.MinValue && v <= int.MaxValue && v == decimal.Truncate(v) ? new Expr(TP.Int, (int)v) : new Expr(TP.Float, v);

        static Expr Arith(List<Expr> a, string name, Func<decimal, decimal, decimal> f)
        {
            if (!Num(a[0]) || !Num(a[1])) return Expr.Err(name + "运算的类型错误");
            try
            {
                var r = f(a[0].Float(), a[1].Float());
                // A mixed Int and Float operation always gives Float, even when the value is
                // whole, so 1 + 1.0 is Float 2.
                return a[0].Tp == TP.Int && a[1].Tp == TP.Int ? Fit(r) : new Expr(TP.Float, r);
            }
            catch (OverflowException) { return Expr.Err(name + "运算的结果溢出"); }
        }

        static Expr Divide(List<Expr> a, string name, Func<decimal, decimal, decimal> f) =>
            Num(a[1]) && a[1].Float() == 0 ? Expr.Err("除数不能为零") : Arith(a, name, f);

        /// <summary>
        /// If either side is a string, both are joined as text, so "a" + 1 gives "a1".
        /// </summary>
        public static Expr Add(List<Expr> args, Ctx ctx) => args[0].Tp == TP.Str || args[1].Tp == TP.Str
            ? new Expr(TP.Str, args[0].ToStr() + args[1].ToStr()) : Arith(args, "加法", (x, y) => x + y);
        public static Expr Sub(List<Expr> args, Ctx ctx) => Arith(args, "减法", (x, y) => x - y);
        public static Expr Mul(List<Expr> args, Ctx ctx) => Arith(args, "乘法", (x, y) => x * y);
        public static Expr Div(List<Expr> args, Ctx ctx) => Divide(args, "除法", (x, y) => x / y);
        public static Expr Mod(List<Expr> args, Ctx ctx) => Divide(args, "取余", (x, y) => x % y);

        public static Expr Power(List<Expr> args, Ctx ctx)
        {
            Expr x = args[0], y = args[1];
            if (!Num(x) || !Num(y)) return Expr.Err("乘方运算的类型错误");
            try
            {
                if (x.Tp == TP.Int && y.Tp == TP.Int && y.Int() >= 0)
                {
                    decimal r = 1, b = x.Int();
                    // Exponentiation by squaring. For 3^5: e=5 gives r=3, b=9; e=2 gives b=81; e=1
                    // gives r=243. The base is not squared on the last step, which avoids an
                    // overflow that would not affect the result.
                    for (int e = y.Int(); e > 0; e >>= 1)
                    {
                        if ((e & 1) == 1) r *= b;
                        if (e > 1) b *= b;
                    }
                    return Fit(r);
                }
                // Negative or fractional exponents go through double. A NaN result such as
                // (-8)^0.5 fails the decimal cast and is reported as overflow.
                return new Expr(TP.Float, (decimal)Math.Pow((double)x.Float(), (double)y.Float()));
            }
            catch (OverflowException) { return Expr.Err("乘方运算的结果溢出"); }
        }

        /// <summary>
        /// Negation is computed as 0 - x, so an Int stays Int except for int.MinValue, which
        /// becomes Float 2147483648.
        /// </summary>
        public static Expr Neg(List<Expr> args, Ctx ctx) => Arith(new List<Expr> { new Expr(TP.Int, 0), args[0] }, "取负", (x, y) => x - y);
        public static Expr Not(List<Expr> args, Ctx ctx) => new Expr(TP.Bool, !args[0].ToBool());

        //数字按值比较，字符串、字符、逻辑与空按值比较，其余按引用比较
        public static bool Same(Expr x, Expr y)
        {
            // Int and Float compare by value across the two types, so 1 == 1.0 is true.
            if (Num(x) && Num(y)) return x.Float() == y.Float();
            if (x.Tp != y.Tp) return false;
            return x.Tp switch
            {
                TP.None => true,
                TP.Str or TP.Rune or TP.Bool => Equals(x.Val, y.Val),
                TP.Arr => ReferenceEquals(x.List, y.List),
                _ => ReferenceEquals(x.Val, y.Val)
            };
        }
        public static Expr Eq(List<Expr> args, Ctx ctx) => new Expr(TP.Bool, Same(args[0], args[1]));
        public static Expr Ne(List<Expr> args, Ctx ctx) => new Expr(TP.Bool, !Same(args[0], args[1]));

        static Expr Cmp(List<Expr> a, Func<int, bool> f)
        {
            if (Num(a[0]) && Num(a[1])) return new Expr(TP.Bool, f(a[0].Float().CompareTo(a[1].Float())));
            // Strings compare by ordinal character codes, with no culture rules. Mixing a string
            // with a number is a type error.
            if (a[0].Tp == TP.Str && a[1].Tp == TP.Str) return new Expr(TP.Bool, f(string.CompareOrdinal(a[0].Str(), a[1].Str())));
            return Expr.Err("比较运算的类型错误");
        }
        public static Expr Lt(List<Expr> args, Ctx ctx) => Cmp(args, r => r < 0);
        public static Expr Le(List<Expr> args, Ctx ctx) => Cmp(args, r => r <= 0);
        public static Expr Gt(List<Expr> args, Ctx ctx) => Cmp(args, r => r > 0);
        public static Expr Ge(List<Expr> args, Ctx ctx) => Cmp(args, r => r >= 0);
    }
}
