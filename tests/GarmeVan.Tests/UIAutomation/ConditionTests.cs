using System;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.UIAutomation
{
    // Managed conditions are built and folded without UI Automation (COM is the host's edge under Mono).
    public class ConditionTests
    {
        private static readonly ConditionFactory F = ConditionFactory.Instance;

        [Fact]
        public void OptimizeFoldsTheKnownParts()
        {
            var condition = F.AllOf(F.True(), F.IsControlType(ControlTypes.Button, ControlTypes.Edit), F.Not(F.False()));

            var optimized = condition.Optimize(new ConditionContext(null));

            var remaining = Assert.Single(optimized.SubConditions);
            Assert.Equal(ConditionType.Any, remaining.Type);
            Assert.Equal(new[] { PropertyIds.ControlType }, optimized.NeededProperties);
            Assert.Equal(ConditionType.False, F.AnyOf(F.False(), F.Not(F.True())).Optimize(new ConditionContext(null)).Type);
        }

        [Fact]
        public void AnyWithoutSubConditionsFoldsToWhatTestGives()
        {
            var condition = new Condition { Type = ConditionType.Any, SubConditions = Array.Empty<Condition>() };
            var context = new ConditionContext(null);

            Assert.True(condition.Test(null, context));
            Assert.Equal(ConditionType.True, condition.Optimize(context).Type);
            Assert.Equal(ConditionType.False, F.Not(condition).Optimize(context).Type);
        }

        [Fact]
        public void RemoteCallersBuildConditionsThroughTheFactory()
        {
            // The screen reader hands ConditionFactory.Instance on as IScreenReader.ConditionFactory; the runtime's bridge calls it.
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            using var server = NetPipeServer.MessageServer(name);
            server.Handler.RegisterInstance(ConditionFactory.Instance);
            server.Start();
            using var client = NetPipeClient.MessageClient(name, "tests");
            Assert.True(client.Start(5000, failEarlyWhenNoServerExists: true));
            var factory = client.GetProxy<IConditionFactory>();

            var condition = factory.AllOf(factory.IsControlType(ControlTypes.Button), factory.HasBounds());

            Assert.Equal(ConditionType.All, condition.Type);
            Assert.Equal(new[] { PropertyIds.ControlType, PropertyIds.BoundingRectangle }, condition.NeededProperties);
            Assert.Equal((int)ControlTypes.Button, PropertyInfos.FromPropertyId(PropertyIds.ControlType).ConstraintTypeValue(condition.SubConditions[0].Property.Value));
        }

        [Fact]
        public void WindowTitleSubstringMatchesTitlesThatContainIt()
        {
            var title = F.IsWindowTitle("kiosk", ignoreCase: true, matchSubstring: true).WindowTitle;

            Assert.True(title.Check("GarmeVan KIOSK - Main"));
            Assert.False(title.Check("Kio"));
        }
    }
}
