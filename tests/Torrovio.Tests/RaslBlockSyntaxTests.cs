using System;
using System.ComponentModel.Design;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Query;
using Torrovio.RASL.Design.BlockSyntaxCreators;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Xunit;

namespace Torrovio.Tests
{
    public class RaslBlockSyntaxTests
    {
        // a comment block of the designer as the syntax helper reads it: its text
        private class Comment : ICommentBlock
        {
            public string Text { get; set; }
            public int AnchoredPartId { get; set; }
        }

        [Fact]
        public void AnAnchoredCommentBlockBecomesItsCommentSyntaxOnce()
        {
            var helper = new CommentBlockSyntaxHelper();
            var block = new Comment { Text = "check the totals" };

            CommentBlockSyntax syntax = helper.CreateAnchoredCommentBlockSyntax(block, new IdentifierSyntax("Calc"));

            Assert.Equal("check the totals", syntax.Content);
            Assert.False(syntax.IsFreeFloating);
            Assert.Null(helper.CreateAnchoredCommentBlockSyntax(block, new IdentifierSyntax("Calc")));
            Assert.Throws<ArgumentNullException>(() => helper.CreateAnchoredCommentBlockSyntax(null, null));
        }

        [Fact]
        public void AFreeFloatingCommentStandsFirstInTheEntryPointsBodyOnce()
        {
            var helper = new CommentBlockSyntaxHelper();
            var entryPoint = new EntryPointSyntax("Main");
            var automation = new BodySyntax(false);
            automation.Add(entryPoint);
            var block = new Comment { Text = "note" };

            helper.CreateFreeFloatingCommentBlockSyntax(block, automation);
            helper.CreateFreeFloatingCommentBlockSyntax(block, automation);

            var parts = entryPoint.Body.SyntaxParts;
            CommentBlockSyntax comment = parts.OfType<CommentBlockSyntax>().Single();
            Assert.True(comment.IsFreeFloating);
            Assert.Equal("note", comment.Content);
            Assert.Equal(parts.IndexOf(entryPoint.Body.OpenBrace) + 1, parts.IndexOf(comment));
        }

        [Fact]
        public void AQueryTheCompareOperatorsWroteIsReadBackIntoItsConditionsOrIntoNoneAtAll()
        {
            var city = new CompareOperandParameter { Name = "Data.City", Type = typeof(string) };
            string query = new NotStartsWithCompareOperator().GetCodeExpression(city, new CompareOperandLiteral("B\"er")) + " && "
                + new IsEqualCompareOperator().GetCodeExpression(city, new CompareOperandParameter { Name = "home", Type = typeof(string) })
                + " || Data.Zip == null";
            var parameters = new ParameterCollection { new Parameter { Name = "home" } };
            var parser = new LinqConditionParser();

            var conditions = parser.Parse(query, parameters).Cast<Condition>()
                .Select(c => $"{c.Id} {c.Field} {c.Relationship} {c.ExpectedValue} {c.IsParameter}").ToArray();

            Assert.Equal(new[] { "1 Data.City DoesNotStartWith B\"er False", "2 Data.City IsEqualTo home True", "3 Data.Zip IsNull  False" }, conditions);
            // a value that names no parameter leaves the whole query unread
            Assert.Empty(parser.Parse(query.Replace("(home)", "(away)"), parameters));
        }

        [Fact]
        public void EachUseKeyStatementOfAHostRestoresItsOwnKey()
        {
            var host = new Mock<ConnectableHost> { CallBase = true }.Object;
            var helper = new Mock<IConnectableHostHelperService>();
            helper.Setup(h => h.SetKeyInfos(host, It.IsAny<KeyInfo[]>())).Callback((ConnectableHost h, KeyInfo[] keys) => h.KeyInfos = new KeyInfoCollection(keys));
            var block = Mock.Of<IConnectionBlock>(b => b.ConnectableHost == host);
            var service = new UseKeyRestorationService(helper.Object);

            foreach (string key in new[] { "Account", "Region" })
            {
                var useKey = new UseKeySyntax(new IdentifierSyntax("Get"));
                useKey.AddAssignment(new AssignmentSyntax("KeyName", new IdentifierSyntax(key)));
                service.ApplyUseKeyToBlock(block, useKey, null);
            }

            Assert.Equal(new[] { "Account", "Region" }, host.KeyInfos.Cast<KeyInfo>().Select(k => k.KeyName));
        }

        [Fact]
        public void ATypeProxyWhoseTypeNoLongerResolvesIsWrittenWithItsStoredTypeName()
        {
            var fitting = Mock.Of<IFittingBlock>();
            var block = new Mock<IStandardConnectionBlock>();
            block.Setup(b => b.Connectable).Returns(Mock.Of<IConnectableTypeProxy>(p => p.InstanceName == "Total" && p.ProxiedTypeName == "Shop.Order, Shop"));
            block.Setup(b => b.GetBodyFittings()).Returns(new[] { fitting });
            var creator = new TypeProxyBlockSyntaxCreator(Mock.Of<ITypeResolutionService>());
            creator.Initialize(new Mock<ISyntaxCreationSession> { DefaultValue = DefaultValue.Mock }.Object,
                Mock.Of<IBlockSyntaxHelper>(h => h.GetAssignmentSyntax(fitting.InPort) == new IdentifierSyntax("Result")));
            var body = new BodySyntax(false);

            creator.CreateBlockSyntax(block.Object, null, body);

            Assert.Equal("Shop.Order, Shop", body.SyntaxParts.OfType<TypeProxySyntax>().Single().ProxiedType.Value);
        }
    }
}
