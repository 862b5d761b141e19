/*
 * Mutable holder for a user's id, team id and name, with settable properties and a compact text
 * form.
 */
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    public sealed class UserInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mTeamId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mName;

        public UserInfo()
        {
        }

        public int TeamId
        {
            get => mTeamId;
            set => mTeamId = value;
        }

        public int Id
        {
            get => mId;
            set => mId = value;
        }

        public string Name
        {
            get => mName;
            set => mName = value;
        }

        /// <summary>
        /// For Name "a", Id 5 and TeamId 2 the result is "a(5,2)". A null Name leaves just "(5,2)".
        /// </summary>
        public override string ToString()
        {
            return $"{Name}({Id},{TeamId})";
        }
    }
}
