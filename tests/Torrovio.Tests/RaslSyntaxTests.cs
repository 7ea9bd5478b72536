using System;
using System.Drawing;
using System.Linq;
using Torrovio.RASL.Syntax;
using Xunit;

namespace Torrovio.Tests
{
    public class RaslSyntaxTests
    {
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void AnAutomationBuiltAsTheDesignerBuildsItIsWrittenAsRaslText()
        {
            var automation = new AutomationSyntax();
            var entryPoint = new EntryPointSyntax("Start");
            automation.Add(entryPoint, 0, true);

            var first = new AssignmentSyntax("Total", new NumericLiteralSyntax(1));
            entryPoint.Body.Add(first, 1, true);
            first.AddEndOfStatement();
            var second = new AssignmentSyntax(new IdentifierSyntax("Done"), new BooleanLiteralSyntax("True"));
            entryPoint.Body.Add(second, 1, true);
            second.AddEndOfStatement();

            var decision = new DecisionSyntax(new ParameterListSyntax());
            decision.ParameterList.AddParameter(new IdentifierSyntax("Answer"));
            entryPoint.Body.Add(decision, 1, true);
            decision.Body.Add(new CaseSyntax(new IdentifierSyntax("Yes")), 2, true);
            decision.Body.Add(new DefaultCaseSyntax(), 2, true);
            decision.Body.AddNewLine();
            entryPoint.Body.AddNewLine();

            Assert.Equal(
                "entryPoint Start()" + NL + "{" + NL +
                "\tTotal = 1;" + NL +
                "\tDone = true;" + NL +
                "\tdecision(Answer)" + NL + "{" + NL +
                "\t\tcase Yes :" + NL + "{}" + NL +
                "\t\tdefault:" + NL + "{}" + NL +
                "}" + NL +
                "}",
                automation.ToString());
            Assert.Single(decision.Cases);
            Assert.NotNull(decision.DefaultCase);
            Assert.Same(decision, decision.Body.Parent);
        }

        [Fact]
        public void ABodyStartsANewLineOnlyWhenItDoesNotEndWithOne()
        {
            var body = new BodySyntax();
            body.Add(new IdentifierSyntax("a"), 0, true);
            body.AddNewLine();
            body.Add(new IdentifierSyntax("b"), 0, true);
            body.Add(new IdentifierSyntax("c"));

            Assert.Equal("{" + NL + "a" + NL + "b c}", body.ToString());
            Assert.Same(body.CloseBrace, body.SyntaxParts.Last());
        }

        [Fact]
        public void CommentsOnTheRightOfAnAssignmentAreTheOnlyOnesItReturns()
        {
            var comment = new CommentBlockSyntax("why", false);
            var assignment = new AssignmentSyntax(new IdentifierSyntax("x"), new NumericLiteralSyntax(5), new[] { comment });
            var parameters = new ParameterListSyntax();
            parameters.AddParameter(assignment, new[] { new CommentBlockSyntax("before", true) });

            Assert.Equal("x = /*why*/ 5", assignment.ToString());
            Assert.Equal("(/*~before*/x = /*why*/ 5)", parameters.ToString());
            Assert.Same(comment, assignment.GetRightHandSideComments().Single());
            Assert.Empty(new AssignmentSyntax("y", new NullLiteralSyntax()).GetRightHandSideComments());
        }

        [Fact]
        public void TypedLiteralsReadTheTextTheParserAndTheDesignerHandOver()
        {
            var date = new DateTimeLiteralSyntax("\"2024-05-01T13:30:00\"");
            Assert.Equal(new DateTime(2024, 5, 1, 13, 30, 0), date.Value);
            Assert.Equal("(System.DateTime)\"2024-05-01T13:30:00.0000000\"", date.ToString());

            Assert.Equal(Color.Red, new ColorLiteralSyntax("\"Red\"").Value);
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), new ColorLiteralSyntax(Color.FromArgb(128, 1, 2, 3).ToString()).Value);
            Assert.Equal("(System.Drawing.Color)\"128, 1, 2, 3\"", new ColorLiteralSyntax(Color.FromArgb(128, 1, 2, 3)).ToString());

            Assert.False((bool)new BooleanLiteralSyntax("not a bool").Value);
        }

        [Fact]
        public void ABranchingStatementListsTheHandlersAndInitializerItHolds()
        {
            var loop = new ForLoopSyntax(new ParameterListSyntax(), new BodySyntax());
            Assert.Null(loop.Initializer);
            Assert.Empty(loop.OutEvents);

            var initializer = new InitializerSyntax();
            loop.SyntaxParts.InsertAfter(loop.Inputs, TriviaFactory.Space, initializer);
            loop.Body.Add(new EventHandlerSyntax("Yielded"), 1, true);
            loop.Body.Add(new CommentBlockSyntax("note", true), 1, true);

            Assert.Same(initializer, loop.Initializer);
            Assert.Equal("Yielded", loop.OutEvents.Single().EventName);
            Assert.StartsWith("forLoop() []" + NL + "{" + NL + "\ton (Yielded)", loop.ToString());
        }

        [Fact]
        public void ACatchListsOnlyTheOnHandlersOfItsOwnBody()
        {
            var catchSyntax = new CatchSyntax();
            var inner = new BodySyntax();
            inner.Add(new OnSyntax(new IdentifierSyntax("Nested")));
            catchSyntax.Body.Add(new OnSyntax(new IdentifierSyntax("KeyNotFoundException")), 1, true);
            catchSyntax.Body.Add(inner, 1, true);

            Assert.Equal("KeyNotFoundException", ((IdentifierSyntax)catchSyntax.OnHandlers.Single().ExceptionType).Value);
        }

        [Fact]
        public void ReplacingTrailingTriviaDropsTheTriviaInsideAndAfterTheNode()
        {
            var body = new BodySyntax();
            var assignment = new AssignmentSyntax("a", new NumericLiteralSyntax(1));
            assignment.SyntaxParts.AddSpace();
            body.Add(assignment);
            body.AddNewLine();
            body.AddNewLine();

            assignment.ReplaceTrailingTrivia(";");

            Assert.Equal("{a = 1;}", body.ToString());
        }
    }
}
