/*
 * Keeps windows that have z-order rules stacked in the order their rules ask for, and re-checks
 * that order whenever a change is reported. ApplyZOrder turns the rule infos into nodes and groups
 * the parentless ones into chains: one chain per anchor, or one per parent window for unanchored
 * nodes. ProcessChanges scans all windows, builds one ZOrderState per chain in a fixed sequence
 * from topmost down to bottom, and moves each window that does not sit directly above its
 * predecessor. Each chain counts its correction rounds and is left alone after 20, and
 * OnPossibleZOrderChanged resets that count when a window changes without having been moved here.
 * Chain state is guarded by syncLock, but the scan and the moves run outside it.
 */
using NativeWin32;
using System;
using System.Collections.Generic;
using System.Linq;
using Vanara.PInvoke;
using static GarmeVan.Windows.Enumerate;
using ZOrderInfo = GarmeVan.Windows.ZOrder.ZOrderInfo;

#nullable enable

/// <summary>
/// This class is responsible to monitor all possible windows changes and fixes perceived zoorder problems.
/// </summary>
sealed class ZOrderManager : ZOrderWorker
{
    #region Private fields

    /// <summary>
    /// Result of the last full scan by ScanWindows, and the data FindWindowAbove walks when
    /// IsChangeNeededAt compares stacking. It stays null until the first scan, and while it is null
    /// FindBottomHwnd enumerates from scratch.
    /// </summary>
    private EnumerationResult? _enumerationResult;

    /// <summary>
    /// Chains rebuilt by ApplyZOrder: at most one per anchor, plus one per rule parent window for
    /// unanchored nodes. Read and written under syncLock.
    /// </summary>
    private readonly List<ZOrderWindowGroup> _chainList = new List<ZOrderWindowGroup>();

    /// <summary>
    /// Contains the handles of all windows that have a z-order rule.
    /// </summary>
    private HashSet<IntPtr> _taskbarHwnds = new HashSet<IntPtr>();

    /// <summary>
    /// Set once in the constructor; CanEnumerateWindow rejects windows whose process runs at a
    /// higher integrity level than this one.
    /// </summary>
    private readonly ProcessIntegrityLevel _thisProcessIntegrityLevel;

    #endregion Private fields

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ZOrderManager"/> class.
    /// </summary>
    /// <param name="windows">
    /// The windows handler.
    /// </param>
    public ZOrderManager(GarmeVan.Windows.Windows windows)
        : base(windows)
    {
        _thisProcessIntegrityLevel = ProcessIntegrityLevelHelper.FromProcess(System.Diagnostics.Process.GetCurrentProcess());
    }

    #endregion Constructor

    /// <inheritdoc/>
    protected override void OnPossibleZOrderChanged(HWND windowHandle)
    {
        lock (syncLock)
        {
            // A null handle means any window may have changed. Every flag set by a correction is
            // cleared, and every chain gets a fresh budget of 20 rounds.
            if (windowHandle == HWND.NULL)
            {
                foreach (var chain in _chainList)
                {
                    foreach (var node in chain.Children)
                    {
                        // ClearChangedFlags recurses, so nodes nested under a top-level child are
                        // cleared too.
                        ClearChangedFlags(node);
                    }
                    chain.ChangeCount = 0;
                }
                return;
            }

            foreach (var chain in _chainList)
            {
                // Each chain is searched, and a chain that does not contain the window is left
                // untouched.
                var node = chain.Find(windowHandle);
                if (node != null)
                {
                    // A set flag marks this notification as the echo of a move made by
                    // CorrectZOrderInIterate, so only the flag is consumed. Otherwise the window
                    // was moved by something else, and the chain's round count starts over at
                    // zero.
                    if (node.HasChangedByHandler)
                    {
                        node.HasChangedByHandler = false;
                    }
                    else
                    {
                        chain.ChangeCount = 0;
                    }
                }
            }
        }
    }

