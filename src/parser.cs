/*
 * Turns source text into a list of statement nodes in two passes: the constructor lexes the whole
 * text into tokens up front, and Parse walks that list by recursive descent using the shared
 * cursor p. Stmt handles 如果, 当, 返回 and @ function definitions, and everything else falls to Expr,
 * which climbs through the Levels table, then power, unary and postfix forms down to Primary.
 * Newline tokens end statements except while depth is above zero. Bracketed expressions raise
 * depth so that Peek skips newlines, and Block saves depth and resets it to zero for the braces it
 * parses.
 */
using System.Globalization;

namespace Qing.Lang
{
    /// <summary>
    /// NL tokens are kept because a line break ends a statement; End is appended once after the
    /// last token so lookahead always has a token to stop on.
    /// </summary>
    enum T { Name, Num, Str, Rune, Kw, Op, NL, End }

    /// <summary>
    /// S is the exact source slice of the token, V holds a ready literal Expr only for Num, Str and
    /// Rune, and Glued is true when no whitespace or newline separates the token from the one
    /// before it.
    /// </summary>
    record Tok(T K, string S, object? V, int Line, bool Glued);

    //词法与语法分析，得到语句树
    public class Parser
    {
        /// <summary>
        /// A run of letters is accepted only if one of these words matches at that position; the
        /// first match in array order wins.
        /// </summary>
        static readonly string[] Kws = { "真", "假", "空", "如果", "否则", "当", "返回" };
        /// <summary>
        /// Binary operator precedence from loosest to tightest; Bin(lv) parses level lv, and ^
        /// binds tighter than all of them in Pow.
        /// </summary>
        static readonly string[][] Levels = { new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", "<=", ">", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };
        readonly List<Tok> t;
        readonly string? src;
        /// <summary>
        /// p is the index of the current token; depth counts brackets open within the current block
        /// and makes Peek skip newlines while it is above zero.
        /// </summary>
        int p, depth;

        /// <summary>
        /// Lexing happens here, so an unclosed string or an unknown symbol throws from the
        /// constructor before Parse is called.
        /// </summary>
        public Parser(string code, string? src) { this.src = src; t = Lex(code); }

        static ScriptError Error(int line, string msg) => new ScriptError("第" + line + "行：" + msg);

        //字符串字面值中需要转义的字符返回其转义，否则返回null
        public static string? EscapeChar(char c) => c switch
        {
            '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t", '\b' => "\\b", '\f' => "\\f",
            _ => char.IsControl(c) ? "\\u" + ((int)c).ToString("X4") : null
        };

        /// <summary>
        /// Characters with no escape are copied as they are, so a tab becomes a backslash followed
        /// by t while plain letters pass through unchanged.
        /// </summary>
        public static string EscapeStr(string s) => string.Concat(s.Select(c => EscapeChar(c) ?? c.ToString()));

        //整数文本返回0，小数文本返回1，否则返回-1
        public static int IsNumberStr(string s)
        {
            // An integer within long range, optionally signed, gives 0; "1.5" or "1e3" fail this
            // check and pass the decimal one, giving 1. Padded text such as " 12" also gives 1,
            // because only NumberStyles.Float allows surrounding whitespace.
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _)) return 0;
            return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 1 : -1;
        }

