/*
 * Parses the XQuery Update expressions: insert, delete, replace node, replace value, rename, and
 * the copy/modify/return transform. Each public method starts with the tokenizer on the
 * expression's opening keyword token, reads tokens through the supplied parser, builds the
 * matching expression and wraps it in a tracer. The transform is the most involved. Its copy
 * clauses become let bindings that are declared as range variables while the modify and return
 * clauses are parsed. Those bindings are then nested around a CopyModifyExpression and undeclared
 * once per clause.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace Saxon.Eej.ee.update
{
    public class UpdateParser
    {

        private UpdateParser()
        {
        }

        /// <summary>
        /// Called with the current token at "copy"; the loop below accepts repeated copy keywords,
        /// and each call also takes a comma-separated list of clauses.
        /// </summary>
        public static Expression parseTransformExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;

            IList<CopyClause> clauseList = new List<CopyClause>(4);

            while (t.currentToken == Token.COPY)
            {
                parseCopyClause(p, clauseList);
            }

            int tokenOffset = t.currentTokenStartOffset;
            p.expect(Token.MODIFY);
            // The tokenizer is reset to its default state after each keyword before the next token
            // is read, both here and after "return".
            t.setState(Tokenizer.DEFAULT_STATE);
            p.nextToken();
            Expression mexp = p.parseExprSingle();
            mexp = p.makeTracer(mexp, null);
            tokenOffset = t.currentTokenStartOffset;
            p.expect(Token.RETURN);
            t.setState(Tokenizer.DEFAULT_STATE);
            p.nextToken();
            Expression expr = p.parseExprSingle();
            expr = p.makeTracer(expr, null);

            // The revalidation mode comes from the query module, where a "declare revalidation"
            // prolog declaration may have set it.
            int revalidationMode = ((QueryModule)p.getStaticContext()).getRevalidationMode();
            Expression result = new CopyModifyExpression(mexp, expr, revalidationMode);

            Expression action = result;
            IList<Expression> copyOperations = new List<Expression>(clauseList.Count);
            // Walking backwards makes the first clause the outermost let. With clauses $a and $b,
            // i=1 wraps the CopyModifyExpression in let $b, then i=0 wraps that in let $a, while
            // copyOperations collects the references in the order [$b, $a].
            for (int i = clauseList.Count - 1; i >= 0; i--)
            {
                CopyClause clause = clauseList[i];
                LetExpression let = clause.binding;
                VariableReference var = new LocalVariableReference(let);
                copyOperations.Add(var);
                let.setAction(action);
                action = let;
            }
            ((CopyModifyExpression)result).setCopyBindings(Block.makeBlock(copyOperations));
            // Undeclares one range variable per clause, matching the declareRangeVariable calls in
            // parseCopyClause; this must wait until modify and return are parsed so that both can
            // see the copied variables.
            for (int i = clauseList.Count - 1; i >= 0; i--)
            {
                p.undeclareRangeVariable();
            }
            // The location is the start offset of the first "copy" token.
            p.setLocation(action, offset);
            return p.makeTracer(action, null);
        }

        /// <summary>
        /// Each pass starts on the "copy" keyword or on a comma, which nextToken skips. The first
        /// clause's offset is the keyword's position, and any later clause's offset is the position
        /// of the token after its comma.
        /// </summary>
        private static void parseCopyClause(XPathParser p, IList<CopyClause> clauseList)
        {
            bool first = true;
            Tokenizer t = p.getTokenizer();
            do
            {
                CopyClause var = new CopyClause();
                if (first)
                {
                    var.offset = t.currentTokenStartOffset;
                }
                // The clause is added before it is parsed, so the list keeps source order, which
                // parseTransformExpression's backward loop depends on.
                clauseList.Add(var);
                p.nextToken();
                if (first)
                {
                    first = false;
                }
                else
                {
                    var.offset = t.currentTokenStartOffset;
                }

                p.expect(Token.DOLLAR);
                p.nextToken();
                p.expect(Token.NAME);
                string name = t.currentTokenValue;
                LetExpression let = new LetExpression();
                StructuredQName varName = p.makeStructuredQName(name, "");
                // Each copy variable holds exactly one node, the copy made by the CopyOf built
                // below.
                let.setRequiredType(SequenceType.SINGLE_NODE);
                let.setVariableQName(varName);
                var.binding = let;
                p.nextToken();
                p.expect(Token.ASSIGN);
                p.nextToken();
                Expression sequence = p.parseExprSingle();
                RoleDiagnostic role = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "copyModify", 0);
                role.setErrorCode("XUTY0013");
                // A source that is not exactly one node fails with XUTY0013, whether it holds a
                // non-node item or has the wrong count.
                Expression checker = CardinalityChecker.makeCardinalityChecker(
                        new ItemChecker(sequence, AnyNodeTest.getInstance(), role),
                        StaticProperty.EXACTLY_ONE, role);
                bool preserveNamespaces = ((QueryModule)p.getStaticContext()).isPreserveNamespaces();
                // The source is copied with Validation.STRIP and marked as a copy for update,
                // honouring the module's preserve-namespaces setting.
                CopyOf co = new CopyOf(checker, preserveNamespaces, Validation.STRIP, null, true);
                co.setCopyForUpdate(true);
                let.setSequence(co);
                // The variable is declared at once, so later clauses in the same list and the
                // modify and return clauses can refer to it.
                p.declareRangeVariable(let);
            } while (t.currentToken == Token.COMMA);
        }

        /// <summary>
        /// The position token is passed to InsertExpression as read: BEFORE, AFTER or INTO
        /// directly, or FIRST_INTO or LAST_INTO after "as"; any other token is reported through
        /// grumble.
        /// </summary>
        public static Expression parseInsertExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            p.nextToken();
            Expression sourceExpr = p.parseExprSingle();
            int op = t.currentToken;
            int posn = op;
            if (op == Token.AS)
            {
                p.nextToken();
                op = t.currentToken;
                if (op == Token.FIRST_INTO || op == Token.LAST_INTO)
                {
                    posn = op;
                }
                else
                {
                    p.grumble("Expected 'as first into' or 'as last into'");
                }
            }
            else if (op == Token.AFTER || op == Token.BEFORE || op == Token.INTO)
            {
                posn = op;
            }
            else
            {
                p.grumble("insert position must be one of: before | after | as first into | as last into | into");
            }
            p.nextToken();
            Expression targetExpr = p.parseExprSingle();
            QueryModule env = (QueryModule)p.getStaticContext();
            int constructionMode = env.getConstructionMode();
            bool inheritNamespaces = env.isInheritNamespaces();
            bool preserveNamespaces = env.isPreserveNamespaces();
            // Construction mode and the namespace inheritance and preservation flags are read from
            // the query module at parse time and stored in the expression.
            Expression result = new InsertExpression(sourceExpr, targetExpr, posn,
                                                       constructionMode,
                                                       inheritNamespaces,
                                                       preserveNamespaces);
            return p.makeTracer(result, null);
        }

        /// <summary>
        /// Everything after the keyword is parsed as one ExprSingle giving the nodes to delete.
        /// </summary>
        public static Expression parseDeleteExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            p.nextToken();
            Expression target = p.parseExprSingle();
            Expression del = new DeleteExpression(target);
            return p.makeTracer(del, null);
        }

        public static Expression parseReplaceNodeExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            p.nextToken();
            Expression target = p.parseExprSingle();
            p.expect(Token.WITH);
            p.nextToken();
            Expression replacement = p.parseExprSingle();
            QueryModule env = (QueryModule)p.getStaticContext();
            int constructionMode = env.getConstructionMode();
            bool inheritNamespaces = env.isInheritNamespaces();
            Expression result =
                new ReplaceNodeExpression(target, replacement, constructionMode, inheritNamespaces);
            return p.makeTracer(result, null);
        }

        /// <summary>
        /// The replacement is passed on unchanged; ReplaceValueExpression.typeCheck later turns it
        /// into a string.
        /// </summary>
        public static Expression parseReplaceValueExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            p.nextToken();
            Expression target = p.parseExprSingle();
            p.expect(Token.WITH);
            p.nextToken();
            Expression select = p.parseExprSingle();
            Expression repl = new ReplaceValueExpression(target, select);
            return p.makeTracer(repl, null);
        }

        public static Expression parseRenameExpression(XPathParser p)
        {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            QueryModule env = (QueryModule)p.getStaticContext();
            p.nextToken();
            Expression target = p.parseExprSingle();
            p.expect(Token.AS);
            p.nextToken();
            Expression nameExp = p.parseExprSingle();
            bool inheritNamespaces = env.isInheritNamespaces();
            // The module's namespace resolver and default element namespace are captured at parse
            // time and given to the expression together with the new-name expression.
            Expression result =
                new RenameExpression(target, nameExp, env.getNamespaceResolver(), env.getDefaultElementNamespace(), inheritNamespaces);
            return p.makeTracer(result, null);
        }

        /// <summary>
        /// Pairs a copy clause's let binding with the source offset recorded for it in
        /// parseCopyClause.
        /// </summary>
        private class CopyClause
        {
            public LetExpression binding;
            public int offset;
        }
    }

}
