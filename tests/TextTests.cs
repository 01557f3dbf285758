/*
 * Runs short scripts through the language's built-in array, text, object, range, conversion,
 * encoding, collection and Json functions, and checks each run's printed output, final value or
 * error text against exact expected strings. The theories pass argument lists or whole scripts
 * through one shared assertion.
 */
using Qing.Lang;
using Xunit;

public class TextTests
{
    /// <summary>
    /// Both inserts change #a in place, so it ends as [0, 1, 2, 3, "四"]. Searching for 2.0 finds
    /// index 2, but searching for "2" gives -1. Number lookup matches across integer and decimal
    /// but not text.
    /// </summary>
    [Fact]
    public void ArrayJobsChangeTheArrayInPlace() => Assert.Equal("[0, 1, 2, 3, \"四\"]5四[1, 2]2-1\n",
        Q.Out("#a = [1, 2]\n@追加(#a, 3, \"四\")\n@插入(#a, 0, 0)\n@显示(#a, @取长度(#a), @取出(#a, 4), @切片(#a, 1, 3), @查找(#a, 2.0), @查找(#a, \"2\"))"));

    /// <summary>
    /// #s still prints "你好1!" after the insert and slice, so those calls return new strings.
    /// Splitting "a,b,,c" keeps the empty field, and trimming drops the spaces and the newline.
    /// </summary>
    [Fact]
    public void StringJobsGiveNewStrings() => Assert.Equal("你好1!4好你好们1!1!你好1!a+b+c2[\"a\", \"b\", \"\", \"c\"][x y]\n",
        Q.Out("#s = @追加(\"你好\", 1, '!')\n@显示(#s, @取长度(#s), @取出(#s, 1), @插入(#s, 2, \"们\"), @切片(#s, 2), #s, @替换(\"a-b-c\", \"-\", \"+\"), @查找(\"abcb\", \"cb\"), @分割(\"a,b,,c\", \",\"), \"[\", @裁切(\"  x y \\n\"), \"]\")"));

    [Fact]
    public void ObjectMemberAndCount() => Assert.Equal("小明2\n", Q.Out("#o = {#名 = \"小明\", #岁 = 3}\n@显示(@取出(#o, \"#名\"), @取长度(#o))"));

    /// <summary>
    /// Ranges stop before the end: one argument counts up from 0, a step of -3 counts down from 10
    /// to 1, and a start past the end gives an empty list.
    /// </summary>
    [Theory]
    [InlineData("3", "[0, 1, 2]")]
    [InlineData("1, 4", "[1, 2, 3]")]
    [InlineData("10, 0, -3", "[10, 7, 4, 1]")]
    [InlineData("5, 1", "[]")]
    public void Range(string args, string want) => Assert.Equal(want, Q.Run("@范围(" + args + ")").Val.ToStr());

    /// <summary>
    /// Converting to an integer cuts toward zero (-3.9 gives -3), trims spaces from text, turns
    /// true into 1 and a character into its code. An empty string becomes false.
    /// </summary>
    [Theory]
    [InlineData("-3.9, \"整数\"", TP.Int, "-3")]
    [InlineData("\" 42 \", \"整数\"", TP.Int, "42")]
    [InlineData("真, \"整数\"", TP.Int, "1")]
    [InlineData("'A', \"整数\"", TP.Int, "65")]
    [InlineData("\"1.5\", \"小数\"", TP.Float, "1.5")]
    [InlineData("2, \"小数\"", TP.Float, "2")]
    [InlineData("[1], \"字符串\"", TP.Str, "[1]")]
    [InlineData("\"\", \"逻辑\"", TP.Bool, "假")]
    [InlineData("65, \"字符\"", TP.Rune, "A")]
    [InlineData("\"字\", \"字符\"", TP.Rune, "字")]
    public void Cast(string args, TP tp, string want)
    {
        var v = Q.Run("@转换(" + args + ")").Val;
        Assert.Equal((tp, want), (v.Tp, v.ToStr()));
    }

    /// <summary>
    /// 2.345 rounds to 2.35 and -2.345 to -2.35, and an integer 2 prints with no decimals.
    /// </summary>
    [Fact]
    public void DecimalRoundHalvesAwayFromZero() => Assert.Equal("2.35 -2.35 2\n", Q.Out("@显示(@保留小数(2.345, 2), \" \", @保留小数(-2.345, 2), \" \", @保留小数(2, 1))"));

    /// <summary>
    /// The default encoding gives 6 bytes for two characters, as UTF-8 does; "utf-16" gives 4.
    /// </summary>
    [Fact]
    public void EncodeAndDecode() => Assert.Equal("6你好4hi\n",
        Q.Out("#b = @编码字符串(\"你好\")\n@显示(@取长度(#b), @解码字符串(#b), @取长度(@编码字符串(\"你好\", \"utf-16\")), @解码字符串(@编码字符串(\"hi\", \"ascii\"), \"ascii\"))"));