    /// <inheritdoc />
    protected override void ApplyZOrder()
    {
        lock (syncLock)
        {
            // Handles are stored as raw pointers so that IsTaskbarWindow can match enumerated
            // windows and their ancestors against them. The set is replaced, not cleared.
            _taskbarHwnds = new HashSet<IntPtr>(zOrderInfos.Select(x => x.Hwnd.DangerousGetHandle()));

            foreach (var info in zOrderInfos)
            {
                // TopMost must be refreshed before BuildNode runs, because ExtractAnchor reads it
                // to choose the anchor.
                info.TopMost = WindowZOrder.IsTopMost(info.Hwnd);
            }

            var nodes = zOrderInfos.Select(BuildNode).ToArray();
            foreach (var node in nodes)
            {
                // Nodes are linked in a second pass, after all of them exist, so FindParent can
                // return any node in the array. Only nodes left without a parent become chain
                // members; their descendants are reached through Children.
                node.Parent = node.FindParent(nodes);
                node.Parent?.Children.Add(node);
            }

            // Parentless nodes grouped by anchor. For example, a topmost rule whose parent is
            // HWND_TOP lands in the TopMost group, while rules that name a real parent window form
            // the None group.
            var groupedNodes = nodes.Where(x => x.Parent == null).GroupBy(x => x.Anchor).ToArray();
            var anchorChains = new Dictionary<WindowZOrderPosition, ZOrderWindowGroup>();
            var hwndChains = new Dictionary<HWND, ZOrderWindowGroup>();
            // The old chains are dropped, together with their ChangeCount and node flags, and
            // rebuilt from scratch.
            _chainList.Clear();
            foreach (var group in groupedNodes)
            {
                // Unanchored nodes are split again by the parent window named in their rule,
                // giving one chain per parent. CreateIterate later appends the chain's ParentHwnd
                // after the chain's own windows.
                if (group.Key == WindowZOrderPosition.None)
                {
                    foreach (var node in group)
                    {
                        if (!hwndChains.TryGetValue(node.Info.Rule.ParentWindowHwnd, out ZOrderWindowGroup? chain))
                        {
                            LogDebug($"New chain for window \"{WindowZOrder.GetWindowTitle(node.Info.Rule.ParentWindowHwnd, false)}\"");
                            chain = new ZOrderWindowGroup() { Anchor = WindowZOrderPosition.None };
                            hwndChains.Add(node.Info.Rule.ParentWindowHwnd, chain);
                            _chainList.Add(chain);
                        }

                        chain.Children.Add(node);
                    }
                    continue;
                }

                // Anchored nodes share one chain per anchor value, so every rule anchored at the
                // same position ends up in the same chain.
                if (!anchorChains.TryGetValue(group.Key, out ZOrderWindowGroup? anchorChain))
                {
                    LogDebug($"New chain for anchor {group.Key}");
                    anchorChain = new ZOrderWindowGroup() { Anchor = group.Key };
                    anchorChains.Add(group.Key, anchorChain);
                    _chainList.Add(anchorChain);
                }

                foreach (var node in group)
                {
                    anchorChain.Children.Add(node);
                }
            }
        }
    }

    /// <summary>
    /// Combines the refreshed TopMost flag with the rule's sentinel parent. HWND_BOTTOM gives
    /// Bottom or BottomOfTopMost, HWND_TOP gives Top or TopMost, and a real window handle gives
    /// None. For example, a non-topmost window whose rule names HWND_BOTTOM gets Bottom.
    /// </summary>
    private WindowZOrderPosition ExtractAnchor(ZOrderInfo x)
    {
        if (x.TopMost)
        {
            if (x.Rule.ParentWindowHwnd == HWND.HWND_BOTTOM)
            {
                return WindowZOrderPosition.BottomOfTopMost;
            }
            if (x.Rule.ParentWindowHwnd == HWND.HWND_TOP)
            {
                return WindowZOrderPosition.TopMost;
            }
            return WindowZOrderPosition.None;
        }
        if (x.Rule.ParentWindowHwnd == HWND.HWND_BOTTOM)
        {
            return WindowZOrderPosition.Bottom;
        }
        if (x.Rule.ParentWindowHwnd == HWND.HWND_TOP)
        {
            return WindowZOrderPosition.Top;
        }
        return WindowZOrderPosition.None;
    }

