/*
 * Holds a plain, mutable description of a machine: its name, id and team id, with no validation on
 * any of them. ToString renders all three on one line, for example "Name: m1, Id : 3, Tid : 7".
 */
using System;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    public sealed class MachineInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _teamId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _Id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _name;

        public MachineInfo()
        { }

        public int TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }


        public int Id
        {
            get => _Id;
            set => _Id = value;
        }


        public string Name
        {
            get => _name;
            set => _name = value;
        }


        public override string ToString()
        {
            return String.Format("Name: {0}, Id : {1}, Tid : {2}", Name, Id, TeamId);
        }
    };
}
