/*
 * Wraps one member of a bound host object as a script-level property that the script reads as a
 * Float or Str expression and writes with a type check. Each class stores the owning Obj, the
 * BindAnno and the MemberInfo, and routes every read and write through the annotation's
 * GetTargetValue and SetTargetValue. The Float variants differ only in the numeric type they pass
 * on a write.
 */
using System.Reflection;
using System.Linq.Expressions;
using System.Reflection.Emit;
using CSScripting;
using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.IO;using System.Diagnostics;namespace Qing.Lang
{
    //
    // 通过反射等方法获取对象属性的类，如各种常见的对象属性，C#对象中的值类型属性等
    //

    public class CommonFloatMemberProp : Prop {    //这个就什么都不比较也不做转换，直接调用 GetTargetValue 和 SetTargetValue。SetTargetValue 在实参确保是 decimal 的情况下可以传 decimal。
        /// <summary>
        /// Supplies the read-only flag, the member name used in error messages and the accessors
        /// that do the actual reflection.
        /// </summary>
        public BindAnno anno;
        public MemberInfo member;
        public CommonFloatMemberProp(Obj obj, BindAnno anno, MemberInfo member) : base(obj) {
            this.anno = anno; this.member = member;
        }

        /// <summary>
        /// Boxes the member's current value into a Float expression, which carries a decimal.
        /// </summary>
        public override Expr Qget(Ctx ctx = null) {
            return new Expr(TP.Float, (decimal)(anno.GetTargetValue(obj, member) ?? 0d));
        }
        public override Expr Qset(Expr val, Ctx ctx = null) {
            // The read-only test runs before the type test, so a read-only member reports the
            // read-only error even for a value of the wrong type.
            if(anno.noSetter) {
                return Expr.Err("成员(" + anno.attr + ")为只读成员，不允许设值");
            }
            if(val.Tp == TP.Float) {
                anno.SetTargetValue(obj, member, val.Float());
            } else return Expr.Err("小数属性设值类型错误");
            // Returns the incoming expression, not a fresh read of the member.
            return val;
        }
    }

    /// <summary>
    /// Same as the decimal variant, except a write first narrows the decimal to double.
    /// </summary>
    public class CommonFloatMemberPropForDouble : Prop {
        public BindAnno anno;
        public MemberInfo member;
        public CommonFloatMemberPropForDouble(Obj obj, BindAnno anno, MemberInfo member) : base(obj) {
            this.anno = anno; this.member = member;
        }

        public override Expr Qget(Ctx ctx = null) {
            return new Expr(TP.Float, (decimal)(anno.GetTargetValue(obj, member) ?? 0d));
        }
        public override Expr Qset(Expr val, Ctx ctx = null) {
            if(anno.noSetter) {
                return Expr.Err("成员(" + anno.attr + ")为只读成员，不允许设值");
            }
            if(val.Tp == TP.Float) {
                anno.SetTargetValue(obj, member, (double)val.Float());
            } else return Expr.Err("小数属性设值类型错误");
            return val;
        }
    }
    /// <summary>
    /// Narrows to float on write, so precision can drop; 0.1 stored and read back may not equal
    /// 0.1.
    /// </summary>
    public class CommonFloatMemberPropForFloat : Prop {
        public BindAnno anno;
        public MemberInfo member;
        public CommonFloatMemberPropForFloat(Obj obj, BindAnno anno, MemberInfo member) : base(obj) {
            this.anno = anno; this.member = member;
        }

        public override Expr Qget(Ctx ctx = null) {
            return new Expr(TP.Float, (decimal)(anno.GetTargetValue(obj, member) ?? 0d));
        }
        public override Expr Qset(Expr val, Ctx ctx = null) {
            if(anno.noSetter) {
                return Expr.Err("成员(" + anno.attr + ")为只读成员，不允许设值");
            }
            if(val.Tp == TP.Float) {
                anno.SetTargetValue(obj, member, (float)val.Float());
            } else return Expr.Err("小数属性设值类型错误");
            return val;
        }
    }

    public class CommonStringMemberProp : Prop {
        public BindAnno anno;
        public MemberInfo member;
        public CommonStringMemberProp(Obj obj, BindAnno anno, MemberInfo member) : base(obj) {
            this.anno = anno; this.member = member;
        }

        public override Expr Qget(Ctx ctx = null) {
            // A null member value reads as the empty string.
            return new Expr(TP.Str, (string)(anno.GetTargetValue(obj, member) ?? ""));
        }
        public override Expr Qset(Expr val, Ctx ctx = null) {
            if(anno.noSetter) {
                return Expr.Err("成员(" + anno.attr + ")为只读成员，不允许设值");
            }
            // Only Str values are accepted; other values, even ones convertible to text, yield an
            // error and leave the member unchanged.
            if(val.Tp == TP.Str) {
                anno.SetTargetValue(obj, member, val.Str());
            } else return Expr.Err("字符串属性设值类型错误");
            return val;
        }
    }

}