    /// <summary>
    /// Parent and Children stay unset here; ApplyZOrder links them once all nodes exist.
    /// </summary>
    private ZOrderNode BuildNode(ZOrderInfo info)
    {
        return new ZOrderNode
        {
            Info = info,
            Anchor = ExtractAnchor(info),
            Priority = info.Rule.Priority,
        };
    }

    /// <summary>
    /// Resets the changed flag of <paramref name="node"/> and all its children.
    /// </summary>
    /// <param name="node">
    /// The node.
    /// </param>
    internal static void ClearChangedFlags(ZOrderNode node)
    {
        // Walks the whole subtree depth-first, clearing every flag that CorrectZOrderInIterate set
        // when it moved a window.
        if (node.HasChangedByHandler)
        {
            node.HasChangedByHandler = false;
        }

        foreach (var child in node.Children)
        {
            ClearChangedFlags(child);
        }
    }

    /// <inheritdoc />
    protected override void ProcessChanges()
    {
        bool hasManyChanges;
        lock (syncLock)
        {
            // 19 is one below the cutoff of 20 in CorrectZOrderInIterate. This way the scan before
            // a chain's last allowed round runs with debug information, and the failure branch
            // there logs the scan's rejection reasons when they are present.
            hasManyChanges = _chainList.Any(x => x.ChangeCount >= 19);
        }

        // The scan runs outside the lock, and every stacking comparison in this pass reads its
        // result.
        ScanWindows(hasManyChanges);

        ZOrderState[] iterate;
        lock (syncLock)
        {
            // ToArray runs the lazy GetForChanges, including CreateIterate's sorting and bottom
            // searches, while the lock is still held.
            iterate = GetForChanges().ToArray();
        }

        var didChange = false;
        foreach (var item in iterate)
        {
            // The call comes before the OR so that a true result from an earlier state does not
            // skip correcting the later ones.
            didChange = CorrectZOrderInIterate(item) || didChange;
        }

        // Perform runs at most once per pass, and only if some state moved a window.
        if (didChange)
        {
            Perform();
        }
    }

    /// <summary>
    /// Scan all windows and save them in <see cref="_enumerationResult"/>.
    /// </summary>
    /// <param name="generateDebugInformation">
    /// Generate log infos.
    /// </param>
    private void ScanWindows(bool generateDebugInformation)
    {
        // Invisible windows are included here, unlike in FindBottomHwnd, so FindWindowAbove sees
        // the whole stack. Minimized windows, one window class and windows of higher integrity are
        // filtered out by CanEnumerateWindow.
        _enumerationResult = owner.EnumerateWindows(new EnumerateWindowOptions
        {
            Direction = EnumerationDirection.TopToBottom,
            IncludeIME = false,
            IncludeTopMostWindows = true,
            IncludeNonTopMostWindows = true,
            IncludeInvisibleWindows = true,
            GenerateDebugInformation = generateDebugInformation,
            CanEnumerateFunc = CanEnumerateWindow,
        });
    }

