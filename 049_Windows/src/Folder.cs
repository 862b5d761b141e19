using System;
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Windows.ZOrder;
using Vanara.PInvoke;

/// <summary>
/// Represents a window that groups other windows.
/// </summary>
internal sealed class ZOrderWindowGroup : ZOrderNodeBase
{
	public int ChangeCount;

	/// <summary>
	/// The parent window handle.
	/// </summary>
	public HWND ParentHwnd => Children.First().Info.Rule.ParentWindowHwnd;

	/// <summary>
	/// Indicates whether this folder window is topmost.
	/// </summary>
	public bool IsTopMost => Children.First().IsTopMost;

	public override bool IsFocused(HWND hwnd)
	{
		if (Anchor == WindowZOrderPosition.Bottom && ParentHwnd == hwnd)
		{
			return true;
		}
		return base.IsFocused(hwnd);
	}
}


/// <summary>
/// Represents an abstract window that can contain child windows.
/// </summary>
internal abstract class ZOrderNodeBase
{
	/// <summary>
	/// The stack position of the window in its parent window.
	/// </summary>
	public WindowZOrderPosition Anchor;

	/// <summary>
	/// A list of child nodes.
	/// </summary>
	public readonly List<ZOrderNode> Children = new List<ZOrderNode>();

	/// <summary>
	/// Sorts the current list of children considering their stack priority
	/// and whether their foreground window handle is matching the passed value.
	/// Sorts its children afterwards.
	/// </summary>
	public void Sort(HWND foregroundHwnd)
	{
		Children.Sort((x, y) =>
		{
			int result = -x.Priority.CompareTo(y.Priority);
			if (result == 0)
				return -x.IsFocused(foregroundHwnd).CompareTo(y.IsFocused(foregroundHwnd));
			return result;
		});

		foreach (var child in Children)
		{
			child.Sort(foregroundHwnd);
		}
	}

	/// <summary>
	/// Indicates whether the window with the passed handle is the foreground window of at least one of its children.
	/// </summary>
	public virtual bool IsFocused(HWND foregroundHwnd)
	{
		return Children.Any(c => c.IsFocused(foregroundHwnd));
	}

	/// <summary>
	/// Gets infos for all children recursively.
	/// </summary>
	public virtual IEnumerable<ZOrderInfo> GetFlatInfos()
	{
		return Children.SelectMany(c => c.GetFlatInfos());
	}

	/// <summary>
	/// Finds the window with the passed hwnd in this folder or any child folder.
	/// </summary>
	public virtual ZOrderNode Find(HWND hwnd)
	{
		foreach (var window in Children)
		{
			var childWindow = window.Find(hwnd);
			if (childWindow != null)
				return childWindow;
		}

		return null;
	}

	/// <summary>
	/// The cached z order priority value.
	/// </summary>
	public int Priority;
}
