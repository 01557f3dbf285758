/*
 * Tree-walking evaluator. Run parses text into Node lists and runs them as a block; Call invokes a
 * Native or a script function. Statement nodes pass a shared ret flag by reference, so a return
 * deep inside if or while stops every enclosing Block up to the function body. Error values from
 * natives and operators are turned into ScriptError by Check, so failures travel as exceptions.
 */
namespace Qing.Lang
{
    //解释执行：运行代码文本与调用函数值两个入口
    public static class Interp
    {
        public static Expr Run(string code, Ctx ctx, string? src)
        {
            bool ret = false;
            // A top-level return just stops the run, and its value is the result.
            return Block(new Parser(code, src).Parse(), ctx, ref ret);
        }

        public static Expr Call(Expr f, List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (f.Tp == TP.Native)
            {
                Expr r;
                // Any other exception from a native is rethrown as ScriptError, which is the only
                // kind the prompt and Main need to report.
                try { r = ((Native)f.Val!).Run(args, ctx, obj, namedArgs); }
                catch (ScriptError) { throw; }
                catch (Exception e) { throw new ScriptError(e.Message); }
                return Check(r);
            }
            if (f.Tp != TP.Func) throw new ScriptError("调用的不是函数");
            var fn = (Func)f.Val!;
            var c = new Ctx(fn.Closure);
            // Missing arguments become none and extra positional ones are ignored. With parameters
            // (a, b) and one argument, b is none.
            for (int i = 0; i < fn.Params.Count; i++) c.PutNow(fn.Params[i], i < args.Count ? args[i] : Expr.NoneExpr);
            // Named arguments arrive as two-element arrays [name, value] built by the Call node.
            // They are bound after the positional ones, so they override them.
            foreach (var n in namedArgs ?? new()) c.PutNow(n.List![0].Str(), n.List[1]);
            bool ret = false;
            var v = Block(fn.Body, c, ref ret);
            // Without an explicit return a function yields none, even if its last statement had a
            // value.
            return ret ? v : Expr.NoneExpr;
        }

        internal static Expr Check(Expr e) => e.Tp == TP.Err ? throw new ScriptError(e.Str()) : e;

        internal static Expr Block(List<Node> body, Ctx c, ref bool ret)
        {
            Expr v = Expr.NoneExpr;
            foreach (var s in body)
            {
                v = s.Exec(c, ref ret);
                if (ret) break;
            }
            return v;
        }
    }

    public abstract class Node
    {
        /// <summary>
        /// Eval and Exec each default to the other, so every subclass must override at least one.
        /// Expressions override Eval; statements that pass on a return override Exec.
        /// </summary>
        public virtual Expr Eval(Ctx c) { bool ret = false; return Exec(c, ref ret); }
        public virtual Expr Exec(Ctx c, ref bool ret) => Eval(c);
    }

    class Lit(Expr v) : Node
    {
        /// <summary>
        /// A new wrapper is made on each evaluation, but Val is shared.
        /// </summary>
        public override Expr Eval(Ctx c) => new Expr(v.Tp, v.Val, v.Src);
    }

    class Name(string n) : Node
    {
        public string N = n;
        public override Expr Eval(Ctx c) => c.Get(N) ?? throw new ScriptError(N + "未定义");
    }

    class Member(Node o, string n) : Node
    {
        public string N = n;
        public Obj Target(Ctx c)
        {
            var e = o.Eval(c);
            return e.Tp == TP.Obj ? e.Obj() : throw new ScriptError("读取成员" + N + "的值不是对象");
        }
        public Expr Raw(Obj ob)
        {
            // Only the object's own map is searched, never its parent chain.
            lock (ob.Map) return ob.Map.TryGetValue(N, out var v) ? v : throw new ScriptError("成员" + N + "不存在");
        }
        public override Expr Eval(Ctx c)
        {
            var v = Raw(Target(c));
            return v.Tp == TP.Prop ? Interp.Check(((Prop)v.Val!).Qget(c)) : v;
        }
    }

    class Call(Node f, List<Node> args, List<(string, Node)> named) : Node
    {
        public override Expr Eval(Ctx c)
        {
            Obj? ob = null;
            Expr fn;
            // For a member call the object is evaluated once and passed as obj. Raw is used, so a
            // Prop is not read through Qget here. The callee is evaluated before the arguments,
            // which run left to right.
            if (f is Member m) fn = m.Raw(ob = m.Target(c));
            else fn = f.Eval(c);
            var a = args.Select(x => x.Eval(c)).ToList();
            var n = named.Count == 0 ? null : named.Select(x => new Expr(TP.Arr, new List<Expr> { new Expr(TP.Str, x.Item1), x.Item2.Eval(c) })).ToList();
            return Interp.Call(fn, a, c, ob, n);
        }
    }