    /// <summary>
    /// Fixes the z order in the specified <paramref name="iterate"/>.
    /// </summary>
    /// <param name="iterate">
    /// The iterate.
    /// </param>
    /// <returns>
    /// <b>true</b> if <paramref name="iterate"/> has been applied; otherwise <b>false</b>.
    /// </returns>
    private bool CorrectZOrderInIterate(ZOrderState iterate)
    {
        // A chain that has reached 20 rounds stays frozen until OnPossibleZOrderChanged resets its
        // count.
        if (iterate.Chain.ChangeCount >= 20)
        {
            // Zorder gets changed by something else, so stop fixing right away.
            return false;
        }

        int i;
        var didChange = false;
        HWND previousHwnd, nextHwnd;

        // Set only for chains anchored at Top or TopMost. IsChangeNeededAt checks whether the
        // first window sits above the HWND_TOP or HWND_TOPMOST marker, and if not, ForceTop also
        // corrects its topmost state before the pairwise checks run.
        if (iterate.ForceTopHandle.HasValue)
        {
            if (IsChangeNeededAt(iterate, iterate.ForceTopHandle.Value, iterate.IsTopMost ? HWND.HWND_TOPMOST : HWND.HWND_TOP))
            {
                LogDebug($"Element window \"{WindowZOrder.GetWindowTitle(iterate.ForceTopHandle.Value, false)}\" is not {(iterate.IsTopMost ? "topmost" : "non-topmost")}. Correct topmost state, then we fix relative Z order.");
                WindowZOrder.ForceTop(iterate.ForceTopHandle.Value, iterate.IsTopMost);

                ZOrderNode? item = iterate.Chain.Find(iterate.ForceTopHandle.Value);
                if (item != null)
                {
                    // Marking the node lets OnPossibleZOrderChanged recognise the resulting
                    // notification as this class's own move, so ChangeCount is not reset.
                    item.HasChangedByHandler = true;
                }

                didChange = true;
            }
        }

        // Handles are checked pair by pair: Handles[i] must sit directly above Handles[i - 1]. For
        // [HWND_TOPMOST, A, B], the loop checks A over the marker, then B over A. Each check reads
        // the scan taken before this pass, not the stack as it stands after earlier moves.
        for (i = 1; i < iterate.Handles.Count; i++)
        {
            if (IsChangeNeededAt(iterate, i - 1))
            {
                previousHwnd = iterate.Handles[i - 1];
                nextHwnd = iterate.Handles[i];
                LogDebug($"Element window \"{WindowZOrder.GetWindowTitle(nextHwnd, false)}\" is not above window \"{WindowZOrder.GetWindowTitle(previousHwnd, false)}\".");
                ZOrderNode? item = iterate.Chain.Find(nextHwnd);
                if (item != null)
                {
                    item.HasChangedByHandler = true;
                }
                // The flag is set before the move, so any notification the move triggers finds the
                // node already marked.
                WindowZOrder.ChangeZOrder(nextHwnd, previousHwnd);
                didChange = true;
            }
        }

        if (didChange)
        {
            // One round is counted per call that moved anything, however many windows moved.
            iterate.Chain.ChangeCount++;

            if (iterate.Chain.ChangeCount < 20)
            {
                LogDebug($"Restarting scan, try #{iterate.Chain.ChangeCount} ...");
            }
            else
            {
                LogDebug($"Failed to reach desired zorder state (try #{iterate.Chain.ChangeCount}). Maybe, zorder gets changed by something else.");

                // RejectionReasons may be null, so it is checked before listing why windows were
                // left out of the scan.
                if (_enumerationResult!.RejectionReasons != null)
                {
                    foreach (KeyValuePair<GarmeVan.Windows.Window, string> rejectionInfos in _enumerationResult.RejectionReasons)
                    {
                        LogDebug($"Window {rejectionInfos.Value}: {rejectionInfos.Key}");
                    }
                }
            }
        }

        return didChange;
    }

    /// <summary>
    /// Determines whether the <paramref name="iterate"/> needs an Z-Order change after index + 1.
    /// </summary>
    /// <param name="iterate">
    /// The iterate.
    /// </param>
    /// <param name="index">
    /// The index.
    /// </param>
    /// <returns>
    /// <b>true</b> if the above window is not equals to index window; otherwise <b>false</b>.
    /// </returns>
    private bool IsChangeNeededAt(ZOrderState iterate, int index)
    {
        // Special case for a Bottom chain whose reference is a real window that should stay
        // lowest. At index 0 the check asks whether BottomHwnd sits directly above the chain's
        // last handle, instead of checking the first pair.
        if (BottomHwndWillStayAtBottom && iterate.Chain.Anchor == WindowZOrderPosition.Bottom && index == 0 && BottomHwnd != HWND.HWND_BOTTOM)
        {
            var last = iterate.Handles.Last();
            var realBottomHwnd = WindowZOrder.FindWindowAbove(_enumerationResult!, owner, BottomHwnd);
            if (realBottomHwnd == last)
            {
                return false;
            }
            LogDebug($"Special treatment of bottom window \"{WindowZOrder.GetWindowTitle(BottomHwnd, false)}\" should be placed above window \"{WindowZOrder.GetWindowTitle(last, false)}\". At the moment it is above window \"{WindowZOrder.GetWindowTitle(realBottomHwnd, false)}\"");
            return true;
        }

        var previousHwnd = iterate.Handles[index];
        var nextHwnd = iterate.Handles[index + 1];
        return IsChangeNeededAt(iterate, nextHwnd, previousHwnd);
    }