    [Fact]
    public void StrBuilder() => Assert.Equal("起1二三4\n0\n",
        Q.Out("#b = @创建缓冲字符串(\"起\")\n#b@追加(1, \"二\")@追加('三')\n@显示(#b@转字符串(), #b@取长度())\n#b@清空()\n@显示(#b@取长度())"));

    /// <summary>
    /// Keys compare as text, so setting "1" overwrites the value stored under 1. A second delete of
    /// "b" gives false, and "b" added again goes to the end of the key list.
    /// </summary>
    [Fact]
    public void HashMapKeysByTextInInsertionOrder() => Assert.Equal("壹空真真假2\n[\"1\", \"c\", \"b\"]\n",
        Q.Out("#h = @创建哈希表()\n#h@设置(1, \"一\")\n#h@设置(\"b\", 2)\n#h@设置(\"c\", 3)\n#h@设置(\"1\", \"壹\")\n@显示(#h@获取(1), #h@获取(\"z\"), #h@包含(\"b\"), #h@删除(\"b\"), #h@删除(\"b\"), #h@取长度())\n#h@设置(\"b\", 4)\n@显示(#h@所有键())"));

    /// <summary>
    /// Adding "1" after 1 gives false because both count as the same member.
    /// </summary>
    [Fact]
    public void HashSet() => Assert.Equal("真假真真真假1[2]\n",
        Q.Out("#s = @创建哈希集()\n@显示(#s@添加(1), #s@添加(\"1\"), #s@添加(2), #s@包含(2), #s@删除(1), #s@删除(1), #s@取长度(), #s@转数组())"));

    [Fact]
    public void StartsAndEndsWith()
    {
        Assert.Equal("真假真\n", Q.Out("@显示(@起于(\"你好\", \"你\"), @止于(\"你好\", \"你\"), @止于(\"你好\", \"好\"))"));
        Assert.Equal("@止于 函数参数错误", Q.Err("@止于(\"a\", 1)"));
    }

    [Fact]
    public void ParseJsonGivesTextAndNulls() => Assert.Equal("小明[1, null]空\n",
        Q.Out("#o = @解析Json(\"{\\\"名\\\": \\\"小明\\\", \\\"a\\\": null}\")\n@显示(#o#名, @解析Json(\"[1, null]\"), #o#a)"));

    [Fact]
    public void JsonRoundTrip()
    {
        var j = "{\"名\": \"小\\\"明\\n\\\\\", \"数\": [1, -2, 3.50, true, false, null], \"空\": {}, \"组\": []}";
        // The script must rebuild the exact text, keeping the escaped quote, newline and
        // backslash, 3.50 with its trailing zero, and the spacing.
        Assert.Equal(j, Q.Run("@转Json(@解析Json(\"" + Parser.EscapeStr(j) + "\"))").Val.Str());
    }

    /// <summary>
    /// Each message starts with the function name, and hash map or set methods add the type. -3.9
    /// converts without error, so 3000000000.5 fails because of its size.
    /// </summary>
    [Theory]
    [InlineData("@取长度()", "取长度函数参数不足")]
    [InlineData("@取长度(1)", "取长度函数参数类型错误")]
    [InlineData("@追加(1, 2)", "追加函数参数类型错误")]
    [InlineData("@插入([1], 2, 0)", "插入函数下标超出范围")]
    [InlineData("@取出(\"ab\", 2)", "取出函数下标超出范围")]
    [InlineData("@取出({#a = 1}, \"#b\")", "取出函数成员#b不存在")]
    [InlineData("@切片([1, 2], 2, 1)", "切片函数下标超出范围")]
    [InlineData("@替换(\"a\", 1, \"b\")", "替换函数参数类型错误")]
    [InlineData("@查找(\"abc\", 1)", "查找函数参数类型错误")]
    [InlineData("@分割(\"a\", 1)", "分割函数参数类型错误")]
    [InlineData("@裁切(1)", "裁切函数参数类型错误")]
    [InlineData("@范围(1, 5, 0)", "范围函数步长不能为零")]
    [InlineData("@转换(\"12x\", \"整数\")", "转换函数无法将12x转换为整数")]
    [InlineData("@转换(1, \"列表\")", "转换函数无法将1转换为列表")]
    [InlineData("@转换(3000000000.5, \"整数\")", "转换函数无法将3000000000.5转换为整数")]
    [InlineData("@保留小数(\"1\", 2)", "保留小数函数参数类型错误")]
    [InlineData("@编码字符串(\"a\", \"无此编码\")", "编码字符串函数不支持编码无此编码")]
    [InlineData("@解码字符串(\"a\")", "解码字符串函数参数类型错误")]
    [InlineData("@创建缓冲字符串(1)", "创建缓冲字符串函数参数类型错误")]
    [InlineData("@创建哈希表()@设置(1)", "哈希表@设置函数参数不足")]
    [InlineData("#f = @创建哈希集()@添加\n#f(1)", "哈希集@添加函数参数类型错误")]
    public void Mistakes(string code, string msg) => Assert.Equal(msg, Q.Err(code));
}
