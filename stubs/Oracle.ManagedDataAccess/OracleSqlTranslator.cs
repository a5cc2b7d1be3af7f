// Part of the ODP.NET stand-in (see OracleClient.cs): turns the Oracle SQL that src/ sends into SQL that
// PostgreSQL 15 with orafce (search path oracle, pg_catalog, public) runs with the same meaning. Only the Oracle
// syntax that PostgreSQL + orafce can't take is rewritten, each rule in a general form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSqlTranslator
    {
        private static readonly Regex oToken = new Regex(
            @"(?<c>--[^\n]*|/\*.*?\*/)|(?<s>'(?:[^']|'')*')|(?<q>""[^""]*"")|(?<o>\(\s*\+\s*\))|(?<x>::)|(?<b>:[A-Za-z0-9_#$]+)" +
            @"|(?<w>\s+)|(?<i>[A-Za-z_][A-Za-z0-9_$#]*)|(?<n>\d+(?:\.\d+)?|\.\d+)|(?<p><>|!=|<=|>=|\|\||.)",
            RegexOptions.Singleline | RegexOptions.Compiled);

        private static readonly HashSet<string> oClauseEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "WHERE", "GROUP", "ORDER", "HAVING", "CONNECT", "START", "UNION", "INTERSECT", "EXCEPT", "MINUS", "FETCH" };

        private static readonly HashSet<string> oSetOperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "UNION", "INTERSECT", "EXCEPT", "MINUS" };

        private static readonly HashSet<string> oNoAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "WHERE", "GROUP", "ORDER", "HAVING", "CONNECT", "START", "UNION", "INTERSECT", "EXCEPT", "MINUS", "FETCH",
          "JOIN", "LEFT", "RIGHT", "INNER", "FULL", "CROSS", "OUTER", "ON", "USING", "NATURAL" };

        /// <summary>A token, or a parenthesised group of them (Kind "g").</summary>
        private sealed class Node
        {
            public string Kind;
            public string Text;
            public List<Node> Items;

            public bool Is(string tcWord) => Kind == "i" && string.Equals(Text, tcWord, StringComparison.OrdinalIgnoreCase);
            public bool Blank => Kind == "w" || Kind == "c";
            public bool IsQuery => Kind == "g" && Items.FirstOrDefault(n => !n.Blank)?.Is("SELECT") == true;
            public override string ToString() => Kind == "g" ? "(" + Join(Items) + ")" : Text;
        }

        private static string Join(IEnumerable<Node> toNodes) => string.Concat(toNodes.Select(n => n.ToString()));

        /// <summary>Translates <paramref name="tcSql"/>; <paramref name="taBinds"/> gets the bind names in order of
        /// appearance, each replaced by $1, $2, ...</summary>
        public static string Translate(string tcSql, out List<string> taBinds)
        {
            var laTokens = new List<Node>();
            foreach (Match loMatch in oToken.Matches(tcSql ?? string.Empty))
            {
                string lcKind = new[] { "c", "s", "q", "o", "x", "b", "w", "i", "n", "p" }.First(k => loMatch.Groups[k].Success);
                laTokens.Add(new Node { Kind = lcKind, Text = loMatch.Value });
            }
            taBinds = new List<string>();
            RewriteTokens(laTokens, taBinds);
            int lnAt = 0;
            List<Node> laTree = Nest(laTokens, ref lnAt);
            RewriteGroup(laTree);
            return Join(laTree).TrimEnd().TrimEnd(';');
        }

        /// <summary>Rules that need only a token and its neighbours.</summary>
        private static void RewriteTokens(List<Node> taTokens, List<string> taBinds)
        {
            Node Next(int i) { for (int k = i + 1; k < taTokens.Count; k++) if (!taTokens[k].Blank) return taTokens[k]; return null; }
            for (int i = 0; i < taTokens.Count; i++)
            {
                Node loNode = taTokens[i];
                Node loNext = Next(i);
                if (loNode.Kind == "b")
                {
                    taBinds.Add(loNode.Text.Substring(1));
                    loNode.Text = "$" + taBinds.Count;
                }
                else if (loNode.Kind == "s" && loNode.Text == "''")
                {
                    loNode.Text = "NULL";      // Oracle reads '' as NULL
                }
                else if ((loNode.Is("SYSDATE") || loNode.Is("SYSTIMESTAMP")) && loNext?.Text != "(")
                {
                    loNode.Text = "sysdate()";
                }
                else if (loNode.Is("MINUS"))
                {
                    loNode.Text = "EXCEPT";
                }
                else if (loNode.Is("NUMBER"))
                {
                    loNode.Text = "numeric";
                }
                else if (loNode.Is("VARCHAR2") || loNode.Is("NVARCHAR2"))
                {
                    loNode.Text = "varchar";
                }
                else if ((loNode.Is("CHAR") || loNode.Is("BYTE")) && loNext?.Text == ")" && i > 0 && taTokens.Take(i).Last(n => !n.Blank).Kind == "n")
                {
                    loNode.Text = string.Empty;  // VARCHAR2(n CHAR)
                }
                else if ((loNode.Is("NEXTVAL") || loNode.Is("CURRVAL")) && i >= 2 && taTokens[i - 1].Text == ".")
                {
                    int lnStart = i - 2;
                    while (lnStart >= 2 && taTokens[lnStart - 1].Text == "." && taTokens[lnStart - 2].Kind == "i") lnStart -= 2;
                    string lcSequence = string.Concat(taTokens.Skip(lnStart).Take(i - 1 - lnStart).Select(n => n.Text));
                    taTokens.RemoveRange(lnStart, i - lnStart);
                    i = lnStart;
                    taTokens[i].Text = loNode.Text.ToLowerInvariant() + "('" + lcSequence + "')";
                }
            }
        }

        private static List<Node> Nest(List<Node> taTokens, ref int tnAt)
        {
            var laItems = new List<Node>();
            while (tnAt < taTokens.Count)
            {
                Node loNode = taTokens[tnAt++];
                if (loNode.Text == ")") return laItems;
                laItems.Add(loNode.Text == "(" ? new Node { Kind = "g", Items = Nest(taTokens, ref tnAt) } : loNode);
            }
            return laItems;
        }

        private static int nAlias;

        /// <summary>Rules that need the statement's structure, applied innermost first.</summary>
        private static void RewriteGroup(List<Node> taItems)
        {
            foreach (Node loNode in taItems.Where(n => n.Kind == "g")) RewriteGroup(loNode.Items);
            AliasDerivedTables(taItems);
            OuterJoins(taItems);
            HavingBeforeGroupBy(taItems);
            NumberLiteralsTakeFirstArgumentType(taItems);
            ListaggWithinGroup(taItems);
        }

        /// <summary>PostgreSQL 15 wants an alias on every derived table; Oracle does not.</summary>
        private static void AliasDerivedTables(List<Node> taItems)
        {
            bool llFrom = false;
            Node loPrevious = null;
            for (int i = 0; i < taItems.Count; i++)
            {
                Node loNode = taItems[i];
                if (loNode.Blank) continue;
                if (loNode.Is("FROM")) llFrom = true;
                else if (loNode.Kind == "i" && oClauseEnd.Contains(loNode.Text)) llFrom = false;
                if (llFrom && loNode.IsQuery && loPrevious != null && (loPrevious.Is("FROM") || loPrevious.Is("JOIN") || loPrevious.Text == ","))
                {
                    Node loNext = taItems.Skip(i + 1).FirstOrDefault(n => !n.Blank);
                    if (loNext == null || loNext.Text == "," || loNext.Kind == "i" && oNoAlias.Contains(loNext.Text))
                        taItems.Insert(i + 1, new Node { Kind = "w", Text = " dt_" + (++nAlias) + " " });
                }
                loPrevious = loNode;
            }
        }

        /// <summary>Oracle's (+) outer joins in a comma join become ANSI LEFT JOINs, each conjunct that carries the (+)
        /// of a table moving into that table's ON clause.</summary>
        private static void OuterJoins(List<Node> taItems)
        {
            int lnStart = 0;
            for (int i = 0; i <= taItems.Count; i++)
            {
                if (i < taItems.Count && !(taItems[i].Kind == "i" && oSetOperators.Contains(taItems[i].Text))) continue;
                List<Node> laBlock = taItems.GetRange(lnStart, i - lnStart);
                List<Node> laNew = OuterJoinBlock(laBlock);
                if (laNew != null)
                {
                    taItems.RemoveRange(lnStart, laBlock.Count);
                    taItems.InsertRange(lnStart, laNew);
                    i += laNew.Count - laBlock.Count;
                }
                lnStart = i + 1;
            }
        }

        private static bool HasMarker(IEnumerable<Node> toNodes) =>
            toNodes.Any(n => n.Kind == "o" || n.Kind == "g" && !n.IsQuery && HasMarker(n.Items));

        private static List<Node> OuterJoinBlock(List<Node> taBlock)
        {
            int lnFrom = taBlock.FindIndex(n => n.Is("FROM"));
            int lnWhere = taBlock.FindIndex(n => n.Is("WHERE"));
            if (lnFrom < 0 || lnWhere < lnFrom) return null;
            int lnEnd = taBlock.FindIndex(lnWhere + 1, n => n.Kind == "i" && oClauseEnd.Contains(n.Text));
            if (lnEnd < 0) lnEnd = taBlock.Count;
            List<Node> laWhere = taBlock.GetRange(lnWhere + 1, lnEnd - lnWhere - 1);
            if (!HasMarker(laWhere)) return null;

            // the conjuncts of the WHERE clause (the AND of a BETWEEN does not split)
            var laConjuncts = new List<List<Node>> { new List<Node>() };
            bool llBetween = false;
            foreach (Node loNode in laWhere)
            {
                if (loNode.Is("BETWEEN")) llBetween = true;
                if (loNode.Is("AND") && !llBetween) { laConjuncts.Add(new List<Node>()); continue; }
                if (loNode.Is("AND")) llBetween = false;
                laConjuncts[^1].Add(loNode);
            }

            // the FROM items and their aliases
            var laFrom = new List<List<Node>> { new List<Node>() };
            foreach (Node loNode in taBlock.GetRange(lnFrom + 1, lnWhere - lnFrom - 1))
            {
                if (loNode.Text == ",") laFrom.Add(new List<Node>()); else laFrom[^1].Add(loNode);
            }
            if (laFrom.Any(f => f.Any(n => n.Is("JOIN")))) return null;
            string AliasOf(List<Node> toItem) => toItem.LastOrDefault(n => n.Kind == "i" || n.Kind == "q")?.Text.Trim('"').ToUpperInvariant();
            List<string> laAliases = laFrom.Select(AliasOf).ToList();

            var loOuter = new Dictionary<int, List<string>>();
            var laInner = new List<string>();
            foreach (List<Node> laConjunct in laConjuncts)
            {
                string lcText = Join(laConjunct).Trim();
                if (!HasMarker(laConjunct)) { if (lcText.Length > 0) laInner.Add(lcText); continue; }
                Match loMarked = Regex.Match(lcText, @"([A-Za-z_][A-Za-z0-9_$#]*|""[^""]+"")\s*\.\s*(?:[A-Za-z_][A-Za-z0-9_$#]*|""[^""]+"")\s*\(\s*\+\s*\)");
                lcText = Regex.Replace(lcText, @"\(\s*\+\s*\)", string.Empty);
                int lnTable = loMarked.Success ? laAliases.IndexOf(loMarked.Groups[1].Value.Trim('"').ToUpperInvariant()) : -1;
                if (lnTable < 0) { laInner.Add(lcText); continue; }
                if (!loOuter.ContainsKey(lnTable)) loOuter[lnTable] = new List<string>();
                loOuter[lnTable].Add(lcText);
            }

            // inner tables first, then each outer table once every table its ON clause names is placed
            var loSql = new StringBuilder(" ");
            var laPlaced = new List<string>();
            for (int k = 0; k < laFrom.Count; k++)
            {
                if (loOuter.ContainsKey(k)) continue;
                loSql.Append(laPlaced.Count > 0 ? " CROSS JOIN " : string.Empty).Append(Join(laFrom[k]).Trim());
                laPlaced.Add(laAliases[k]);
            }
            var laWaiting = loOuter.Keys.OrderBy(k => k).ToList();
            while (laWaiting.Count > 0)
            {
                int lnNext = laWaiting.FirstOrDefault(k => laAliases.Where((a, j) => j != k && loOuter[k].Any(c => Regex.IsMatch(c, @"(?<![\w$#.])" + Regex.Escape(a) + @"\s*\.", RegexOptions.IgnoreCase))).All(laPlaced.Contains), laWaiting[0]);
                loSql.Append(laPlaced.Count > 0 ? " LEFT JOIN " : string.Empty).Append(Join(laFrom[lnNext]).Trim());
                if (laPlaced.Count > 0) loSql.Append(" ON ").Append(string.Join(" AND ", loOuter[lnNext]));
                else laInner.AddRange(loOuter[lnNext]);
                laPlaced.Add(laAliases[lnNext]);
                laWaiting.Remove(lnNext);
            }
            loSql.Append(' ');
            if (laInner.Count > 0) loSql.Append("WHERE ").Append(string.Join(" AND ", laInner)).Append(' ');

            var laNew = taBlock.GetRange(0, lnFrom + 1);
            laNew.Add(new Node { Kind = "w", Text = loSql.ToString() });
            laNew.AddRange(taBlock.GetRange(lnEnd, taBlock.Count - lnEnd));
            return laNew;
        }

        /// <summary>Oracle takes HAVING before GROUP BY; PostgreSQL wants the GROUP BY first.</summary>
        private static void HavingBeforeGroupBy(List<Node> taItems)
        {
            bool IsClause(Node n) => n.Kind == "i" && (oClauseEnd.Contains(n.Text) || n.Is("HAVING"));
            for (int lnHaving = taItems.FindIndex(n => n.Is("HAVING")); lnHaving >= 0;
                 lnHaving = taItems.FindIndex(lnHaving + 1, n => n.Is("HAVING")))
            {
                int lnGroup = taItems.FindIndex(lnHaving + 1, IsClause);
                if (lnGroup < 0 || !taItems[lnGroup].Is("GROUP")) continue;
                int lnEnd = taItems.FindIndex(lnGroup + 1, IsClause);
                if (lnEnd < 0) lnEnd = taItems.Count;
                List<Node> laGroup = taItems.GetRange(lnGroup, lnEnd - lnGroup);
                taItems.RemoveRange(lnGroup, laGroup.Count);
                laGroup.Add(new Node { Kind = "w", Text = " " });
                taItems.InsertRange(lnHaving, laGroup);
                lnHaving += laGroup.Count;
            }
        }

        /// <summary>NVL(x, 0) and DECODE(x, 3, ...): Oracle converts a number given as NVL's second argument or as a
        /// DECODE search value to the type of the first argument. Quoted, the number takes that type in PostgreSQL too.</summary>
        private static void NumberLiteralsTakeFirstArgumentType(List<Node> taItems)
        {
            for (int i = 0; i + 1 < taItems.Count; i++)
            {
                if (!taItems[i].Is("NVL") && !taItems[i].Is("DECODE")) continue;
                Node loArgs = taItems.Skip(i + 1).FirstOrDefault(n => !n.Blank);
                if (loArgs?.Kind != "g") continue;
                var laArgs = new List<List<Node>> { new List<Node>() };
                foreach (Node loNode in loArgs.Items.Where(n => !n.Blank))
                {
                    if (loNode.Text == ",") laArgs.Add(new List<Node>()); else laArgs[^1].Add(loNode);
                }
                if (laArgs[0].Count == 1 && "bsn".Contains(laArgs[0][0].Kind)) continue;  // no typed first argument
                for (int k = 1; k < laArgs.Count - (taItems[i].Is("NVL") ? 0 : 1); k += 2)
                {
                    List<Node> laArg = laArgs[k];
                    if (laArg.Count == 2 && laArg[0].Text == "-" && laArg[1].Kind == "n")
                    {
                        laArg[0].Text = string.Empty;
                        laArg[1].Text = "'-" + laArg[1].Text + "'";
                    }
                    else if (laArg.Count == 1 && laArg[0].Kind == "n") laArg[0].Text = "'" + laArg[0].Text + "'";
                }
            }
        }

        /// <summary>LISTAGG(x, sep) WITHIN GROUP (ORDER BY o): PostgreSQL writes the order inside the call, and as an
        /// analytic function (OVER) in the window, over the whole partition.</summary>
        private static void ListaggWithinGroup(List<Node> taItems)
        {
            for (int i = 0; i < taItems.Count; i++)
            {
                if (!taItems[i].Is("LISTAGG")) continue;
                List<int> laAt = new List<int>();
                for (int k = i + 1; k < taItems.Count && laAt.Count < 5; k++) if (!taItems[k].Blank) laAt.Add(k);
                if (laAt.Count < 4 || taItems[laAt[0]].Kind != "g" || !taItems[laAt[1]].Is("WITHIN") || !taItems[laAt[2]].Is("GROUP")
                    || taItems[laAt[3]].Kind != "g") continue;
                Node loArgs = taItems[laAt[0]], loOrder = taItems[laAt[3]];
                Node loOver = laAt.Count == 5 && taItems[laAt[4]].Is("OVER") ? taItems.Skip(laAt[4] + 1).FirstOrDefault(n => !n.Blank) : null;
                var laOrder = new List<Node> { new Node { Kind = "w", Text = " " } };
                laOrder.AddRange(loOrder.Items);
                if (loOver?.Kind == "g")
                {
                    laOrder.Add(new Node { Kind = "w", Text = " ROWS BETWEEN UNBOUNDED PRECEDING AND UNBOUNDED FOLLOWING" });
                    loOver.Items.AddRange(laOrder);
                }
                else loArgs.Items.AddRange(laOrder);
                taItems.RemoveRange(laAt[0] + 1, laAt[3] - laAt[0]);
            }
        }
    }
}