    class ArrLit(List<Node> items, string? src) : Node
    {
        public override Expr Eval(Ctx c) => new Expr(TP.Arr, items.Select(x => x.Eval(c)).ToList(), src);
    }

    class ObjLit(List<(string, Node)> members, string? src) : Node
    {
        public override Expr Eval(Ctx c)
        {
            var o = new Obj(c);
            foreach (var (k, v) in members) o.PutNow(k, v.Eval(c));
            return new Expr(TP.Obj, o, src);
        }
    }

    class BinOp(string op, Node l, Node r) : Node
    {
        static readonly Dictionary<string, Func<List<Expr>, Ctx, Expr>> Ops = new()
        {
            ["+"] = Op.Add, ["-"] = Op.Sub, ["*"] = Op.Mul, ["/"] = Op.Div, ["%"] = Op.Mod, ["^"] = Op.Power,
            ["=="] = Op.Eq, ["!="] = Op.Ne, ["<"] = Op.Lt, ["<="] = Op.Le, [">"] = Op.Gt, [">="] = Op.Ge,
        };
        public override Expr Eval(Ctx c)
        {
            // The right side is skipped when the left decides the result, and the result is a Bool
            // rather than either operand.
            if (op == "&&") return new Expr(TP.Bool, l.Eval(c).ToBool() && r.Eval(c).ToBool());
            if (op == "||") return new Expr(TP.Bool, l.Eval(c).ToBool() || r.Eval(c).ToBool());
            // Both operands are evaluated, left first, before the operator function runs.
            return Interp.Check(Ops[op](new List<Expr> { l.Eval(c), r.Eval(c) }, c));
        }
    }

    class UnOp(string op, Node e) : Node
    {
        public override Expr Eval(Ctx c)
        {
            var a = new List<Expr> { e.Eval(c) };
            return Interp.Check(op == "-" ? Op.Neg(a, c) : Op.Not(a, c));
        }
    }

    class Assign(Node target, Node value) : Node
    {
        public override Expr Eval(Ctx c)
        {
            if (target is Name n)
            {
                var v = value.Eval(c);
                // Set rebinds the nearest enclosing definition, so assigning inside a function
                // changes an outer variable of the same name instead of shadowing it.
                c.Set(n.N, v);
                return v;
            }
            var m = (Member)target;
            // The target object is evaluated before the value expression.
            var ob = m.Target(c);
            var val = value.Eval(c);
            Expr? old;
            lock (ob.Map) ob.Map.TryGetValue(m.N, out old);
            // An existing Prop member receives the value through Qset instead of being replaced,
            // and Qset's result is returned.
            if (old?.Tp == TP.Prop) return Interp.Check(((Prop)old.Val!).Qset(val, c));
            ob.PutNow(m.N, val);
            return val;
        }
    }

    class Def(string name, List<string> pars, List<Node> body, string? src) : Node
    {
        public override Expr Eval(Ctx c)
        {
            // The current context becomes the closure, so the function sees later changes to names
            // in it.
            c.PutNow(name, new Expr(TP.Func, new Func(pars, body, c), src));
            return Expr.NoneExpr;
        }
    }

    class If(Node cond, List<Node> then, List<Node>? els) : Node
    {
        public override Expr Exec(Ctx c, ref bool ret)
        {
            // Branches and loop bodies run in the same context; no new scope is created.
            if (cond.Eval(c).ToBool()) return Interp.Block(then, c, ref ret);
            return els == null ? Expr.NoneExpr : Interp.Block(els, c, ref ret);
        }
    }

    class While(Node cond, List<Node> body) : Node
    {
        public override Expr Exec(Ctx c, ref bool ret)
        {
            while (cond.Eval(c).ToBool())
            {
                var v = Interp.Block(body, c, ref ret);
                if (ret) return v;
            }
            return Expr.NoneExpr;
        }
    }

    class Ret(Node? value) : Node
    {
        public override Expr Exec(Ctx c, ref bool ret)
        {
            var v = value?.Eval(c) ?? Expr.NoneExpr;
            ret = true;
            return v;
        }
    }
}
