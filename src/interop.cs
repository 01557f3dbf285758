/*
 * Lets scripts reach .NET code. LoadDll registers Native subclasses from an assembly into the
 * current context. RunCSharpScript evaluates C# text and converts the result into an Expr. Results
 * with no direct mapping go through NetObj.Bind, which wraps the object and exposes each annotated
 * field or property of a supported type as a Prop. BindAnno carries the script-side member name
 * and reads or writes the member on the wrapped target.
 */
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Qing.ClassLibs;
using Qing.Lang;

namespace Qing.Std
{
    class LoadDll : Native
    {
        public override string Name { get; set; } = "加载动态库";
        public override string Desc { get; set; } = "参数1-字符串，返回数组；加载参数1路径的.NET动态库，将其中的函数放入当前上下文，返回放入的函数名";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0 || args[0].Tp != TP.Str)
            {
                return Expr.Err("加载动态库函数的参数必须为字符串");
            }
            var path = Path.GetFullPath(args[0].Str());
            if (!File.Exists(path))
            {
                return Expr.Err("动态库文件不存在：" + path);
            }
            var names = new List<Expr>();
            foreach (var t in Assembly.LoadFrom(path).GetExportedTypes())
            {
                // Only concrete Native subclasses with a public parameterless constructor are
                // created; other exported types are skipped.
                if (t.IsAbstract || !t.IsSubclassOf(typeof(Native)) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                var n = (Native)Activator.CreateInstance(t)!;
                // Functions go into the calling context, not the standard one, and an existing
                // name is overwritten.
                ctx.PutNow("@" + n.Name, new Expr(n));
                names.Add(new Expr(TP.Str, "@" + n.Name));
            }
            return new Expr(TP.Arr, names);
        }
    }

    class RunCSharpScript : Native
    {
        public override string Name { get; set; } = "运行原生脚本";
        public override string Desc { get; set; } = "参数1-字符串，返回任意类型；运行参数1的C#脚本代码，返回脚本的值，其它.NET对象转为对象";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null)
        {
            if (args.Count == 0 || args[0].Tp != TP.Str)
            {
                return Expr.Err("运行原生脚本函数的参数必须为字符串");
            }
            var opts = ScriptOptions.Default.AddReferences(typeof(Expr).Assembly).AddImports("Qing.Lang");
            // The script is evaluated synchronously by blocking on the task. References and
            // imports let the script build Expr values itself, which are then returned unchanged.
            return CSharpScript.EvaluateAsync(args[0].Str(), opts).GetAwaiter().GetResult() switch
            {
                null => Expr.NoneExpr,
                bool b => new Expr(TP.Bool, b),
                int i => new Expr(TP.Int, i),
                decimal d => new Expr(TP.Float, d),
                double d => new Expr(TP.Float, (decimal)d),
                float f => new Expr(TP.Float, (decimal)f),
                string s => new Expr(TP.Str, s),
                char c => new Expr(TP.Rune, c),
                byte[] bs => new Expr(TP.Bin, bs),
                Expr e => e,
                var o => new Expr(TP.Obj, NetObj.Bind(o))
            };
        }
    }
}

namespace Qing.Lang
{
    public class BindAnno(string attr) : Attribute
    {
        public string attr = attr;
        public bool noSetter;
        public dynamic GetTargetValue(Obj obj, MemberInfo member)
        {
            // Throws if obj is not a NetObj, so these helpers only apply to members registered by
            // NetObj.Bind.
            var t = ((NetObj)obj).Target;
            return member is FieldInfo f ? f.GetValue(t) : ((PropertyInfo)member).GetValue(t);
        }
        public void SetTargetValue(Obj obj, MemberInfo member, object? value)
        {
            var t = ((NetObj)obj).Target;
            if (member is FieldInfo f) f.SetValue(t, value);
            else ((PropertyInfo)member).SetValue(t, value);
        }
    }
}

namespace Qing.ClassLibs
{
    //.NET对象：每个带BindAnno的成员以Prop放入，读写直达该对象
    public class NetObj(object target) : Obj
    {
        public object Target = target;

        public static NetObj Bind(object target)
        {
            var o = new NetObj(target);
            foreach (var m in target.GetType().GetMembers())
            {
                var a = m.GetCustomAttribute<BindAnno>();
                var p = m as PropertyInfo;
                // Only fields and properties have a type; for methods, events and nested types t
                // is null and they are skipped.
                var t = m is FieldInfo f ? f.FieldType : p?.PropertyType;
                if (a == null || t == null) continue;
                // A property without a public setter is flagged on its attribute.
                if (p != null && p.GetSetMethod() == null) a.noSetter = true;
                // Only decimal, double, float and string members get a Prop; annotated members of
                // other types are left out of the object.
                Prop? prop = t == typeof(decimal) ? new CommonFloatMemberProp(o, a, m)
                    : t == typeof(double) ? new CommonFloatMemberPropForDouble(o, a, m)
                    : t == typeof(float) ? new CommonFloatMemberPropForFloat(o, a, m)
                    : t == typeof(string) ? new CommonStringMemberProp(o, a, m) : null;
                // The member is stored under "#" plus the annotation's name, not the .NET member
                // name.
                if (prop != null) o.PutNow("#" + a.attr, new Expr(TP.Prop, prop));
            }
            return o;
        }
    }
}
