// Stand-in for SQL Server (see README): tokenizer and statement parser for the T-SQL the tools send.
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Data.SqlClient
{
    internal enum TokKind { Word, Quoted, String, Number, Hex, Var, Op, LParen, RParen, Comma, Semi, Dot }

    internal class Tok
    {
        public TokKind Kind;
        public string Text;
        public int Start, End;
        public string U => Kind == TokKind.Word ? Text.ToUpperInvariant() : null;
        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == TokKind.Op && Text == op;
        public override string ToString() => Text;
    }

    internal static class Lexer
    {
        public static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
                Tok t = new Tok();
                if ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    // An unclosed string makes SQL Server report an unclosed quotation mark; here
                    // the string silently runs to the end of the text.
                    while (i < s.Length)
                    {
                        if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    t.Kind = TokKind.String; t.Text = sb.ToString();
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    // In SQL Server, ]] inside a bracketed name stands for one ], and "" inside a
                    // double-quoted name stands for one "; here the first closing character always
                    // ends the name.
                    int e = s.IndexOf(close, i + 1);
                    if (e < 0) e = s.Length;
                    t.Kind = TokKind.Quoted; t.Text = s.Substring(i + 1, e - i - 1); i = e + 1;
                }
                else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                    t.Kind = TokKind.Hex; t.Text = s.Substring(start + 2, i - start - 2);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                    t.Kind = TokKind.Number; t.Text = s.Substring(start, i - start);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.Text = s.Substring(start, i - start);
                    t.Kind = c == '@' ? TokKind.Var : TokKind.Word;
                }
                else if (c == '(') { t.Kind = TokKind.LParen; t.Text = "("; i++; }
                else if (c == ')') { t.Kind = TokKind.RParen; t.Text = ")"; i++; }
                else if (c == ',') { t.Kind = TokKind.Comma; t.Text = ","; i++; }
                else if (c == ';') { t.Kind = TokKind.Semi; t.Text = ";"; i++; }
                else if (c == '.') { t.Kind = TokKind.Dot; t.Text = "."; i++; }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "+=" || two == "-=" || two == "||") { t.Text = two; i += 2; }
                    else { t.Text = c.ToString(); i++; }
                    t.Kind = TokKind.Op;
                }
                t.Start = start; t.End = i;
                list.Add(t);
            }
            return list;
        }
    }

    internal abstract class Stmt { }
    internal class SqlStmt : Stmt { public List<Tok> T; }
    internal class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    internal class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; public bool Loop; }
    internal class DeclareStmt : Stmt { public string Name; public List<Tok> Type, Init, TableCols; }
    internal class SetStmt : Stmt { public string Name; public string Op; public List<Tok> Expr; }
    internal class ExecStmt : Stmt { public List<Tok> T; }
    internal class UseStmt : Stmt { public string Db; }
    internal class ReturnStmt : Stmt { public List<Tok> Expr; }
    internal class CreateProcStmt : Stmt { public List<Tok> Name; public string Kind, Params, Body; }
    internal class NoopStmt : Stmt { }

    internal class Parser
    {
        static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE", "CREATE",
            "DROP", "TRUNCATE", "USE", "WHILE", "RETURN", "PRINT", "WITH", "ALTER", "COMMIT", "ROLLBACK", "GO"
        };

        readonly List<Tok> t;
        readonly string src;
        int p;

        public Parser(string text) { src = text; t = Lexer.Tokenize(text); }

        public List<Stmt> ParseAll()
        {
            var list = new List<Stmt>();
            while (true)
            {
                SkipSemis();
                if (p >= t.Count) break;
                list.Add(ParseStatement());
            }
            return list;
        }

        void SkipSemis() { while (p < t.Count && t[p].Kind == TokKind.Semi) p++; }
        Tok Peek(int o = 0) => p + o < t.Count ? t[p + o] : null;
        bool PeekIs(string w, int o = 0) => Peek(o) != null && Peek(o).Is(w);

        Stmt ParseStatement()
        {
            SkipSemis();
            Tok first = Peek();
            switch (first.U)
            {
                case "BEGIN":
                    if (PeekIs("TRAN", 1) || PeekIs("TRANSACTION", 1)) { p += 2; if (Peek() != null && Peek().Kind == TokKind.Word && !StmtStart.Contains(Peek().Text)) p++; return new NoopStmt(); }
                    {
                        p++;
                        var b = new BlockStmt();
                        while (true)
                        {
                            SkipSemis();
                            if (p >= t.Count) break;
                            if (PeekIs("END")) { p++; break; }
                            b.Body.Add(ParseStatement());
                        }
                        return b;
                    }
                case "IF":
                case "WHILE":
                    {
                        p++;
                        var s = new IfStmt { Loop = first.Is("WHILE"), Cond = ReadExpr() };
                        s.Then = ParseStatement();
                        int save = p;
                        SkipSemis();
                        if (!s.Loop && PeekIs("ELSE")) { p++; s.Else = ParseStatement(); }
                        else p = save;
                        return s;
                    }
                case "DECLARE":
                    {
                        p++;
                        var block = new BlockStmt();
                        while (true)
                        {
                            var d = new DeclareStmt { Name = t[p++].Text.Substring(1) };
                            if (PeekIs("AS")) p++;
                            if (PeekIs("TABLE"))
                            {
                                p++;
                                d.TableCols = ReadParens();
                            }
                            else
                            {
                                d.Type = new List<Tok>();
                                int depth = 0;
                                while (p < t.Count)
                                {
                                    Tok x = t[p];
                                    if (depth == 0 && (x.Kind == TokKind.Comma || x.IsOp("=") || x.Kind == TokKind.Semi || (x.Kind == TokKind.Word && StmtStart.Contains(x.Text)))) break;
                                    if (x.Kind == TokKind.LParen) depth++;
                                    if (x.Kind == TokKind.RParen) depth--;
                                    d.Type.Add(x); p++;
                                }
                                if (Peek() != null && Peek().IsOp("=")) { p++; d.Init = ReadExpr(true); }
                            }
                            block.Body.Add(d);
                            if (Peek() != null && Peek().Kind == TokKind.Comma) { p++; continue; }
                            break;
                        }
                        return block.Body.Count == 1 ? block.Body[0] : block;
                    }
                case "SET":
                    if (Peek(1) != null && Peek(1).Kind == TokKind.Var)
                    {
                        p++;
                        var s = new SetStmt { Name = t[p++].Text.Substring(1), Op = t[p++].Text };
                        s.Expr = ReadExpr();
                        return s;
                    }
                    ReadExpr();
                    return new NoopStmt();
                case "EXEC":
                case "EXECUTE":
                    p++;
                    return new ExecStmt { T = ReadExpr() };
                case "USE":
                    p++;
                    return new UseStmt { Db = t[p++].Text };
                case "RETURN":
                    p++;
                    return new ReturnStmt { Expr = ReadExpr() };
                case "PRINT":
                case "COMMIT":
                case "ROLLBACK":
                // GO is a batch separator for client tools, and SQL Server rejects it as a syntax
                // error when it is sent in a command; this stub reads it, and anything after it up
                // to the next statement word, as a statement that does nothing.
                case "GO":
                    p++;
                    ReadExpr();
                    return new NoopStmt();
                case "CREATE":
                case "ALTER":
                    {
                        int o = 1;
                        if (PeekIs("OR", 1)) o = 3;
                        Tok kind = Peek(o);
                        if (kind != null && (kind.Is("PROCEDURE") || kind.Is("PROC") || kind.Is("FUNCTION")))
                        {
                            p += o + 1;
                            var cp = new CreateProcStmt { Kind = kind.Is("FUNCTION") ? "F" : "P", Name = new List<Tok>() };
                            while (Peek() != null && (Peek().Kind == TokKind.Word || Peek().Kind == TokKind.Quoted || Peek().Kind == TokKind.Dot)) cp.Name.Add(t[p++]);
                            int ps = p;
                            int depth = 0;
                            while (p < t.Count && !(depth == 0 && t[p].Is("AS")))
                            {
                                if (t[p].Kind == TokKind.LParen) depth++;
                                if (t[p].Kind == TokKind.RParen) depth--;
                                p++;
                            }
                            cp.Params = p > ps ? src.Substring(t[ps].Start, t[p - 1].End - t[ps].Start) : "";
                            p++;
                            cp.Body = p < t.Count ? src.Substring(t[p].Start) : "";
                            p = t.Count;
                            return cp;
                        }
                        break;
                    }
            }
            return new SqlStmt { T = ReadGeneric() };
        }

        List<Tok> ReadParens()
        {
            var list = new List<Tok>();
            int depth = 0;
            do
            {
                Tok x = t[p++];
                if (x.Kind == TokKind.LParen) depth++;
                if (x.Kind == TokKind.RParen) depth--;
                list.Add(x);
            } while (depth > 0 && p < t.Count);
            return list;
        }

        /// <summary>Reads an expression or condition: up to the next statement at depth 0.</summary>
        List<Tok> ReadExpr(bool stopAtComma = false)
        {
            var list = new List<Tok>();
            int depth = 0, caseDepth = 0;
            while (p < t.Count)
            {
                Tok x = t[p];
                if (depth == 0)
                {
                    if (x.Kind == TokKind.Semi) break;
                    if (stopAtComma && x.Kind == TokKind.Comma) break;
                    if (x.Is("CASE")) caseDepth++;
                    else if (x.Is("END") && caseDepth > 0) caseDepth--;
                    else if (caseDepth == 0 && x.Kind == TokKind.Word && StmtStart.Contains(x.Text)) break;
                }
                if (x.Kind == TokKind.LParen) depth++;
                if (x.Kind == TokKind.RParen) depth--;
                list.Add(x); p++;
            }
            return list;
        }

        /// <summary>Reads one DML/DDL statement, keeping the keywords that continue it.</summary>
        List<Tok> ReadGeneric()
        {
            var list = new List<Tok>();
            string kind = t[p].U;
            bool seenSelect = kind == "SELECT", seenSet = false;
            int depth = 0, caseDepth = 0;
            list.Add(t[p++]);
            while (p < t.Count)
            {
                Tok x = t[p];
                if (depth == 0)
                {
                    if (x.Kind == TokKind.Semi) break;
                    if (x.Is("CASE")) caseDepth++;
                    else if (x.Is("END") && caseDepth > 0) caseDepth--;
                    else if (caseDepth == 0 && x.Kind == TokKind.Word && StmtStart.Contains(x.Text))
                    {
                        string prev = list[list.Count - 1].U;
                        bool go = false;
                        switch (x.U)
                        {
                            case "SELECT":
                                go = prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT"
                                    || ((kind == "INSERT" || kind == "WITH" || kind == "CREATE") && !seenSelect);
                                if (go) seenSelect = true;
                                break;
                            case "SET":
                                go = kind == "UPDATE" && !seenSet;
                                seenSet = true;
                                break;
                            case "WITH":
                                go = Peek(1) != null && Peek(1).Kind == TokKind.LParen;
                                break;
                            case "DELETE":
                            case "UPDATE":
                                go = prev == "ON";
                                break;
                        }
                        if (!go) break;
                    }
                }
                if (x.Kind == TokKind.LParen) depth++;
                if (x.Kind == TokKind.RParen) depth--;
                list.Add(x); p++;
            }
            return list;
        }
    }
}
