using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Query;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Design services of the studio (200): the query conditions a query builder saves and reads back,
    /// and the registry of alternative automations.
    /// </summary>
    public class DesignServicesTests
    {
        [Fact]
        public void QueryConditionsSavedAndReadBackKeepTheirKinds()
        {
            var model = new QueryConditionBuilderModel
            {
                Conditions = new ObservableCollection<IQueryCondition>
                {
                    new ControlQueryConditionModel { Id = 1, ControlId = "txtName", ControlName = "Name", Value = "Ann", IgnoreCase = false, Relationship = CompareOperator.IsEqualTo },
                    new LinqConditionModel { Id = 2, ExpectedValue = "x", Relationship = CompareOperator.IsNotNull },
                },
            };
            Assert.Equal("1 AND 2", model.DefaultConditionalExpression);

            var read = JsonConvert.DeserializeObject<QueryConditionBuilderModel>(JsonConvert.SerializeObject(model));

            var control = Assert.IsType<ControlQueryConditionModel>(read.Conditions[0]);
            Assert.Equal(new object[] { 1, "txtName", "Name", "Ann", false, CompareOperator.IsEqualTo },
                new object[] { control.Id, control.ControlId, control.ControlName, control.Value, control.IgnoreCase, control.Relationship });
            var linq = Assert.IsType<LinqConditionModel>(read.Conditions[1]);
            Assert.Equal(new object[] { 2, "x", CompareOperator.IsNotNull }, new object[] { linq.Id, linq.ExpectedValue, linq.Relationship });
        }

        [Fact]
        public void AlternativeAutomationsResolveOneStepAndUnknownIdsToThemselves()
        {
            var registry = new AlternativeAutomationRegistry();
            registry.Register("AltA", "A");
            registry.Register("AltB", "B");
            registry.Register("AltAltA", "AltA");

            Assert.Equal(new[] { "A", "B", "AltA", "C" }, new[] { "AltA", "AltB", "AltAltA", "C" }.Select(registry.ResolveRealId));

            registry.Unregister("AltA");
            Assert.False(registry.IsRegistered("AltA"));
            Assert.Equal("AltA", registry.ResolveRealId("AltA"));
            Assert.Throws<ArgumentNullException>(() => registry.Register(" ", "A"));
            Assert.Throws<ArgumentNullException>(() => registry.ResolveRealId(""));
        }
    }
}
