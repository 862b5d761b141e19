/*
 * Gives one UI Automation element a typed view for each standard property, plus a lookup from a
 * property id to a view. The constructor builds every view once, by binding the matching
 * descriptor in PropertyInfos to the owner, and From returns those cached views by id. Ids without
 * a cached view get a new view built on each call. The two generic From overloads offer typed
 * lookups, and PollForPotentialSupportedProperties lists the ids and names the owner's automation
 * object reports. The cached views are read-only properties, so all callers of one instance share
 * the same view objects.
 */
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace GarmeVan.UIAutomation
{
    public class UIAutomationElementProperties
    {
        /// <summary>
        /// The element that every view and every lookup is bound to. It is kept after construction
        /// so that From's fallback and the generic overloads can build more views for it on demand.
        /// </summary>
        private readonly UIAutomationElement owner;

        /// <summary>
        /// Each view property below is get-only, is set once in the constructor and has a matching
        /// case in From. Adding a property therefore needs both an assignment and a case, or From
        /// falls through to building a new, uncached view.
        /// </summary>
        public PropertyView<HeadingLevel> HeadingLevel { get; }

        public PropertyView<LandmarkType> LandmarkType { get; }

        public PropertyView<Interop.UIAutomationClient.LiveSetting> LiveSetting { get; }

        public PropertyView<int> ProcessId { get; }

        public PropertyView<int> SizeOfSet { get; }

        public PropertyView<int> PositionInSet { get; }

        public PropertyView<bool> IsDialog { get; }

        public PropertyView<ControlTypes> ControlType { get; }

        public PropertyView<string> LocalizedControlType { get; }

        public PropertyView<string> LocalizedLandmarkType { get; }

        public PropertyView<string> Name { get; }

        public PropertyView<string> AcceleratorKey { get; }

        public PropertyView<string> AccessKey { get; }

        public PropertyView<bool> HasKeyboardFocus { get; }

        public PropertyView<bool> IsKeyboardFocusable { get; }

        public PropertyView<bool> IsEnabled { get; }

        public PropertyView<string> AutomationId { get; }

        public PropertyView<string> ClassName { get; }

        public PropertyView<string> HelpText { get; }

        public PropertyView<CultureInfo> Culture { get; }

        public PropertyView<bool> IsControlElement { get; }

        public PropertyView<bool> IsContentElement { get; }

        public PropertyView<bool> IsPassword { get; }

        /// <summary>
        /// WindowHelper.GetCultureFromAutomationElementWindow reads this to find the element's
        /// window. A zero handle there means no culture is looked up.
        /// </summary>
        public PropertyView<IntPtr> NativeWindowHandle { get; }

        public PropertyView<string> ItemType { get; }

        public PropertyView<bool> IsOffscreen { get; }

        public PropertyView<Interop.UIAutomationClient.OrientationType> Orientation { get; }

        public PropertyView<string> FrameworkId { get; }

        public PropertyView<bool> IsRequiredForForm { get; }

        public PropertyView<string> ItemStatus { get; }

        public PropertyView<Rectangle> BoundingRectangle { get; }

        /// <summary>
        /// LabeledBy and the enumerable views ControllerFor, DescribedBy and FlowsTo yield other
        /// automation elements, not scalar values.
        /// </summary>
        public PropertyView<UIAutomationElement> LabeledBy { get; }

        public PropertyView<string> AriaRole { get; }

        public PropertyView<string> AriaProperties { get; }

        public PropertyView<bool> IsDataValidForForm { get; }

        public PropertyView<IEnumerable<UIAutomationElement>> ControllerFor { get; }

        public PropertyView<IEnumerable<UIAutomationElement>> DescribedBy { get; }

        public PropertyView<IEnumerable<UIAutomationElement>> FlowsTo { get; }

        public PropertyView<string> ProviderDescription { get; }

        public PropertyView<string> FullDescription { get; }

        /// <summary>
        /// Assignment order does not matter here: each line only creates a view for owner from its
        /// descriptor, and no line reads another property of this object.
        /// </summary>
        public UIAutomationElementProperties(UIAutomationElement owner)
        {
            this.owner = owner;

            LandmarkType = Enums.PropertyInfos.LandmarkType.Of(owner);
            LocalizedLandmarkType = Enums.PropertyInfos.LocalizedLandmarkType.Of(owner);
            HeadingLevel = Enums.PropertyInfos.HeadingLevel.Of(owner);
            LiveSetting = Enums.PropertyInfos.LiveSetting.Of(owner);
            ProcessId = Enums.PropertyInfos.ProcessId.Of(owner);
            ControlType = Enums.PropertyInfos.ControlType.Of(owner);
            LocalizedControlType = Enums.PropertyInfos.LocalizedControlType.Of(owner);
            Name = Enums.PropertyInfos.Name.Of(owner);
            AcceleratorKey = Enums.PropertyInfos.AcceleratorKey.Of(owner);
            AccessKey = Enums.PropertyInfos.AccessKey.Of(owner);
            HasKeyboardFocus = Enums.PropertyInfos.HasKeyboardFocus.Of(owner);
            IsKeyboardFocusable = Enums.PropertyInfos.IsKeyboardFocusable.Of(owner);
            IsEnabled = Enums.PropertyInfos.IsEnabled.Of(owner);
            AutomationId = Enums.PropertyInfos.AutomationId.Of(owner);
            ClassName = Enums.PropertyInfos.ClassName.Of(owner);
            HelpText = Enums.PropertyInfos.HelpText.Of(owner);
            Culture = Enums.PropertyInfos.Culture.Of(owner);
            IsControlElement = Enums.PropertyInfos.IsControlElement.Of(owner);
            IsContentElement = Enums.PropertyInfos.IsContentElement.Of(owner);
            IsPassword = Enums.PropertyInfos.IsPassword.Of(owner);
            NativeWindowHandle = Enums.PropertyInfos.NativeWindowHandle.Of(owner);
            ItemType = Enums.PropertyInfos.ItemType.Of(owner);
            IsDialog = Enums.PropertyInfos.IsDialog.Of(owner);
            IsOffscreen = Enums.PropertyInfos.IsOffscreen.Of(owner);
            Orientation = Enums.PropertyInfos.Orientation.Of(owner);
            FrameworkId = Enums.PropertyInfos.FrameworkId.Of(owner);
            IsRequiredForForm = Enums.PropertyInfos.IsRequiredForForm.Of(owner);
            ItemStatus = Enums.PropertyInfos.ItemStatus.Of(owner);
            BoundingRectangle = Enums.PropertyInfos.BoundingRectangle.Of(owner);
            LabeledBy = Enums.PropertyInfos.LabeledBy.Of(owner);
            AriaRole = Enums.PropertyInfos.AriaRole.Of(owner);
            AriaProperties = Enums.PropertyInfos.AriaProperties.Of(owner);
            IsDataValidForForm = Enums.PropertyInfos.IsDataValidForForm.Of(owner);
            ControllerFor = Enums.PropertyInfos.ControllerFor.Of(owner);
            DescribedBy = Enums.PropertyInfos.DescribedBy.Of(owner);
            FlowsTo = Enums.PropertyInfos.FlowsTo.Of(owner);
            ProviderDescription = Enums.PropertyInfos.ProviderDescription.Of(owner);
            FullDescription = Enums.PropertyInfos.FullDescription.Of(owner);
            PositionInSet = Enums.PropertyInfos.PositionInSet.Of(owner);
            SizeOfSet = Enums.PropertyInfos.SizeOfSet.Of(owner);
        }

        /// <summary>
        /// Maps a standard id to the view cached by the constructor, so repeated calls for a known
        /// id return the same object. The returnCustomProperty flag only affects ids that have no
        /// case.
        /// </summary>
        [return: SuppressMessage("Style", "IDE0072:Switch-Ausdruck ist nicht erschöpfend.", Justification = "PropertyIds are fixed")]
        public ValueQueryableView From(PropertyIds propertyId, bool returnCustomProperty = true)
        {
            switch (propertyId)
            {
                case PropertyIds.PositionInSet:
                    return PositionInSet;

                case PropertyIds.SizeOfSet:
                    return SizeOfSet;

                case PropertyIds.ProcessId:
                    return ProcessId;

                case PropertyIds.HeadingLevel:
                    return HeadingLevel;

                case PropertyIds.LandmarkType:
                    return LandmarkType;

                case PropertyIds.LiveSetting:
                    return LiveSetting;

                case PropertyIds.ControlType:
                    return ControlType;

                case PropertyIds.LocalizedControlType:
                    return LocalizedControlType;

                case PropertyIds.Name:
                    return Name;

                case PropertyIds.AcceleratorKey:
                    return AcceleratorKey;

                case PropertyIds.AccessKey:
                    return AccessKey;

                case PropertyIds.HasKeyboardFocus:
                    return HasKeyboardFocus;

                case PropertyIds.IsKeyboardFocusable:
                    return IsKeyboardFocusable;

                case PropertyIds.IsEnabled:
                    return IsEnabled;

                case PropertyIds.AutomationId:
                    return AutomationId;

                case PropertyIds.ClassName:
                    return ClassName;

                case PropertyIds.HelpText:
                    return HelpText;

                case PropertyIds.Culture:
                    return Culture;

                case PropertyIds.IsControlElement:
                    return IsControlElement;

                case PropertyIds.IsContentElement:
                    return IsContentElement;

                case PropertyIds.IsPassword:
                    return IsPassword;

                case PropertyIds.NativeWindowHandle:
                    return NativeWindowHandle;

                case PropertyIds.ItemType:
                    return ItemType;

                case PropertyIds.IsOffscreen:
                    return IsOffscreen;

                case PropertyIds.IsDialog:
                    return IsDialog;

                case PropertyIds.Orientation:
                    return Orientation;

                case PropertyIds.FrameworkId:
                    return FrameworkId;

                case PropertyIds.IsRequiredForForm:
                    return IsRequiredForForm;

                case PropertyIds.ItemStatus:
                    return ItemStatus;

                case PropertyIds.BoundingRectangle:
                    return BoundingRectangle;

                case PropertyIds.LabeledBy:
                    return LabeledBy;

                case PropertyIds.AriaRole:
                    return AriaRole;

                case PropertyIds.AriaProperties:
                    return AriaProperties;

                case PropertyIds.IsDataValidForForm:
                    return IsDataValidForForm;

                case PropertyIds.ControllerFor:
                    return ControllerFor;

                case PropertyIds.DescribedBy:
                    return DescribedBy;

                case PropertyIds.FlowsTo:
                    return FlowsTo;

                case PropertyIds.ProviderDescription:
                    return ProviderDescription;

                case PropertyIds.FullDescription:
                    return FullDescription;

                case PropertyIds.LocalizedLandmarkType:
                    return LocalizedLandmarkType;

                // Ids without a case land here. With returnCustomProperty true, a view is built
                // from PropertyInfos.FromPropertyId and not cached, so two calls give two view
                // objects. With false the result is null, which From<T> uses to detect ids that
                // have no cached view.
                default:
                    return returnCustomProperty ? Enums.PropertyInfos.FromPropertyId(propertyId).Of(owner) : null;
            }
        }

        /// <summary>
        /// Calls From with returnCustomProperty false, so an id without a cached view comes back as
        /// null. Casting null through object stays null, and ?? then builds a
        /// SmartProperty&lt;T&gt; view for the id. For a known id the cached view is cast and must
        /// be a ValueQueryableView&lt;T&gt;, or the cast throws InvalidCastException. For example,
        /// From&lt;string&gt;(PropertyIds.Name) returns the cached Name view when that view is a
        /// ValueQueryableView&lt;string&gt;.
        /// </summary>
        public ValueQueryableView<T> From<T>(PropertyIds propertyId)
            => (ValueQueryableView<T>)(object)From(propertyId, false)
                ?? new SmartProperty<T>(propertyId).Of(owner);

        /// <summary>
        /// Always builds a new, uncached view, even for ids that have a cached one. TProperty is
        /// created by reflection with propertyId as its only constructor argument, so it needs a
        /// public constructor taking PropertyIds, or Activator throws MissingMethodException.
        /// </summary>
        public PropertyView<TPropertyValue> From<TProperty, TPropertyValue>(PropertyIds propertyId)
            where TProperty : Property<TPropertyValue>
            => ((TProperty)Activator.CreateInstance(typeof(TProperty), propertyId)).Of(owner);

        /// <summary>
        /// Pairs each id reported for the owner with the name at the same index. Any exception is
        /// swallowed. If the poll itself fails, the array is empty; if the loop fails partway, the
        /// pairs added so far are still returned.
        /// </summary>
        public KeyValuePair<PropertyIds, string>[] PollForPotentialSupportedProperties()
        {
            var result = new List<KeyValuePair<PropertyIds, string>>();

            try
            {
                owner.Automation.PollForPotentialSupportedProperties(owner, out var propertyIds, out var propertyNames);

                // The loop runs over propertyIds and indexes propertyNames at the same position,
                // so the two arrays are matched one to one.
                for (int i = 0; i < propertyIds.Length; i++)
                    result.Add(new KeyValuePair<PropertyIds, string>(propertyIds[i], propertyNames[i]));
            }
            catch
            {
                // we don't need to do anything here
            }

            return result.ToArray();
        }
    }
}
