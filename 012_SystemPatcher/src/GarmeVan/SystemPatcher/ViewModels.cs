using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Common.StringTable;

namespace GarmeVan.SystemPatcher
{
    /// <summary>One step of the apply progress dialog.</summary>
    public sealed class ProgressData
    {
        public ProgressData(int current, int max, string text, AuditType type)
        {
            Current = current;
            Max = max;
            Text = text;
            Type = type;
        }

        public int Current { get; }

        public int Max { get; }

        public string Text { get; }

        public AuditType Type { get; }
    }

    internal static class ListChecks
    {
        /// <summary>True when the list is there and holds at least one item.</summary>
        public static bool HasItems(IEnumerable list) => list != null && list.GetEnumerator().MoveNext();
    }

    /// <summary>A policy group in the policies tree: checked when all its policies are enabled.</summary>
    public sealed class RegistryPolicyGroupInfo
    {
        private readonly RegistryPolicyGroup group;
        private readonly StringTable stringTable;

        public RegistryPolicyGroupInfo(RegistryPolicyGroup group, StringTable stringTable, TreeNode node)
        {
            this.group = group;
            this.stringTable = stringTable;
            Node = node;
        }

        public bool Selected => group.Policies.Count > 0 && group.Policies.All(policy => policy.Enabled);

        public TreeNode Node { get; }

        public override string ToString() => stringTable.GetString(group.NameStringId);
    }

    /// <summary>A policy in the policies tree: checked when it is enabled.</summary>
    public sealed class RegistryPolicyInfo
    {
        private readonly RegistryPolicy policy;
        private readonly StringTable stringTable;

        public RegistryPolicyInfo(RegistryPolicy policy, StringTable stringTable, TreeNode node)
        {
            this.policy = policy;
            this.stringTable = stringTable;
            Node = node;
        }

        public bool Selected
        {
            get => policy.Enabled;
            set => policy.Enabled = value;
        }

        public TreeNode Node { get; }

        public override string ToString() => stringTable.GetString(policy.NameStringId);
    }

    /// <summary>A row of the programs grids over the program's <see cref="ExecutableAccess"/>.</summary>
    public abstract class ExecutableAccessViewModelBase
    {
        protected readonly ExecutableAccess executableAccess;
        protected readonly StringTable stringTable;

        protected ExecutableAccessViewModelBase(ExecutableAccess executableAccess, StringTable stringTable)
        {
            this.executableAccess = executableAccess;
            this.stringTable = stringTable;
        }

        public bool Denied
        {
            get => executableAccess.Denied;
            set => executableAccess.Denied = value;
        }

        public ExecutableAccess GetExecutableAccess() => executableAccess;
    }

    /// <summary>A row of the programs grid: the program's translated name.</summary>
    public sealed class ExecutableAccessViewModel : ExecutableAccessViewModelBase
    {
        public ExecutableAccessViewModel(ExecutableAccess executableAccess, StringTable stringTable) : base(executableAccess, stringTable)
        {
        }

        public string Name => string.IsNullOrEmpty(executableAccess.NameStringId) ? executableAccess.Name : stringTable.GetString(executableAccess.NameStringId);
    }

    /// <summary>A row of the directory access grid over its <see cref="DirectoryAccessRight"/>.</summary>
    public sealed class FolderAccess
    {
        private readonly DirectoryAccessRight directoryAccessRight;

        public FolderAccess(DirectoryAccessRight directoryAccessRight) => this.directoryAccessRight = directoryAccessRight;

        public string Path
        {
            get => directoryAccessRight.Path;
            set => directoryAccessRight.Path = value;
        }

        public bool Read
        {
            get => directoryAccessRight.Read;
            set => directoryAccessRight.Read = value;
        }

        public bool Write
        {
            get => directoryAccessRight.Write;
            set => directoryAccessRight.Write = value;
        }

        public bool Execute
        {
            get => directoryAccessRight.Execute;
            set => directoryAccessRight.Execute = value;
        }
    }

    /// <summary>An item of the drives list.</summary>
    public sealed class VisibleDriveInfo
    {
        public byte Index { get; set; }

        public bool Visible { get; set; }

        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }

    /// <summary>A binding list that the grids can sort by a column's property.</summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection;

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => isSorted;

        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            var sorted = Items.OrderBy(item => property.GetValue(item), Comparer<object>.Default).ToList();
            if (direction == ListSortDirection.Descending)
                sorted.Reverse();
            Items.Clear();
            foreach (var item in sorted)
                Items.Add(item);
            sortProperty = property;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