    /// <summary>
    /// Returns false when last already sits directly above check in the last scan. Otherwise it
    /// logs the mismatch, follows FindWindowAbove from the current neighbour until it reaches check
    /// or NULL, and returns true. That walk only produces log lines.
    /// </summary>
    private bool IsChangeNeededAt(ZOrderState iterate, HWND last, HWND check)
    {
        var compare = WindowZOrder.FindWindowAbove(_enumerationResult!, owner, last);
        if (compare == check)
        {
            return false;
        }

        LogDebug($"Window \"{WindowZOrder.GetWindowTitle(last, false)}\" should be placed above window \"{WindowZOrder.GetWindowTitle(check, false)}\". At the moment it is above window \"{WindowZOrder.GetWindowTitle(compare, false)}\"");

        var act = compare;
        while (act != HWND.NULL && act != check)
        {
            act = WindowZOrder.FindWindowAbove(_enumerationResult!, owner, act);
            LogDebug($" => the zorder is above window \"{WindowZOrder.GetWindowTitle(act, false)}\"");
        }

        return true;
    }

    /// <summary>
    /// Turns a chain into a ZOrderState, or returns null when the chain is null or none of its
    /// windows is visible and not minimized. Handles starts with a reference window, then the
    /// sorted windows, then the ParentHwnd for an unanchored chain. For example, a Top chain with
    /// visible windows A and B gives [HWND_TOP, A, B] with ForceTopHandle set to A.
    /// </summary>
    private ZOrderState? CreateIterate(ZOrderWindowGroup? plainEdgeChain, HWND foregroundWindow, HWND? overwriteCurrentBottom, bool? overwriteCurrentForceTop)
    {
        if (plainEdgeChain == null) return null;

        ZOrderState iterate = new ZOrderState();
        iterate.IsTopMost = plainEdgeChain.IsTopMost;
        iterate.Chain = plainEdgeChain;
        // The chain is sorted in place, with the foreground window as input, before its infos are
        // flattened into the order used for Handles.
        plainEdgeChain.Sort(foregroundWindow);
        var validInfos = plainEdgeChain.GetFlatInfos().Where(x => User32.IsWindowVisible(x.Hwnd) && !User32.IsIconic(x.Hwnd)).ToArray();
        if (validInfos.Length == 0) return null; // nothing to do
        // A supplied bottom stacks this chain on another one and skips the anchor switch, so no
        // marker is added and no top is forced. An unanchored chain without a supplied bottom gets
        // no reference window at all.
        if (overwriteCurrentBottom != null)
        {
            iterate.Handles.Add(overwriteCurrentBottom.Value);
        }
        else
        {
            switch (plainEdgeChain.Anchor)
            {
                case WindowZOrderPosition.Bottom: iterate.Handles.Add(FindBottomHwnd(false)); break;
                case WindowZOrderPosition.Top: overwriteCurrentForceTop = true; iterate.Handles.Add(HWND.HWND_TOP); break;
                case WindowZOrderPosition.BottomOfTopMost: iterate.Handles.Add(FindBottomHwnd(true)); break;
                case WindowZOrderPosition.TopMost: overwriteCurrentForceTop = true; iterate.Handles.Add(HWND.HWND_TOPMOST); break;
            }
        }

        // Only the first visible window becomes ForceTopHandle; the rest are placed relative to it
        // by the pairwise checks.
        foreach (var info in validInfos)
        {
            if (overwriteCurrentForceTop == true && !iterate.ForceTopHandle.HasValue)
            {
                iterate.ForceTopHandle = info.Hwnd;
            }
            iterate.Handles.Add(info.Hwnd);
        }

        // For top edge sub chains, we need to add the parent hwnd
        if (plainEdgeChain.Anchor == WindowZOrderPosition.None)
        {
            iterate.Handles.Add(plainEdgeChain.ParentHwnd);
        }

        return iterate;
    }

