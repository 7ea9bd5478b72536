using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using RaltaRix;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class ComponentIdentityTests
    {
        [Fact]
        public void EqualityIsByOrdinalTextAndIgnoresProjectId()
        {
            var id = new ComponentIdentity(@"Automation-ABC\Button-XYZ");
            var same = new ComponentIdentity("Project-1", @"Automation-ABC\Button-XYZ");

            Assert.True(id == same);
            Assert.True(id.Equals((object)same));
            Assert.Equal(id.GetHashCode(), same.GetHashCode());
            Assert.True(id != new ComponentIdentity(@"automation-abc\button-xyz"));
            Assert.False(id == null);
            Assert.True((ComponentIdentity)null == null);
            Assert.True(ComponentIdentity.IsNullOrEmpty(null));
            Assert.True(ComponentIdentity.IsNullOrEmpty(new ComponentIdentity((string)null)));
            Assert.False(ComponentIdentity.IsNullOrEmpty(id));
            Assert.True(ComponentIdentity.Compare(null, id) < 0);
        }

        [Fact]
        public void UniqueIdSplitsIntoDesignComponentAndChild()
        {
            var child = new ComponentIdentity(@"Automation-ABC\Button-XYZ\Inner");
            Assert.Equal("Automation-ABC", child.ParentId.ToString());
            Assert.Equal(@"Button-XYZ\Inner", child.ChildId.ToString());

            // A design component id is its own parent and its own child; a child id is not.
            var design = new ComponentIdentity("Automation-ABC");
            Assert.Equal(design, design.ParentId);
            Assert.True(design.ParentId == design.ChildId);
            Assert.False(child.ParentId == child.ChildId);

            ComponentIdentity.SplitId(design, out ComponentIdentity designId, out ComponentIdentity internalId);
            Assert.True(ComponentIdentity.IsNullOrEmpty(designId));
            Assert.Equal(design, internalId);
            ComponentIdentity.SplitId(child, out designId, out internalId);
            Assert.Equal(child.ParentId, designId);
            Assert.Equal(child.ChildId, internalId);
        }

        [Fact]
        public void TextAndBinaryPersistenceRoundTrip()
        {
            var id = new ComponentIdentity(@"Automation-ABC\Button-XYZ");
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ComponentIdentity));
            string text = converter.ConvertToInvariantString(id);
            Assert.Equal(@"Automation-ABC\Button-XYZ", text);
            Assert.Equal(id, converter.ConvertFromInvariantString(text));

            // A reference property must get a ReferenceIdentity back, not a plain identity.
            object reference = TypeDescriptor.GetConverter(typeof(ReferenceIdentity)).ConvertFromInvariantString(text);
            Assert.IsType<ReferenceIdentity>(reference);
            Assert.True(id == (ComponentIdentity)reference);

            var withProject = new ComponentIdentity("Project-1", "Automation-ABC");
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, withProject);
                stream.Position = 0;
                var back = (ComponentIdentity)formatter.Deserialize(stream);
                Assert.Equal(withProject, back);
                Assert.Equal("Project-1", back.ProjectId.ToString());
            }
        }

        [Fact]
        public void GeneratedIdsArePrefixedUniqueAndUppercaseAlphanumeric()
        {
            ComponentIdentity first = ComponentIdentity.Generate("Script");
            ComponentIdentity second = ComponentIdentity.Generate(new System.ComponentModel.Component());

            Assert.Matches(new Regex("^Script-[A-Z0-9]{15}$"), first.ToString());
            Assert.Matches(new Regex("^Component-[A-Z0-9]{15}$"), second.ToString());
            Assert.NotEqual(first, ComponentIdentity.Generate("Script"));
            Assert.Throws<ArgumentNullException>(() => ComponentIdentity.Generate((string)null));
        }

        [Fact]
        public void DependencyKeepsProjectIdButMatchesThePlainId()
        {
            var dependency = new DesignComponentDependency(new ComponentIdentity("Project-1", "Automation-ABC"), false);

            Assert.Equal("Project-1", dependency.ProjectId.ToString());
            Assert.True(dependency.Id == new ComponentIdentity(@"Automation-ABC\Button-XYZ").ParentId);
            Assert.Null(new DesignComponentDependency("Automation-ABC").ProjectId);
        }

        [Fact]
        public void ComponentSiteRunsOnlyWhenSitedAndNotBuilding()
        {
            var running = new System.ComponentModel.Component();
            running.Site = new ComponentSite(running, "Running", new System.ComponentModel.Design.ServiceContainer(), null);
            Assert.True(ComponentSite.InRuntimeMode(running));
            Assert.False(ComponentSite.InDesignMode(running));

            ((ComponentSite)running.Site).BuildMode = true;
            Assert.True(ComponentSite.InBuildMode(running));
            Assert.False(ComponentSite.InRuntimeMode(running));

            Assert.False(ComponentSite.InRuntimeMode(new System.ComponentModel.Component()));
        }

        [ObjectExplorerGroupMember(ObjectExplorerGroupName.Data)]
        private class DataGroupMember { }

        [Fact]
        public void ObjectExplorerGroupsMatchByMembershipOrByType()
        {
            // A manual group takes only the types that name it; a typed group takes what derives from its type.
            Assert.True(new ObjectExplorerGroupingAttribute(ObjectExplorerGroupName.Data).Evaluate(typeof(DataGroupMember), null));
            Assert.False(new ObjectExplorerGroupingAttribute(ObjectExplorerGroupName.Events).Evaluate(typeof(DataGroupMember), null));
            Assert.False(new ObjectExplorerGroupingAttribute(ObjectExplorerGroupName.Data).Evaluate(typeof(System.ComponentModel.Component), null));
            Assert.True(new ObjectExplorerGroupingAttribute(ObjectExplorerGroupName.Components).Evaluate(typeof(System.ComponentModel.Component), null));
            Assert.False(new ObjectExplorerGroupingAttribute(ObjectExplorerGroupName.Components).Evaluate(typeof(string), null));
        }
    }
}
