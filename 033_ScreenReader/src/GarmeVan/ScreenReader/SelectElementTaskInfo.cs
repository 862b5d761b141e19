using GarmeVan.UIAutomation;
using System;
using System.Collections.Concurrent;

namespace GarmeVan.ScreenReader
{
    /// <summary>
    /// Provides information on a select element task that may result in a new select operation causing a select element change event.
    /// </summary>
    public sealed class SelectElementTaskInfo : IEquatable<SelectElementTaskInfo>
    {
        /// <summary>
        /// The <see cref="UIAutomationElement"/> where the search originated at (exclusive).
        /// </summary>
        public UIAutomationElement Origin;

        /// <summary>
        /// The direction of the search (next or previous element).
        /// </summary>
        public Events.SearchDirection Direction;

        /// <summary>
        /// The search target that shall be matched (either plain text or regular expression).
        /// </summary>
        public string SearchTarget;

        /// <summary>
        /// The resulting <see cref="UIAutomationElement"/> after a search operation.
        /// </summary>
        public UIAutomationElement FocusElement;

        /// <inheritdoc />
        public bool Equals(SelectElementTaskInfo other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(Origin, other.Origin) && Direction == other.Direction && SearchTarget == other.SearchTarget && Equals(FocusElement, other.FocusElement);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SelectElementTaskInfo)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Origin != null ? Origin.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (int)Direction;
                hashCode = (hashCode * 397) ^ (SearchTarget?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (FocusElement != null ? FocusElement.GetHashCode() : 0);

                return hashCode;
            }
        }

        /// <summary>
        /// Determines whether x is equal to y.
        /// </summary>
        public static bool operator ==(SelectElementTaskInfo x, SelectElementTaskInfo y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Determines whether x is not equal to y.
        /// </summary>
        public static bool operator !=(SelectElementTaskInfo x, SelectElementTaskInfo y)
        {
            return !Equals(x, y);
        }
    }
}