    /// <summary>
    /// Yields states in a fixed sequence: the topmost chain, the focused topmost group, other
    /// topmost groups, bottom of topmost, the top chain, the focused non-topmost group, other
    /// non-topmost groups, and last the bottom chain.
    /// </summary>
    private IEnumerable<ZOrderState> GetForChanges()
    {
        // Read once, so every chain in this pass is sorted and classified against the same
        // foreground window.
        var foregroundWindow = User32.GetForegroundWindow();

        FirstFewGroupsOfWindowsPerfectZorderInfo(foregroundWindow, out ZOrderWindowGroup? topMost, out ZOrderWindowGroup? bottomOfTopMost, out ZOrderWindowGroup? top, out ZOrderWindowGroup? bottom, out ZOrderWindowGroup? focusedTopMost, out ZOrderWindowGroup? focusedNonTopMost, out List<ZOrderWindowGroup> otherTopMost, out List<ZOrderWindowGroup> otherNonTopMost);

        var topMostIterate = CreateIterate(topMost, foregroundWindow, null, null);
        if (topMostIterate != null)
        {
            yield return topMostIterate;
        }

        // The topmost state's Bottom becomes this group's reference. When that state is null, the
        // group gets no reference window.
        var iterate = CreateIterate(focusedTopMost, foregroundWindow, topMostIterate?.Bottom, false);
        if (iterate != null)
        {
            yield return iterate;
        }

        foreach (var item in otherTopMost.Select(x => CreateIterate(x, foregroundWindow, null, null)))
        {
            if (item != null)
            {
                yield return item;
            }
        }

        iterate = CreateIterate(bottomOfTopMost, foregroundWindow, null, null);
        if (iterate != null)
        {
            yield return iterate;
        }

        var topIterate = CreateIterate(top, foregroundWindow, null, null);
        if (topIterate != null)
        {
            yield return topIterate;
        }

        // The same pairing on the non-topmost side, using the top chain's state as the base.
        iterate = CreateIterate(focusedNonTopMost, foregroundWindow, topIterate?.Bottom, false);
        if (iterate != null)
        {
            yield return iterate;
        }

        foreach (var item in otherNonTopMost.Select(x => CreateIterate(x, foregroundWindow, null, null)))
        {
            if (item != null)
            {
                yield return item;
            }
        }

        iterate = CreateIterate(bottom, foregroundWindow, null, null);
        if (iterate != null)
        {
            yield return iterate;
        }
    }

    /// <summary>
    /// Sorts _chainList into the four anchored chains and the unanchored groups, split by
    /// IsTopMost. Only the first unanchored group that IsFocused accepts becomes the focused one;
    /// later groups, focused or not, go to the other lists. An anchored slot keeps the last chain
    /// seen, and ApplyZOrder creates at most one per anchor.
    /// </summary>
    private void FirstFewGroupsOfWindowsPerfectZorderInfo(
        HWND foregroundWindow,
        out ZOrderWindowGroup? topMost,
        out ZOrderWindowGroup? bottomOfTopMost,
        out ZOrderWindowGroup? top,
        out ZOrderWindowGroup? bottom,
        out ZOrderWindowGroup? focusedTopMost,
        out ZOrderWindowGroup? focusedNonTopMost,
        out List<ZOrderWindowGroup> otherTopMost,
        out List<ZOrderWindowGroup> otherNonTopMost
        )
    {
        topMost = null;
        bottomOfTopMost = null;
        top = null;
        bottom = null;
        focusedTopMost = null;
        focusedNonTopMost = null;
        otherTopMost = new List<ZOrderWindowGroup>();

        otherNonTopMost = new List<ZOrderWindowGroup>();

        foreach (var group in _chainList)
        {
            switch (group.Anchor)
            {
                case WindowZOrderPosition.Top:
                    {
                        top = group;
                        continue;
                    }
                case WindowZOrderPosition.TopMost:
                    {
                        topMost = group;
                        continue;
                    }
                case WindowZOrderPosition.BottomOfTopMost:
                    {
                        bottomOfTopMost = group;
                        continue;
                    }
                case WindowZOrderPosition.Bottom:
                    {
                        bottom = group;
                        continue;
                    }
            }

            var isFocused = focusedTopMost == null && focusedNonTopMost == null && group.IsFocused(foregroundWindow);

            if (group.IsTopMost)
            {
                if (isFocused)
                {
                    focusedTopMost = group;
                }
                else
                {
                    otherTopMost.Add(group);
                }
            }
            else
            {
                if (isFocused)
                {
                    focusedNonTopMost = group;
                }
                else
                {
                    otherNonTopMost.Add(group);
                }
            }
        }
    }

