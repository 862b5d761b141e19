using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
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
        public void WindowTitleSubstringMatchesTitlesThatContainIt()
        {
            var title = F.IsWindowTitle("kiosk", ignoreCase: true, matchSubstring: true).WindowTitle;

            Assert.True(title.Check("GarmeVan KIOSK - Main"));
            Assert.False(title.Check("Kio"));
        }
    }
}
