// Part of the ODP.NET stand-in (see OracleClient.cs): turns the Oracle SQL that src/ sends into SQL that
// PostgreSQL 15 with orafce (search path public, oracle, pg_catalog) runs with the same meaning. Only the Oracle
// syntax that PostgreSQL + orafce can't take is rewritten, each rule in a general form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Nothing in ODP.NET matches this class: the real provider sends command text to the Oracle
    /// server as written, while this stub rewrites it so that PostgreSQL can run it.
    /// </summary>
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

        /// <summary>The nodes between the commas of a list (FROM items, a call's arguments).</summary>
        private static List<List<Node>> SplitAtCommas(IEnumerable<Node> toNodes)
        {
            var laParts = new List<List<Node>> { new List<Node>() };
            foreach (Node loNode in toNodes)
            {
                if (loNode.Text == ",") laParts.Add(new List<Node>()); else laParts[^1].Add(loNode);
            }
            return laParts;
        }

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
                else if (loNode.Is("SYSDATE") && loNext?.Text != "(")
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
                else if (loNode.Is("VARCHAR2"))
                {
                    loNode.Text = "varchar";
                }
                else if (loNode.Is("CHAR") && loNext?.Text == ")" && i > 0 && taTokens.Take(i).Last(n => !n.Blank).Kind == "n")
                {
                    loNode.Text = string.Empty;  // VARCHAR2(n CHAR)
                }
                else if (loNode.Is("NEXTVAL") && i >= 2 && taTokens[i - 1].Text == ".")
                {
                    int lnStart = i - 2;
                    while (lnStart >= 2 && taTokens[lnStart - 1].Text == "." && taTokens[lnStart - 2].Kind == "i") lnStart -= 2;
                    string lcSequence = string.Concat(taTokens.Skip(lnStart).Take(i - 1 - lnStart).Select(n => n.Text));
                    taTokens.RemoveRange(lnStart, i - lnStart);
                    i = lnStart;
                    taTokens[i].Text = "nextval('" + lcSequence + "')";
                }
            }
            PackageFunctions(taTokens);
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
            TablesInParentheses(taItems);
            AliasDerivedTables(taItems);
            DecodeToCase(taItems);
            OuterJoins(taItems);
            ConnectBy(taItems);
            ParenlessFunctions(taItems);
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
        private static void OuterJoins(List<Node> taItems) => EachQueryBlock(taItems, OuterJoinBlock);

        /// <summary>Hands each query block between set operators to <paramref name="toRewrite"/>, and puts what it
        /// returns (null: no change) in the block's place.</summary>
        private static void EachQueryBlock(List<Node> taItems, Func<List<Node>, List<Node>> toRewrite)
        {
            int lnStart = 0;
            for (int i = 0; i <= taItems.Count; i++)
            {
                if (i < taItems.Count && !(taItems[i].Kind == "i" && oSetOperators.Contains(taItems[i].Text))) continue;
                List<Node> laBlock = taItems.GetRange(lnStart, i - lnStart);
                List<Node> laNew = toRewrite(laBlock);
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
            List<List<Node>> laFrom = SplitAtCommas(taBlock.GetRange(lnFrom + 1, lnWhere - lnFrom - 1));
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
    

        /// <summary>A packaged function called with its schema, schema.package.function(...), has no PostgreSQL
        /// form: it becomes schema.package__function(...), the name the schema gives the function.</summary>
        private static void PackageFunctions(List<Node> taTokens)
        {
            for (int i = 0; i + 5 < taTokens.Count; i++)
            {
                if (taTokens[i].Kind == "i" && taTokens[i + 1].Text == "." && taTokens[i + 2].Kind == "i" && taTokens[i + 3].Text == "."
                    && taTokens[i + 4].Kind == "i" && taTokens[i + 5].Text == "(" && (i == 0 || taTokens[i - 1].Text != "."))
                {
                    taTokens[i + 2].Text += "__" + taTokens[i + 4].Text;
                    taTokens.RemoveRange(i + 3, 2);
                }
            }
        }

        /// <summary>Oracle takes a table name in parentheses in FROM or a join, (name) alias; PostgreSQL does not.</summary>
        private static void TablesInParentheses(List<Node> taItems)
        {
            Node loPrevious = null;
            for (int i = 0; i < taItems.Count; i++)
            {
                Node loNode = taItems[i];
                if (loNode.Blank) continue;
                if (loNode.Kind == "g" && loPrevious != null && (loPrevious.Is("FROM") || loPrevious.Is("JOIN")))
                {
                    List<Node> laInner = loNode.Items.Where(n => !n.Blank).ToList();
                    if (laInner.Count > 0 && laInner.Count % 2 == 1 && laInner.Select((n, k) => k % 2 == 0 ? n.Kind == "i" && !n.Is("SELECT") : n.Text == ".").All(b => b))
                    {
                        taItems.RemoveAt(i);
                        taItems.InsertRange(i, loNode.Items);
                        i += loNode.Items.Count - 1;
                        loNode = laInner[^1];
                    }
                }
                loPrevious = loNode;
            }
        }

        private static readonly HashSet<string> oConditionWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "AND", "OR", "NOT", "IS", "NULL", "IN", "LIKE", "BETWEEN", "TRUE", "FALSE", "CASE", "WHEN", "THEN", "ELSE", "END", "ESCAPE" };

        /// <summary>A hierarchical query on one table, SELECT .. FROM t [a] [WHERE w] [START WITH s] CONNECT BY c, reads
        /// the table through a recursive WITH: the rows that meet s, then each row whose c holds with a row already read
        /// as PRIOR; w filters the result, as in Oracle.</summary>
        private static void ConnectBy(List<Node> taItems) => EachQueryBlock(taItems, ConnectByBlock);

        private static List<Node> ConnectByBlock(List<Node> taBlock)
        {
            int After(int tnAt) { for (int k = tnAt + 1; k < taBlock.Count; k++) if (!taBlock[k].Blank) return k; return taBlock.Count; }
            int Find(string tcWord, string tcNext) => taBlock.FindIndex(n => n.Is(tcWord)) is int k && k >= 0 && After(k) < taBlock.Count && taBlock[After(k)].Is(tcNext) ? k : -1;
            int Body(int tnWord) => After(After(tnWord));
            int lnConnect = Find("CONNECT", "BY"), lnStartWith = Find("START", "WITH"), lnFrom = taBlock.FindIndex(n => n.Is("FROM"));
            if (lnConnect < 0 || lnFrom < 0) return null;
            int lnHier = lnStartWith >= 0 ? lnStartWith : lnConnect;
            int lnWhere = taBlock.FindIndex(lnFrom, lnHier - lnFrom, n => n.Is("WHERE"));
            int lnEnd = taBlock.FindIndex(lnHier, n => n.Is("GROUP") || n.Is("ORDER") || n.Is("HAVING"));
            if (lnEnd < 0) lnEnd = taBlock.Count;
            List<Node> laTable = taBlock.GetRange(lnFrom + 1, (lnWhere >= 0 ? lnWhere : lnHier) - lnFrom - 1).Where(n => !n.Blank).ToList();
            if (laTable.Count == 0 || laTable.Any(n => n.Text == "," || n.Is("JOIN"))) return null;
            bool llAlias = laTable.Count > 1 && laTable[^2].Text != ".";
            string lcAlias = laTable[^1].ToString(), lcTable = Join(llAlias ? laTable.Take(laTable.Count - 1) : laTable) + " " + lcAlias;
            string lcCondition = Prior(taBlock.GetRange(Body(lnConnect), lnEnd - Body(lnConnect)), lcAlias);
            string lcStartWith = lnStartWith < 0 ? string.Empty : " WHERE " + Join(taBlock.GetRange(Body(lnStartWith), lnConnect - Body(lnStartWith))).Trim();
            var laNew = taBlock.GetRange(0, lnFrom + 1);
            laNew.Add(new Node { Kind = "w", Text = " (WITH RECURSIVE cb_h AS (SELECT * FROM " + lcTable + lcStartWith + " UNION ALL SELECT " + lcAlias +
                ".* FROM " + lcTable + " JOIN cb_h ON " + lcCondition.Trim() + ") SELECT * FROM cb_h) " + lcAlias + " " });
            if (lnWhere >= 0) laNew.AddRange(taBlock.GetRange(lnWhere, lnHier - lnWhere));
            laNew.AddRange(taBlock.GetRange(lnEnd, taBlock.Count - lnEnd));
            return laNew;
        }

        /// <summary>The CONNECT BY condition for the join of a row with its parent cb_h: PRIOR's column is the parent's,
        /// every other column the row's (<paramref name="tcAlias"/>).</summary>
        private static string Prior(List<Node> taNodes, string tcAlias)
        {
            var loSql = new StringBuilder();
            bool llPrior = false;
            Node loPrevious = null;
            for (int i = 0; i < taNodes.Count; i++)
            {
                Node loNode = taNodes[i];
                Node loNext = taNodes.Skip(i + 1).FirstOrDefault(n => !n.Blank);
                if (loNode.Is("PRIOR")) { llPrior = true; continue; }
                if (loNode.Kind == "g") loSql.Append('(').Append(Prior(loNode.Items, tcAlias)).Append(')');
                else if (loNode.Kind == "i" && loPrevious?.Text != "." && loNext?.Text != "(" && !oConditionWords.Contains(loNode.Text) && Regex.IsMatch(loNode.Text, @"^[A-Za-z_][\w$#]*$"))
                {
                    if (loNext?.Text == ".") loSql.Append(llPrior ? "cb_h" : loNode.Text);
                    else loSql.Append(llPrior ? "cb_h." : tcAlias + ".").Append(loNode.Text);
                    if (loNext?.Text != ".") llPrior = false;
                }
                else
                {
                    loSql.Append(loNode.Text);
                    if (loNode.Kind == "i" && loPrevious?.Text == ".") llPrior = false;
                }
                if (!loNode.Blank) loPrevious = loNode;
            }
            return loSql.ToString();
        }

        /// <summary>DECODE(e, s1, r1, ..., [default]) becomes a CASE: orafce's DECODE wants one type for e and the
        /// searches and one for the results, where Oracle converts (a numeric column against an integer literal, ...);
        /// like DECODE, a NULL search matches a NULL e.</summary>
        private static void DecodeToCase(List<Node> taItems)
        {
            for (int i = 0; i < taItems.Count; i++)
            {
                if (!taItems[i].Is("DECODE") || (i > 0 && taItems[i - 1].Text == ".")) continue;
                int lnGroup = i + 1;
                while (lnGroup < taItems.Count && taItems[lnGroup].Blank) lnGroup++;
                if (lnGroup >= taItems.Count || taItems[lnGroup].Kind != "g") continue;
                List<string> laArgs = SplitAtCommas(taItems[lnGroup].Items).Select(Join).ToList();
                if (laArgs.Count < 3) continue;
                var loCase = new StringBuilder("CASE");
                int k = 1;
                for (; k + 1 < laArgs.Count; k += 2)
                    loCase.Append(" WHEN (").Append(laArgs[0].Trim()).Append(") IS NOT DISTINCT FROM (").Append(laArgs[k].Trim()).Append(") THEN ").Append(laArgs[k + 1].Trim());
                if (k < laArgs.Count) loCase.Append(" ELSE ").Append(laArgs[k].Trim());
                loCase.Append(" END");
                taItems.RemoveRange(i, lnGroup - i + 1);
                taItems.Insert(i, new Node { Kind = "g", Items = new List<Node> { new Node { Kind = "w", Text = loCase.ToString() } } });
            }
        }

        /// <summary>In a SELECT whose only FROM item is DUAL, a dotted name in the select list (schema.function,
        /// package.function) can only be a function call, which Oracle takes without parentheses: add them.</summary>
        private static void ParenlessFunctions(List<Node> taItems)
        {
            int lnSelect = -1;
            for (int i = 0; i < taItems.Count; i++)
            {
                if (taItems[i].Is("SELECT")) lnSelect = i;
                if (!taItems[i].Is("FROM") || lnSelect < 0) continue;
                List<Node> laRest = taItems.Skip(i + 1).Where(n => !n.Blank).Take(2).ToList();
                if (laRest.Count == 0 || !laRest[0].Is("DUAL") || laRest.Count > 1 && !(laRest[1].Kind == "i" && oClauseEnd.Contains(laRest[1].Text))) continue;
                for (int k = lnSelect + 1; k + 2 < i; k++)
                {
                    if (taItems[k].Kind != "i" || taItems[k].Is("DUAL") || taItems[k + 1].Text != "." || taItems[k + 2].Kind != "i" || k > 0 && taItems[k - 1].Text == ".") continue;
                    int lnEnd = k + 2;
                    while (lnEnd + 2 < i && taItems[lnEnd + 1].Text == "." && taItems[lnEnd + 2].Kind == "i") lnEnd += 2;
                    if (taItems.Skip(lnEnd + 1).FirstOrDefault(n => !n.Blank) is not { Kind: "g" }) taItems[lnEnd].Text += "()";
                    k = lnEnd;
                }
                lnSelect = -1;
            }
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

        /// <summary>NVL(x, 0): Oracle converts a number given as NVL's second argument to the type of the first argument.
        /// Quoted, the number takes that type in PostgreSQL too. (DECODE has become a CASE by then.)</summary>
        private static void NumberLiteralsTakeFirstArgumentType(List<Node> taItems)
        {
            for (int i = 0; i + 1 < taItems.Count; i++)
            {
                if (!taItems[i].Is("NVL")) continue;
                Node loArgs = taItems.Skip(i + 1).FirstOrDefault(n => !n.Blank);
                if (loArgs?.Kind != "g") continue;
                List<List<Node>> laArgs = SplitAtCommas(loArgs.Items.Where(n => !n.Blank));
                if (laArgs[0].Count == 1 && "bsn".Contains(laArgs[0][0].Kind)) continue;  // no typed first argument
                for (int k = 1; k < laArgs.Count; k += 2)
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

        /// <summary>LISTAGG(x, sep) WITHIN GROUP (ORDER BY o) OVER (w), the analytic form: PostgreSQL writes the order
        /// in the window, over the whole partition.</summary>
        private static void ListaggWithinGroup(List<Node> taItems)
        {
            for (int i = 0; i < taItems.Count; i++)
            {
                if (!taItems[i].Is("LISTAGG")) continue;
                List<int> laAt = new List<int>();
                for (int k = i + 1; k < taItems.Count && laAt.Count < 6; k++) if (!taItems[k].Blank) laAt.Add(k);
                if (laAt.Count < 6 || taItems[laAt[0]].Kind != "g" || !taItems[laAt[1]].Is("WITHIN") || !taItems[laAt[2]].Is("GROUP")
                    || taItems[laAt[3]].Kind != "g" || !taItems[laAt[4]].Is("OVER") || taItems[laAt[5]].Kind != "g") continue;
                taItems[laAt[5]].Items.Add(new Node { Kind = "w", Text = " " });
                taItems[laAt[5]].Items.AddRange(taItems[laAt[3]].Items);
                taItems[laAt[5]].Items.Add(new Node { Kind = "w", Text = " ROWS BETWEEN UNBOUNDED PRECEDING AND UNBOUNDED FOLLOWING" });
                taItems.RemoveRange(laAt[0] + 1, laAt[3] - laAt[0]);
            }
        }
    }
}