        static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, line = 1;
            bool glued = false;
            // Call this only after i has moved past the token, since the text is cut as s[st..i];
            // setting glued makes the next token count as glued unless whitespace or a newline
            // clears it.
            void Add(T k, int st, object? v = null) { r.Add(new Tok(k, s[st..i], v, line, glued)); glued = true; }
            while (i < s.Length)
            {
                char c = s[i];
                int st = i;
                // The newline token records the line it ends before the counter moves on;
                // whitespace and newlines both clear glued, and a // comment runs up to the
                // newline without consuming it, so the NL token is still produced.
                if (c == '\n') { i++; glued = false; r.Add(new Tok(T.NL, "\n", null, line++, false)); }
                else if (char.IsWhiteSpace(c)) { i++; glued = false; }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '/') { while (i < s.Length && s[i] != '\n') i++; }
                else if (c is '#' or '@')
                {
                    // Names are # or @ followed by letters, digits or underscores, where letters
                    // include any Unicode letter; a bare # or @ has nothing after the prefix and
                    // is rejected.
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    if (i == st + 1) throw Error(line, "名称不完整");
                    Add(T.Name, st);
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                    // A dot is taken as a decimal point only when a digit follows it, so 1.5 is
                    // one number while a dot right after 1 is left for the symbol branch.
                    bool dot = i + 1 < s.Length && s[i] == '.' && char.IsDigit(s[i + 1]);
                    if (dot) { i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                    var n = decimal.Parse(s[st..i], CultureInfo.InvariantCulture);
                    // Whole numbers up to int.MaxValue become Int; anything with a decimal point,
                    // or larger, such as 3000000000, becomes Float holding the decimal value.
                    Add(T.Num, st, !dot && n <= int.MaxValue ? new Expr(TP.Int, (int)n) : new Expr(TP.Float, n));
                }
                else if (c is '"' or '\'')
                {
                    var sb = new System.Text.StringBuilder();
                    // Either quote opens a literal and only the same quote closes it; a newline or
                    // the end of text before the closing quote is an error.
                    for (i++; ; i++)
                    {
                        if (i >= s.Length || s[i] == '\n') throw Error(line, "字符串缺少结束引号");
                        if (s[i] == c) break;
                        if (s[i] != '\\') { sb.Append(s[i]); continue; }
                        if (++i >= s.Length) throw Error(line, "字符串缺少结束引号");
                        if (s[i] == 'u' && i + 4 < s.Length && int.TryParse(s.AsSpan(i + 1, 4), NumberStyles.HexNumber, null, out int u)) { sb.Append((char)u); i += 4; continue; }
                        sb.Append(s[i] switch { 'n' => '\n', 'r' => '\r', 't' => '\t', 'b' => '\b', 'f' => '\f', '"' or '\'' or '\\' or '/' => s[i], _ => throw Error(line, "未知的转义字符\\" + s[i]) });
                    }
                    // Steps past the closing quote, so the token slice includes both quotes.
                    i++;
                    // Single quotes must yield exactly one character after escapes, so '\n' is
                    // accepted and 'ab' or '' is not.
                    if (c == '\'' && sb.Length != 1) throw Error(line, "字符字面值必须是一个字符");
                    Add(c == '"' ? T.Str : T.Rune, st, c == '"' ? new Expr(TP.Str, sb.ToString()) : new Expr(TP.Rune, sb[0]));
                }
                else if (char.IsLetter(c))
                {
                    // Bare letters are valid only as the start of a keyword; matching is by
                    // prefix, so after 如果 is taken, any letters right after it are lexed again as
                    // a new word.
                    var kw = Kws.FirstOrDefault(k => string.CompareOrdinal(s, i, k, 0, k.Length) == 0) ?? throw Error(line, "未知的词：" + c);
                    i += kw.Length;
                    Add(T.Kw, st);
                }
                else
                {
                    // Two-character operators are tried first, so <= is one token rather than <
                    // followed by =.
                    i += i + 1 < s.Length && (s.Substring(i, 2) is "==" or "!=" or "<=" or ">=" or "&&" or "||") ? 2 : 1;
                    // Only the listed single characters are symbols, and a lone & or | is
                    // rejected, so they appear only doubled as && and ||.
                    if (!"=+-*/%^<>!&|()[]{},;".Contains(c) || s[st..i] is "&" or "|") throw Error(line, "未知的符号：" + s[st..i]);
                    Add(T.Op, st);
                }
            }
            // End carries the last line number, so errors at the end of text point there.
            r.Add(new Tok(T.End, "", null, line, false));
            return r;
        }

        Tok Peek()
        {
            // Skipped newlines are consumed for good by moving p, not just looked past; the End
            // token stops the loop because it is never NL.
            if (depth > 0) while (t[p].K == T.NL) p++;
            return t[p];
        }
        Tok Next() { var k = Peek(); p++; return k; }
        /// <summary>
        /// Only operator and keyword tokens match, so a string literal whose text is ( never counts
        /// as a bracket.
        /// </summary>
        bool Is(string s) { var k = Peek(); return k.K is T.Op or T.Kw && k.S == s; }
        void Expect(string s)
        {
            if (!Is(s)) throw Error(Peek().Line, "语法错误，缺少" + s);
            p++;
        }
        /// <summary>
        /// Unlike Peek, this skips newlines whatever depth is; it is used after an operator or = so
        /// an expression may continue on the next line.
        /// </summary>
        void SkipNL() { while (t[p].K == T.NL) p++; }
        /// <summary>
        /// A statement ends at a newline, at the end of text, at a semicolon, or inside a block at
        /// the closing brace, which is left for Block to consume.
        /// </summary>
        bool AtEnd(bool block) => Peek().K is T.NL or T.End || Is(";") || block && Is("}");

        public List<Node> Parse() => Stmts(false);

        List<Node> Stmts(bool block)
        {
            var l = new List<Node>();
            while (true)
            {
                var k = Peek();
                // Blank lines and stray semicolons between statements are skipped.
                if (k.K == T.NL || Is(";")) { p++; continue; }
                // Running out of tokens inside braces means the block was never closed.
                if (k.K == T.End && block) throw Error(k.Line, "语法错误，缺少}");
                if (k.K == T.End || block && Is("}")) return l;
                l.Add(Stmt());
                // Anything left after a complete statement on the same line, as in a b, is
                // reported as an unexpected token.
                if (!AtEnd(block)) throw Error(Peek().Line, "语法错误，意外的“" + Peek().S + "”");
            }
        }

        List<Node> Block()
        {
            // Depth is saved and zeroed so that newlines inside the braces separate statements,
            // then restored for the caller. Because Peek does not skip newlines at depth zero, the
            // { must be on the same line as the text before it.
            int d = depth;
            depth = 0;
            Expect("{");
            var b = Stmts(true);
            Expect("}");
            depth = d;
            return b;
        }

        Node Stmt()
        {
            var k = Peek();
            if (Is("如果")) return If();
            if (Is("当")) { p++; var c = Expr(); return new While(c, Block()); }
            // A bare 返回 at the end of a line, or before ; or }, carries a null value.
            if (Is("返回")) { p++; return new Ret(AtEnd(true) ? null : Expr()); }
            // An @ name is a definition only when IsDef finds a { right after its bracketed list;
            // otherwise it is parsed as an ordinary expression such as a call.
            if (k.K == T.Name && k.S[0] == '@' && IsDef())
            {
                // Skips the name and the opening bracket; parameters must be # names separated by
                // commas, and a trailing comma before ) is accepted.
                p += 2;
                var pars = new List<string>();
                while (!Is(")"))
                {
                    var n = Next();
                    if (n.K != T.Name || n.S[0] != '#') throw Error(n.Line, "函数的参数名必须以#开头");
                    pars.Add(n.S);
                    if (!Is(")")) Expect(",");
                }
                p++;
                return new Def(k.S, pars, Block(), src);
            }
            return Expr();
        }

        //@名(...)之后紧跟{时为函数定义
        bool IsDef()
        {
            // Looks ahead on the raw token list without moving p. The scan starts at the ( and
            // counts nesting until it balances, so @f(a(b)) { is still a definition; reaching End
            // first means the list never closes. Newlines are not skipped, so the { must follow
            // the ) on the same line.
            if (t[p + 1].S != "(" || t[p + 1].K != T.Op) return false;
            int i = p + 1, n = 0;
            do
            {
                if (t[i].K == T.End) return false;
                if (t[i].K == T.Op && t[i].S == "(") n++;
                if (t[i].K == T.Op && t[i].S == ")") n--;
                i++;
            } while (n > 0);
            return t[i].K == T.Op && t[i].S == "{";
        }

        Node If()
        {
            p++;
            var c = Expr();
            var then = Block();
            // Looks past newlines for 否则; if none follows, p goes back so that the newline still
            // ends the 如果 statement.
            int save = p;
            SkipNL();
            // 否则 如果 becomes a nested If that is the only statement of the else branch, so chains
            // of any length recurse.
            if (Is("否则")) { p++; return new If(c, then, Is("如果") ? new List<Node> { If() } : Block()); }
            p = save;
            return new If(c, then, null);
        }

        Node Expr()
        {
            var l = Bin(0);
            // Assignment is right associative: in a = b = c, the right side is parsed by a
            // recursive Expr call.
            if (!Is("=")) return l;
            var k = Next();
            // Only names and members may be assigned to; a call or a literal before = is an error.
            if (l is not (Name or Member)) throw Error(k.Line, "赋值的目标必须是名称或成员");
            SkipNL();
            return new Assign(l, Expr());
        }

        Node Bin(int lv)
        {
            if (lv == Levels.Length) return Pow();
            // Each level parses the next tighter level for its operands and loops while its own
            // operators follow, so operators are left associative: 1 - 2 - 3 groups as (1 - 2) -
            // 3, and in 1 + 2 * 3 the 2 * 3 node sits under the + node.
            var l = Bin(lv + 1);
            while (Peek().K == T.Op && Levels[lv].Contains(Peek().S))
            {
                var op = Next().S;
                // Newlines after an operator are skipped, but a newline before one still ends the
                // expression when depth is zero.
                SkipNL();
                l = new BinOp(op, l, Bin(lv + 1));
            }
            return l;
        }

        Node Pow()
        {
            var l = Unary();
            if (!Is("^")) return l;
            p++;
            SkipNL();
            // ^ recurses into itself on the right, which makes it right associative: 2 ^ 3 ^ 2 is
            // 2 ^ (3 ^ 2). Its left side comes from Unary, so -2 ^ 2 is (-2) ^ 2.
            return new BinOp("^", l, Pow());
        }

        /// <summary>
        /// Prefix - and ! nest, so !!x is two UnOp nodes.
        /// </summary>
        Node Unary() => Is("-") || Is("!") ? new UnOp(Next().S, Unary()) : Postfix();

        Node Postfix()
        {
            var e = Primary();
            while (true)
            {
                // A name token glued to what precedes it, as in x#len with no space, extends the
                // chain as a member access; with a space between them, the loop stops instead.
                var k = Peek();
                if (Is("("))
                {
                    p++;
                    // Inside the call brackets depth rises, so arguments may span lines.
                    depth++;
                    var args = new List<Node>();
                    var named = new List<(string, Node)>();
                    while (!Is(")"))
                    {
                        var n = Peek();
                        // A # name followed directly by = is a named argument; the check on t[p +
                        // 1] stops Expr from parsing it as an assignment.
                        if (n.K == T.Name && n.S[0] == '#' && t[p + 1].K == T.Op && t[p + 1].S == "=") { p += 2; named.Add((n.S, Expr())); }
                        else args.Add(Expr());
                        if (!Is(")")) Expect(",");
                    }
                    Expect(")");
                    depth--;
                    e = new Call(e, args, named);
                }
                else if (k.K == T.Name && k.Glued) { p++; e = new Member(e, k.S); }
                else return e;
            }
        }

        Node Primary()
        {
            var k = Next();
            switch (k.K)
            {
                case T.Num or T.Str or T.Rune:
                    var v = (Expr)k.V!;
                    // The literal is rebuilt with src attached rather than reusing the token's
                    // Expr.
                    return new Lit(new Expr(v.Tp, v.Val, src));
                case T.Name:
                    return new Name(k.S);
                case T.Kw when k.S is "真" or "假":
                    return new Lit(new Expr(TP.Bool, k.S == "真", src));
                case T.Kw when k.S == "空":
                    return new Lit(new Expr(TP.None, null, src));
                case T.Op when k.S == "(":
                    // A bracketed expression only raises depth and returns the inner node; no
                    // grouping node is made.
                    depth++;
                    var e = Expr();
                    Expect(")");
                    depth--;
                    return e;
                case T.Op when k.S == "[":
                    depth++;
                    var items = new List<Node>();
                    // Array and object literals accept a trailing comma, since the loop checks for
                    // the closing bracket before it requires a comma.
                    while (!Is("]"))
                    {
                        items.Add(Expr());
                        if (!Is("]")) Expect(",");
                    }
                    Expect("]");
                    depth--;
                    return new ArrLit(items, src);
                case T.Op when k.S == "{":
                    depth++;
                    var members = new List<(string, Node)>();
                    while (!Is("}"))
                    {
                        var n = Next();
                        // Object members are written #name = value; any other key form is an
                        // error.
                        if (n.K != T.Name || n.S[0] != '#') throw Error(n.Line, "对象的成员名必须以#开头");
                        Expect("=");
                        members.Add((n.S, Expr()));
                        if (!Is("}")) Expect(",");
                    }
                    Expect("}");
                    depth--;
                    return new ObjLit(members, src);
            }
            // Reaching End here means the text stopped in the middle of an expression.
            throw Error(k.Line, k.K == T.End ? "语法错误，代码不完整" : "语法错误，意外的“" + k.S.Trim() + "”");
        }
    }
}
