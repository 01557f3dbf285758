/*
 * Tests the bridge to .NET. @运行原生脚本 compiles and runs C# text, converts its last value to a script
 * value, and exposes the BindAnno-marked members of returned objects. @加载动态库 registers Native
 * subclasses found in a compiled DLL.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Qing.ClassLibs;
using Qing.Lang;
using Xunit;

public class InteropTests
{
    /// <summary>
    /// Shared prefix: a class whose annotated members appear as 甲 to 己. 戊 is a getter-only property
    /// computed from A.
    /// </summary>
    const string Cls = """#p = @运行原生脚本("public class P { [BindAnno(\"甲\")] public double A = 1.5; [BindAnno(\"乙\")] public decimal B = 2.25m; [BindAnno(\"丙\")] public float C = 0.5f; [BindAnno(\"丁\")] public string D = \"x\"; [BindAnno(\"戊\")] public double E => A * 2; [BindAnno(\"己\")] public int N = 3; } new P()")""";

    [Fact]
    public void ScriptGivesValue() => Assert.Equal(3, Q.Run("""@运行原生脚本("1 + 2")""").Val.Int());

    [Fact]
    public void BoundObjectReadsAndSetsMembers()
    {
        // After the sets, 戊 follows the new A: 4.5 × 2 = 9. The last line returns #p so the .NET
        // object can be inspected.
        var (o, v) = Q.Run(Cls + "\n@显示(#p#甲, \",\", #p#乙, \",\", #p#丙, \",\", #p#丁)\n#p#甲 = 4.5\n#p#乙 = 1.1\n#p#丙 = 0.25\n#p#丁 = \"你好\"\n@显示(#p#甲, \",\", #p#乙, \",\", #p#丙, \",\", #p#丁, \",\", #p#戊)\n#p");
        Assert.Equal("1.5,2.25,0.5,x\n4.5,1.1,0.25,你好,9\n", o);
        // dynamic reads the wrapped object's fields to confirm that each set reached it in its own
        // numeric type.
        dynamic t = ((NetObj)v.Val!).Target;
        Assert.Equal(4.5, (double)t.A);
        Assert.Equal(1.1m, (decimal)t.B);
        Assert.Equal(0.25f, (float)t.C);
        Assert.Equal("你好", (string)t.D);
    }

    /// <summary>
    /// Read-only members reject every value, typed members reject values of the wrong kind, and 己
    /// is expected not to be reachable.
    /// </summary>
    [Theory]
    [InlineData("#p#戊 = 1.0", "成员(戊)为只读成员，不允许设值")]
    [InlineData("#p#戊 = \"a\"", "成员(戊)为只读成员，不允许设值")]
    [InlineData("#p#丁 = 3", "字符串属性设值类型错误")]
    [InlineData("#p#甲 = \"a\"", "小数属性设值类型错误")]
    [InlineData("#p#己", "成员#己不存在")]
    public void BoundObjectErrors(string line, string msg) => Assert.Equal(msg, Q.Err(Cls + "\n" + line));

    /// <summary>
    /// The error text includes the C# compiler diagnostic code.
    /// </summary>
    [Fact]
    public void CompileErrorCarriesCompilerMessage() => Assert.Contains("CS1733", Q.Err("""@运行原生脚本("1 +")"""));

    /// <summary>
    /// double, float and decimal all become Float, and char becomes Rune. byte[] becomes Bin and
    /// prints as base64. An Expr keeps its own type, and other objects become Obj.
    /// </summary>
    [Theory]
    [InlineData("null", TP.None, "空")]
    [InlineData("true", TP.Bool, "真")]
    [InlineData("2.5", TP.Float, "2.5")]
    [InlineData("2.5f", TP.Float, "2.5")]
    [InlineData("2.5m", TP.Float, "2.5")]
    [InlineData("'字'", TP.Rune, "字")]
    [InlineData("\\\"s\\\"", TP.Str, "s")]
    [InlineData("new byte[] { 1, 2 }", TP.Bin, "AQI=")]
    [InlineData("new Expr(TP.Int, 7)", TP.Int, "7")]
    [InlineData("new System.Text.StringBuilder()", TP.Obj, "{}")]
    public void ScriptValueConverted(string code, TP tp, string text)
    {
        var v = Q.Run("@运行原生脚本(\"" + code + "\")").Val;
        Assert.Equal((tp, text), (v.Tp, v.ToStr()));
    }

    [Fact]
    public void LoadedDllFunctionIsCalled()
    {
        var src = """
            using System.Collections.Generic;
            using Qing.Lang;
            public class Twice : Native
            {
                public override string Name { get; set; } = "加倍";
                public override string Desc { get; set; } = "";
                public override Expr Run(List<Expr> args, Ctx ctx, Obj? obj = null, List<Expr>? namedArgs = null) => new Expr(TP.Int, args[0].Int() * 2);
            }
            public abstract class Skipped : Native { }
            """;
        // References every assembly the test host trusts, so the source can use Qing.Lang.
        var refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator).Select(p => MetadataReference.CreateFromFile(p));
        var comp = CSharpCompilation.Create("Lib", [CSharpSyntaxTree.ParseText(src)], refs, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Enable));
        var dll = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Lib.dll");
        Assert.True(comp.Emit(dll).Success);
        // The loader returns the names it registered, and the abstract class is not among them.
        // @加倍(21) is then callable and gives 42.
        Assert.Equal("[\"@加倍\"]\n42\n", Q.Out("@显示(@加载动态库(\"" + dll + "\"))\n@显示(@加倍(21))"));
    }

    [Fact]
    public void MissingDllIsError() => Assert.StartsWith("动态库文件不存在", Q.Err("""@加载动态库("无此文件.dll")"""));
}
