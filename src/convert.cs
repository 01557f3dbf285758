/*
 * Converts between interpreter values (Expr) and JSON text for the natives 转Json and 解析Json.
 * ToJson.toJson walks a value recursively and builds the text itself, while ParseJson hands the
 * text to System.Text.Json's JsonNode and JsonNode2Expr maps the node tree back to Expr. Object
 * keys are held in the Obj map with a leading '#': parsing adds it and serializing strips the
 * first character, so a JSON key "a" is stored as "#a" and written back as "a".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using Qing.Lang;

namespace Qing.Std
{
    //转Json函数，函数 参数1-任意，返回字符串；将参数1转换为Json字符串
    internal class ToJson : Native
    {
        public override string Name { get; set; } = "转Json";
        public override string Desc { get; set; } = "参数1-任意，返回字符串；将参数1转换为Json字符串";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            // Only the first argument is converted; any further arguments are ignored.
            if (args.Count > 0)
            {
                return new Expr(TP.Str, toJson(args[0]));
            }
            return Expr.Err("转Json函数参数不足");
        }

        /// <summary>
        /// Builds the JSON text by hand, handling each value type separately. Float is written with
        /// the invariant culture, so the decimal separator is always '.'.
        /// </summary>
        public static string toJson(Expr e)
        {
            switch (e.Tp)
            {
                case TP.Bool:
                    // Convert.ToString gives "True" or "False", which are lowered here to the JSON
                    // literals true and false.
                    return Convert.ToString(e.Bool()).ToLower();
                case TP.Int:
                    return Convert.ToString(e.Int());
                case TP.Float:
                    return e.Float().ToString(System.Globalization.CultureInfo.InvariantCulture);
                case TP.Rune:
                    // EscapeChar returns an escape sequence for characters that need one. On
                    // null, the character is written as is.
                    string? esc = Parser.EscapeChar(e.Char());
                    if (esc == null)
                    {
                        esc = e.Char().ToString();
                    }
                    return "\"" + esc + "\"";
                case TP.Str:
                    return "\"" + Parser.EscapeStr(e.Str()) + "\"";
                case TP.Arr:
                    StringBuilder sb = new StringBuilder();
                    sb.Append("[");
                    foreach (Expr ele in e.List!)
                    {
                        // Every element is followed by ", ", and the last two characters are
                        // trimmed only when there was at least one element. So a list of 1 and 2
                        // becomes "[1, 2]", and an empty list stays "[]".
                        sb.Append(toJson(ele) + ", ");
                    }
                    if(e.List.Count > 0)
                    {
                        sb.Remove(sb.Length - 2, 2);
                    }
                    sb.Append("]");
                    return sb.ToString();
                case TP.Obj:
                    StringBuilder sbo = new StringBuilder();
                    sbo.Append("{");
                    foreach (var p in e.Ctx().Map)
                    {
                        // Key[1..] drops the first character of the stored key, the '#' that
                        // JsonNode2Expr adds. Values recurse, so nested objects and arrays nest in
                        // the output.
                        sbo.Append("\"" + p.Key[1..] + "\": " + toJson(p.Value) + ", ");
                    }
                    if (e.Ctx().Map.Count > 0)
                    {
                        sbo.Remove(sbo.Length - 2, 2);
                    }
                    sbo.Append("}");
                    return sbo.ToString();
                // Any type not matched above, including None, is written as null.
                default:
                    // TP.None
                    return "null";
            }
        }
    }

    //解析Json，函数 参数1-字符串，返回任意；将参数1字符串解析为对应的数据
    internal class ParseJson : Native
    {
        public override string Name { get; set; } = "解析Json";
        public override string Desc { get; set; } = "参数1-字符串，返回任意；将参数1字符串解析为对应的数据";
        public override Expr Run(List<Expr> args, Ctx ctx, Obj obj = null!, List<Expr>? namedArgs = null)
        {
            // A missing or non-string argument gives an error value, not None.
            if (args.Count > 0 && args[0].Tp == TP.Str)
            {
                try
                {
                    string jsonStr = args[0].Str().Trim();
                    // Input that is empty or only whitespace yields None instead of a parse
                    // exception.
                    if(jsonStr == "")
                    {
                        return Expr.NoneExpr;
                    }
                    JsonNode? node = JsonNode.Parse(jsonStr);
                    // JsonNode.Parse returns null for the literal text null, which also maps to
                    // None.
                    if (node == null)
                    {
                        return Expr.NoneExpr;
                    }
                    return JsonNode2Expr(node);
                }catch (Exception ex)
                {
                    // Malformed JSON, and any exception thrown while converting nodes, becomes an
                    // error value carrying the exception message.
                    return Expr.Err("解析Json函数出错，" + ex.Message);
                }
            }
            else
            {
                return Expr.Err("解析Json函数参数错误");
            }
        }


        /// <summary>
        /// Recursively maps a JsonNode to an Expr. Arrays become Arr, objects become Obj in the
        /// user context, and leaf values are classified by their serialized JSON text. The result
        /// starts as None, so a leaf that matches no case below stays None.
        /// </summary>
        public static Expr JsonNode2Expr(JsonNode node)
        {
            Expr ret = new Expr(TP.None, 0);
            if (node is JsonArray jsonArray)
            {
                List<Expr>  newList= new List<Expr>();
                foreach (var e in jsonArray)
                {
                    // Null elements are passed on with `!` and read as None below.
                    newList.Add( JsonNode2Expr(e!));
                }
                ret.Tp = TP.Arr;
                ret.List = newList;
                return ret;
            }else if (node is JsonObject jsonObject)
            {
                // Each key gets a '#' prefix, which toJson strips again when it writes the object.
                Obj obj = new Obj(Env.UsrCtx);
                foreach (var kp in jsonObject)
                {
                    obj.Map["#" + kp.Key] = JsonNode2Expr(kp.Value!);
                }
                ret.Tp = TP.Obj;
                ret.Val = obj;
                return ret;
            }else
            {
                // A null node, which is a JSON null inside an array or object, is treated as the
                // text null.
                string str = node?.ToJsonString() ?? "null";
                // Leaf kinds are told apart by the token text: a leading quote means a string, and
                // true, false and null are matched as whole tokens.
                if (str[0] == '\"')
                {
                    ret.Tp = TP.Str;
                    // The node's string value, with its escape sequences decoded.
                    ret.Val = node.GetValue<string>();
                }
                else if (str == "true")
                {
                    ret.Tp = TP.Bool;
                    ret.Val = true;
                }
                else if (str == "false")
                {
                    ret.Tp = TP.Bool;
                    ret.Val = false;
                }
                else if (str == "null" || str =="undefined")
                {
                    ret.Tp = TP.None;
                }
                else
                {
                    // When Parser.IsNumberStr returns 0, the value becomes an Int through
                    // int.Parse. When it returns 1, the value becomes a decimal Float parsed with
                    // the invariant culture. Any other result leaves the None set at the start.
                    int numVal = Parser.IsNumberStr(str);
                    if(numVal == 0)
                    {
                        ret.Tp = TP.Int;
                        ret.Val = int.Parse(str);
                    }
                    else if(numVal == 1)
                    {
                        ret.Tp = TP.Float;
                        ret.Val = decimal.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                return ret;
            }
        }
    }

}
