using System.Collections.Generic;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Xunit;

namespace DralevioCommon
{
    public class BlackboardTests
    {
        [Fact] // prefixed boards, search, change handlers, changes since a version (deletions as null)
        public void BlackboardKeepsEntriesAndReportsChanges()
        {
            var manager = new k_BlackboardManager();
            var seen = new List<string>();
            manager.AddChangeHandler("CtS.", e_BlackboardChangeType.StandardChange, (id, prefix, type, key, old, item) => seen.Add(type + ":" + key));
            using (var board = manager.Get("CtS."))
            {
                board["A.x"] = new r_Expirable(1);
                board.Add("A.y", new r_Expirable(2));
                board["B"] = new r_Expirable(3);
                Assert.Equal(new[] { "A.x", "A.y" }, board.FindAll("A.*").Select(p => p.Key).OrderBy(k => k));
                Assert.Equal(3, IBlackboardManagerExt.GetItem(manager, "CtS.B").Value);
            }

            using (var tracked = manager.GetTracked("CtS."))
            {
                Assert.True(tracked.TryGetChanges(null, out long version, out var all));
                Assert.Equal(3, all.Count());
                tracked.Remove("A.x");
                Assert.True(tracked.TryGetChanges(version, out _, out var changes));
                Assert.Equal(new[] { "A.x" }, changes.Select(p => p.Key));
                Assert.Null(changes.Single().Value.Value);
                Assert.False(tracked.TryGetChanges(version + 5, out _, out _));
            }
            Assert.Equal(new[] { "Add:A.x", "Add:A.y", "Add:B", "Remove:A.x" }, seen);
            Assert.Throws<KeyNotFoundException>(() => IBlackboardManagerExt.GetItem(manager, "CtS.A.x"));

            using (var local = manager.Get("StC."))
            {
                local.ApplyChanges(7, new[] { new KeyValuePair<string, r_Expirable>("K", new r_Expirable("v")) });
                Assert.True(local.TryGetAppliedVersion(out long applied));
                Assert.Equal((7L, "v"), (applied, (string)local["K"].Value));
            }
        }
    }
}