    /// <summary>
    /// Finds the current bottom window handle.
    /// </summary>
    /// <param name="topMost">
    /// <b>true</b> for the topmost bottom window; <b>false</b> otherwise.
    /// </param>
    /// <returns>
    /// The bottom window handle.
    /// </returns>
    private HWND FindBottomHwnd(bool topMost)
    {
        // When a fixed bottom window stays at the bottom, the non-topmost base is that window
        // itself and no enumeration is needed.
        if (!topMost && BottomHwnd != HWND.HWND_BOTTOM && BottomHwndWillStayAtBottom)
        {
            return BottomHwnd;
        }

        // Passed as LastWindowHwnd. It is NULL for the topmost search or when the bottom is the
        // HWND_BOTTOM marker, and BottomHwnd otherwise; IncludeLastWindow keeps that window in the
        // result.
        var above = topMost || BottomHwnd == HWND.HWND_BOTTOM ? HWND.NULL : BottomHwnd;

        // The enumeration accepts only visible windows of the requested topmost kind that are
        // neither rule windows nor their descendants. MustAbortEnumeration ends the walk once a
        // window has been collected.
        var options = new EnumerateWindowOptions
        {
            Direction = EnumerationDirection.TopToBottom,
            IncludeTopMostWindows = topMost,
            IncludeNonTopMostWindows = !topMost,
            IncludeInvisibleWindows = false,
            IncludeIME = false,
            LastWindowHwnd = above,
            IncludeLastWindow = true,
            MustAbortFunc = MustAbortEnumeration,
            CanEnumerateFunc = CanEnumerateWindowForBottom,
        };

        EnumerationResult er;
        if (_enumerationResult != null)
        {
            // The last full scan is reused when present; before the first scan, a fresh
            // enumeration is done.
            er = owner.EnumerateWindows(_enumerationResult.Windows, options);
        }
        else
        {
            er = owner.EnumerateWindows(options);
        }

        er.Windows.Reverse();

        if (topMost)
        {
            // In the topmost case, an empty result makes the HWND_TOPMOST marker itself the
            // reference.
            return er.Windows.Count <= 0
                ? HWND.HWND_TOPMOST
                : er.Windows.First().Hwnd;
        }

        if (BottomHwndWillStayAtBottom && BottomHwnd != HWND.HWND_BOTTOM)
        {
            if (er.Windows.Count > 0)
            {
                return er.Windows.SkipWhile(x => x.Hwnd == BottomHwnd).First().Hwnd;
            }
        }
        else if (er.Windows.Count > 0)
        {
            return er.Windows.Last().Hwnd;
        }

        // When no window is found, HWND_TOP serves as the reference.
        return HWND.HWND_TOP;
    }

