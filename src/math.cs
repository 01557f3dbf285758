/*
 * Implements the math-library natives. Most Run methods check argument count and types first and
 * report problems as error values prefixed "#数学库@" and the function name, instead of throwing.
 * Numbers are either Int (int) or Float (decimal). Functions that rely on double-based System.Math
 * routines convert to double and then back to decimal. The random functions share one Random
 * instance and one lock, so seeding through 随机数种子 changes what later 随机数 calls produce. The trig
 * classes share one base and differ only in the name and function they pass in.
 */
using System;
using System.Collections.Generic;
using Qing.Lang;

namespace Qing.Std
{
    // 绝对值函数，函数 参数1-数字，返回数字；返回参数1数字的绝对值
    internal class MathAbs : Native
    {
        public override string Name { get; set; } = "绝对值";
        public override string Desc { get; set; } = "参数1-数字，返回数字；返回参数1数字的绝对值";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if(args.Count == 0)
            {
                return Expr.Err("#数学库@绝对值函数参数不足");
            }
            // The result keeps the argument's type: Int stays Int and Float stays Float. For
            // example, -3 gives 3 and -2.5 gives 2.5.
            if(args[0].Tp == TP.Int)
            {
                return new Expr(TP.Int, Math.Abs(args[0].Int()));
            }else if(args[0].Tp == TP.Float)
            {
                return new Expr(TP.Float, Math.Abs(args[0].Float()));
            }
            return Expr.Err("#数学库@绝对值函数参数类型错误");
        }
    }

    // 最大值函数，函数 参数1-数字数组，返回数字；返回参数1数字数组的最大值
    internal class MathMax : Native
    {
        public override string Name { get; set; } = "最大值";
        public override string Desc { get; set; } = "不定参数-数字，返回数字；传入任意个数的数字，返回其中的最大值";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@最大值函数参数不足");
            }
            int i = 0;
            int winner = 0;
            // Starting at decimal.MinValue lets the first number win the first comparison. Int and
            // Float values are compared together as decimals.
            decimal v = decimal.MinValue;
            // If the first argument is an array, its elements are searched and any further
            // arguments are ignored. Otherwise each argument is one candidate.
            if (args.Count > 0 && args[0].Tp == TP.Arr)
            {
                List<Expr> elements = args[0].List!;
                while (i < args[0].List!.Count)
                {
                    // One non-number anywhere, even after larger values have been seen, makes the
                    // whole call an error.
                    if (elements[i].Tp != TP.Int && elements[i].Tp != TP.Float)
                    {
                        return Expr.Err("#数学库@最大值函数参数类型错误");
                    }
                    if (elements[i].Tp == TP.Int)
                    {
                        // The strict > keeps the earliest of equal maxima, so among 2 and 2.0 the
                        // Int 2 is returned.
                        if (elements[i].Int() > v)
                        {
                            v = elements[i].Int();
                            winner = i;
                        }
                    }
                    else if (elements[i].Tp == TP.Float)
                    {
                        if (elements[i].Float() > v)
                        {
                            v = elements[i].Float();
                            winner = i;
                        }
                    }
                    i++;
                }
                // Only the index is tracked, so the winning element itself is duplicated and its
                // original type is kept. For example, [3, 3.5, 2] returns the Float 3.5.
                return elements[winner].Dup();
            }
            // The variadic path applies the same rules directly to the argument list.
            while (i < args.Count)
            {
                if (args[i].Tp != TP.Int && args[i].Tp != TP.Float)
                {
                    return Expr.Err("#数学库@最大值函数参数类型错误");
                }
                if (args[i].Tp == TP.Int)
                {
                    if (args[i].Int() > v)
                    {
                        v = args[i].Int();
                        winner = i;
                    }
                }
                else if (args[i].Tp == TP.Float)
                {
                    if (args[i].Float() > v)
                    {
                        v = args[i].Float();
                        winner = i;
                    }
                }
                i++;
            }
            //返回最大值的深克隆
            return args[winner].Dup();
        }
    }

    // 最小值函数，函数 参数1-数字数组，返回数字；返回参数1数字数组的最小值
    internal class MathMin : Native
    {
        public override string Name { get; set; } = "最小值";
        public override string Desc { get; set; } = "不定参数-数字，返回数字；传入任意个数的数字，返回其中的最小值";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@最小值函数参数不足");
            }
            int i = 0;
            int winner = 0;
            // This mirrors MathMax, starting from decimal.MaxValue and testing with <. Ties again
            // keep the earliest value, so 最小值(4, 1, 1.0) returns the Int 1.
            decimal v = decimal.MaxValue;
            if (args.Count > 0 && args[0].Tp == TP.Arr)
            {
                List<Expr> elements = args[0].List!;
                while (i < args[0].List!.Count)
                {
                    if (elements[i].Tp != TP.Int && elements[i].Tp != TP.Float)
                    {
                        return Expr.Err("#数学库@最小值函数参数类型错误");
                    }
                    if (elements[i].Tp == TP.Int)
                    {
                        if (elements[i].Int() < v)
                        {
                            v = elements[i].Int();
                            winner = i;
                        }
                    }
                    else if (elements[i].Tp == TP.Float)
                    {
                        if (elements[i].Float() < v)
                        {
                            v = elements[i].Float();
                            winner = i;
                        }
                    }
                    i++;
                }
                return elements[winner].Dup();
            }
            while (i < args.Count)
            {
                if (args[i].Tp != TP.Int && args[i].Tp != TP.Float)
                {
                    return Expr.Err("#数学库@最小值函数参数类型错误");
                }
                if (args[i].Tp == TP.Int)
                {
                    if (args[i].Int() < v)
                    {
                        v = args[i].Int();
                        winner = i;
                    }
                }
                else if (args[i].Tp == TP.Float)
                {
                    if (args[i].Float() < v)
                    {
                        v = args[i].Float();
                        winner = i;
                    }
                }
                i++;
            }
            // 返回最小值的深克隆
            return args[winner].Dup();
        }
    }

    // 向下取整函数，函数 参数1-小数，返回整数；返回参数1数字向下取整的整数
    internal class MathFloor : Native
    {
        public override string Name { get; set; } = "向下取整";
        public override string Desc { get; set; } = "参数1-小数，返回整数；返回参数1数字向下取整的整数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@向下取整函数参数不足");
            }
            // Only Float is accepted, and an Int argument is an error rather than being passed
            // through. Math.Floor rounds toward negative infinity, so -2.5 gives -3, and the
            // result is cast to Int.
            if (args[0].Tp == TP.Float)
            {
                return new Expr(TP.Int, (int)Math.Floor(args[0].Float()));
            }
            return Expr.Err("#数学库@向下取整函数参数错误");
        }
    }

    // 向上取整函数，函数 参数1-小数，返回整数；返回参数1数字向上取整的整数
    internal class MathCeil : Native
    {
        public override string Name { get; set; } = "向上取整";
        public override string Desc { get; set; } = "参数1-小数，返回整数；返回参数1数字向上取整的整数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@向上取整函数参数不足");
            }
            // Only Float is accepted. Math.Ceiling rounds toward positive infinity, so 2.1 gives 3
            // and -2.5 gives -2.
            if (args[0].Tp == TP.Float)
            {
                return new Expr(TP.Int, (int)Math.Ceiling(args[0].Float()));
            }
            return Expr.Err("#数学库@向上取整函数参数错误");
        }
    }

    // 四舍五入函数，函数 参数1-小数，返回整数；返回参数1数字四舍五入的整数
    internal class MathRound : Native
    {
        public override string Name { get; set; } = "四舍五入";
        public override string Desc { get; set; } = "参数1-小数，返回整数；返回参数1数字四舍五入的整数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@四舍五入函数参数不足");
            }
            if (args[0].Tp == TP.Float)
            {
                if(args.Count == 1) 
                {   
                    // AwayFromZero rounds halves outward, so 2.5 gives 3 and -2.5 gives -3, where
                    // the default midpoint rule of Math.Round would give 2 and -2.
                    return new Expr(TP.Int, (int)Math.Round(args[0].Float(), MidpointRounding.AwayFromZero));
                }else if(args.Count > 1 && args[1].Tp == TP.Int)
                {
                    // With an Int second argument, the value is rounded to that many decimal
                    // places and stays a Float. For example, 2.345 with 2 gives 2.35. A second
                    // argument of any other type falls through to the error below.
                    return new Expr(TP.Float, Math.Round(args[0].Float(), args[1].Int(), MidpointRounding.AwayFromZero));
                }
            }
            return Expr.Err("#数学库@四舍五入函数参数错误");
        }
    }

    // 求幂函数，函数 参数1-数字，参数2-数字，返回数字；返回参数1数字的参数2数字的幂
    internal class MathPow : Native
    {
        public override string Name { get; set; } = "乘方";
        public override string Desc { get; set; } = "参数1-数字，参数2-数字，返回数字；返回参数1数字的参数2数字的幂";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count < 2)
            {
                return Expr.Err("#数学库@乘方函数参数不足");
            }
            // Beyond the count check, all argument handling and the computation are left to
            // Op.Power, which receives the full argument list.
            return Op.Power(args, ctx);
        }
    }

    // 开平方根函数，函数 参数1-数字，返回数字；返回参数1数字开平方根的值
    internal class MathSqrt : Native
    {
        public override string Name { get; set; } = "平方根";
        public override string Desc { get; set; } = "参数1-数字，返回数字；返回参数1数字开平方根的值";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0)
            {
                return Expr.Err("#数学库@平方根函数参数不足");
            }
            if (args[0].Tp == TP.Int)
            {
                // Math.Sqrt works on double, so the result passes through double before it becomes
                // a decimal Float. For example, 9 gives 3 as a Float, not an Int.
                return new Expr(TP.Float, (decimal)Math.Sqrt(args[0].Int()));
            }
            else if (args[0].Tp == TP.Float)
            {
                return new Expr(TP.Float, (decimal)Math.Sqrt((double)args[0].Float()));
            }
            return Expr.Err("#数学库@平方根函数参数错误");
        }
    }

    // 随机数函数，@随机数种子重设其所用的生成器
    internal class MathRandom : Native
    {
        /// <summary>
        /// One generator is shared by every MathRandom call, and MathRandomSeed replaces it as a
        /// whole.
        /// </summary>
        internal static Random Rnd = new();
        /// <summary>
        /// Lk guards Rnd, because System.Random is not thread-safe and the seed function can swap
        /// the reference itself.
        /// </summary>
        internal static readonly object Lk = new();
        public override string Name { get; set; } = "随机数";
        public override string Desc { get; set; } = "参数1-整数（可省），参数2-整数（可省），返回数字；无参返回[0,1)的小数，一个参数返回[0,参数1)的整数，两个参数返回[参数1,参数2)的整数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Every argument must be an Int, and there may be at most two.
            if (args.Any(a => a.Tp != TP.Int) || args.Count > 2) return Expr.Err("#数学库@随机数函数参数类型错误");
            // With one argument, lo is 0 and hi is that argument. With two, lo is the first and hi
            // is the last. For example, (5) draws from [0,5) and (3,7) draws from [3,7).
            int lo = args.Count > 1 ? args[0].Int() : 0, hi = args.Count > 0 ? args[^1].Int() : 0;
            // The range must be non-empty, so (0), (4,4) and (7,3) are all errors.
            if (args.Count > 0 && lo >= hi) return Expr.Err("#数学库@随机数函数上限须大于下限");
            // With no arguments, NextDouble gives a Float in [0,1). The draw happens under the
            // lock, so it cannot interleave with a reseed.
            lock (Lk) return args.Count == 0 ? new Expr(TP.Float, (decimal)Rnd.NextDouble()) : new Expr(TP.Int, Rnd.Next(lo, hi));
        }
    }

    internal class MathRandomSeed : Native
    {
        public override string Name { get; set; } = "随机数种子";
        public override string Desc { get; set; } = "参数1-整数，返回空；以参数1为种子重设@随机数的生成器，同一种子给出同样的数";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count < 1 || args[0].Tp != TP.Int) return Expr.Err("#数学库@随机数种子函数参数类型错误");
            // The shared generator is replaced under the same lock, so the following 随机数 calls
            // follow the sequence of this seed.
            lock (MathRandom.Lk) MathRandom.Rnd = new Random(args[0].Int());
            return Expr.NoneExpr;
        }
    }

    // 三角函数，参数1-数字（弧度），返回小数；各类只差所用的函数f
    internal abstract class MathTrig(string name, Func<double, double> f) : Native
    {
        /// <summary>
        /// The name passed to the constructor becomes both the function name and part of the
        /// description, e.g. "sin".
        /// </summary>
        public override string Name { get; set; } = name;
        public override string Desc { get; set; } = $"参数1-数字（弧度），返回小数；返回参数1数字的{name}值";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            // Both Int and Float are accepted. The value is read with Float(), converted to double
            // for f, and the double result is converted back to decimal.
            if (args.Count < 1 || args[0].Tp is not (TP.Int or TP.Float)) return Expr.Err($"#数学库@{Name}函数参数类型错误");
            return new Expr(TP.Float, (decimal)f((double)args[0].Float()));
        }
    }

    /// <summary>
    /// Each subclass supplies only a name and a System.Math function. For example, MathSin on 0
    /// returns the Float 0.
    /// </summary>
    internal class MathTan() : MathTrig("tan", Math.Tan);
    internal class MathSin() : MathTrig("sin", Math.Sin);
    internal class MathCos() : MathTrig("cos", Math.Cos);
    internal class MathAtan() : MathTrig("atan", Math.Atan);
    internal class MathAsin() : MathTrig("asin", Math.Asin);
    internal class MathAcos() : MathTrig("acos", Math.Acos);
}
