/*
 * Makes one left-to-right pass over the SQL, copying characters into a builder and writing '?' in
 * place of each string, hexadecimal or numeric literal. Every branch consumes a whole token.
 * Comments and bracketed or backtick identifiers are copied unchanged, and an unterminated one
 * runs to the end of the text. doubleQuotesAreStrings decides whether "..." is hidden as a literal
 * or copied one character at a time as an identifier. Null and empty input are returned as is.
 */
namespace Renbera.Agent.Instrumentation
{
    using System;
    using System.Text;

    /// <summary>
    /// Replaces string, hexadecimal and numeric literals in SQL text with '?', leaving
    /// comments, bracketed and backtick identifiers and parameter names untouched.
    /// </summary>
    public static class SqlObfuscator
    {
        public static string Obfuscate(string sql, bool doubleQuotesAreStrings)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            StringBuilder result = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    // A line comment is copied up to the newline, not including it. The default
                    // branch copies the newline itself.
                    int end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                    result.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                    result.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '[' || c == '`')
                {
                    char close = c == '[' ? ']' : '`';
                    // The identifier ends at the first closing character.
                    int end = sql.IndexOf(close, i + 1);
                    end = end < 0 ? sql.Length : end + 1;
                    result.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '\'' || (c == '"' && doubleQuotesAreStrings))
                {
                    // Drops a literal prefix such as N'Bob' or E'x', so "= N'Bob'" becomes "= ?".
                    // The check on the character before the prefix keeps keyword letters: "IN'a'"
                    // becomes "IN?", not "I?".
                    if (result.Length > 0
                        && IsStringPrefix(result[result.Length - 1])
                        && (result.Length == 1 || !IsIdentChar(result[result.Length - 2])))
                    {
                        result.Length--;
                    }

                    i = SkipQuoted(sql, i, c);
                    result.Append('?');
                }
                else if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X') && !PrecededByIdent(sql, i))
                {
                    // "0x1F" becomes one '?', and a bare "0x" also becomes '?'. PrecededByIdent
                    // keeps text such as "col0x1" unchanged.
                    i += 2;
                    while (i < sql.Length && IsHex(sql[i]))
                    {
                        i++;
                    }

                    result.Append('?');
                }
                else if (char.IsDigit(c) && !PrecededByIdent(sql, i))
                {
                    // Digits and dots are consumed together, so "3.14" gives one '?'. A leading
                    // minus is copied, so "-5" becomes "-?". Digits after an identifier or a
                    // parameter sigil stay unchanged, as in "t1", "@p1", ":p1" and "$1".
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                    {
                        i++;
                    }

                    // The exponent is consumed only when a digit follows, with an optional sign.
                    // "1e+05" becomes "?", while "1e" becomes "?e".
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        int exp = i + 1;
                        if (exp < sql.Length && (sql[exp] == '+' || sql[exp] == '-'))
                        {
                            exp++;
                        }

                        if (exp < sql.Length && char.IsDigit(sql[exp]))
                        {
                            i = exp;
                            while (i < sql.Length && char.IsDigit(sql[i]))
                            {
                                i++;
                            }
                        }
                    }

                    result.Append('?');
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns the index just past the closing quote, or the text length when the literal is
        /// unterminated. A doubled quote is an escape, so 'It''s' stays one literal.
        /// </summary>
        private static int SkipQuoted(string sql, int start, char quote)
        {
            int i = start + 1;
            while (i < sql.Length)
            {
                if (sql[i] == quote)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == quote)
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                // A backslash escapes the next character only inside double quotes. In single
                // quotes, 'a\' ends at its second quote.
                if (sql[i] == '\\' && quote == '"')
                {
                    i += 2;
                    continue;
                }
                i++;
            }
            return sql.Length;
        }

        private static bool PrecededByIdent(string sql, int i)
        {
            return i > 0 && (IsIdentChar(sql[i - 1]) || sql[i - 1] == '@' || sql[i - 1] == ':' || sql[i - 1] == '$');
        }

        private static bool IsIdentChar(char c)
        {
            // '#' counts as an identifier character, so digits in names such as "#temp1" are kept.
            return char.IsLetterOrDigit(c) || c == '_' || c == '#';
        }

        private static bool IsStringPrefix(char c)
        {
            return c == 'N' || c == 'n' || c == 'E' || c == 'e';
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }
}