    /// <summary>
    /// Determines whether <paramref name="window"/> is able to get scanned and enumerated.
    /// </summary>
    /// <param name="window">
    /// The window to check.
    /// </param>
    /// <param name="previousWindows">
    /// The windows enumerated so far.
    /// </param>
    /// <param name="rejectReason">
    /// The reject reason, if any.
    /// </param>
    /// <returns>
    /// <b>true</b> is possible; otherwise <b>false</b> with <paramref name="rejectReason"/> set.
    /// </returns>
    /// <remarks>
    /// This method is optimized for our fix algorithm.
    /// </remarks>
    private bool CanEnumerateWindow(GarmeVan.Windows.Window window, IEnumerable<GarmeVan.Windows.Window> previousWindows, out string? rejectReason)
    {
        // Minimized windows are left out of the scan, just as CreateIterate skips iconic windows.
        if (window.IsMinimized)
        {
            rejectReason = "the window is minimized.";
            return false;
        }

        if (window.Class == "IECRIGHT")
        {
            rejectReason = "the window class is invalid.";
            return false;
        }

        // Under Windows integrity levels, a lower process cannot change a higher process's window
        // z-order. Such windows are therefore excluded, and the reason text names both levels.
        if (window.ProcessIntegrityLevel > _thisProcessIntegrityLevel)
        {
            rejectReason = $"Our process integrity level ({_thisProcessIntegrityLevel}) is not high enough to be able to manipulate this windows zorder ({window.ProcessIntegrityLevel}).";
            return false;
        }

        rejectReason = null;
        return true;
    }

    /// <summary>
    /// Determines whether this instance can stop enumerating windows.
    /// </summary>
    /// <param name="enumeratedWindow">
    /// The current enumerated window.
    /// </param>
    /// <param name="windows">
    /// All enumerated windows, excluding <paramref name="enumeratedWindow"/>.
    /// </param>
    /// <returns>
    /// <b>true</b> to stop enumerating; otherwise <b>false</b> to go on.
    /// </returns>
    internal static bool MustAbortEnumeration(GarmeVan.Windows.Window enumeratedWindow, IEnumerable<GarmeVan.Windows.Window> windows)
    {
        // Returns true as soon as the collected list is non-empty, so FindBottomHwnd's walk stops
        // after its first accepted window.
        return windows.Any();
    }

    /// <summary>
    /// Determines whether <paramref name="curWindow"/> may be enumerated while searching the bottom window.
    /// </summary>
    /// <param name="curWindow">
    /// The currently scanning window, not yet in <paramref name="previousWindows"/>.
    /// </param>
    /// <param name="previousWindows">
    /// The windows enumerated so far, excluding <paramref name="curWindow"/>.
    /// </param>
    /// <param name="rejectReason">
    /// The reject reason, if any.
    /// </param>
    /// <returns>
    /// <b>true</b> if the window may be enumerated; otherwise <b>false</b>.
    /// </returns>
    private bool CanEnumerateWindowForBottom(GarmeVan.Windows.Window curWindow, IEnumerable<GarmeVan.Windows.Window> previousWindows, out string? rejectReason)
    {
        // The bottom search skips rule windows and their descendants, so its reference window is
        // not one of the windows this class moves.
        return IsTaskbarWindow(curWindow, out rejectReason);
    }

    #region Taskbar code starts here

    /// <summary>
    /// Determines whether <paramref name="window"/> may be moved.
    /// </summary>
    /// <param name="window">
    /// The window.
    /// </param>
    /// <param name="reason">
    /// The failure reason on failure.
    /// </param>
    /// <returns>
    /// <b>true</b> if the window may be moved; otherwise <b>false</b> with <paramref name="reason"/> set.
    /// </returns>
    private bool IsTaskbarWindow(GarmeVan.Windows.Window window, out string? reason)
    {
        // Returns false for a rule window itself; true means the window may serve as a reference.
        if (_taskbarHwnds.Contains(window.Hwnd.DangerousGetHandle()))
        {
            reason = "Window is a taskbar window.";
            return false;
        }

        if (IsTaskbarWindowNeedsAdministrativeRights(window))
        {
            reason = "our application is not elevated.";
            return false;
        }

        reason = null;
        return true;
    }

    private bool IsTaskbarWindowNeedsAdministrativeRights(GarmeVan.Windows.Window window)
    {
        // Climbs GetRealParent until it reaches NULL, returning true at the first ancestor found
        // in _taskbarHwnds.
        var realParent = WindowZOrder.GetRealParent(window.Hwnd);
        while (realParent != HWND.NULL)
        {
            if (_taskbarHwnds.Contains(realParent.DangerousGetHandle()))
            {
                return true;
            }

            realParent = WindowZOrder.GetRealParent(realParent);
        }

        return false;
    }

    #endregion Taskbar code ends here
}
