// Stand-in for the Skype for Business client SDK's contact groups (Microsoft.Lync.Model.Group),
// part of the plain simulation in LyncClient.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Group
{
    public enum GroupType
    {
        CustomGroup,
        DistributionGroup
    }

    public class GroupMemberChangedEventArgs : EventArgs
    {
    }

    public class Group : IEnumerable<Contact>
    {
        private readonly List<Contact> members = new List<Contact>();

        internal Group(string name, GroupType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public GroupType Type { get; private set; }

        public event EventHandler<GroupMemberChangedEventArgs> ContactAdded;
        public event EventHandler<GroupMemberChangedEventArgs> ContactRemoved;

        /// <summary>
        /// Stand-in only: the user adds a contact to this group.
        /// </summary>
        public void Add(Contact contact)
        {
            members.Add(contact);
            ContactAdded?.Invoke(this, new GroupMemberChangedEventArgs());
        }

        public IEnumerator<Contact> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DistributionGroup : Group
    {
        internal DistributionGroup(string name) : base(name, GroupType.DistributionGroup)
        {
        }
    }
}
