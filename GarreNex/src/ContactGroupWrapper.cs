/*
 * Wraps a Lync contact group so it can be shown by its name, and turns the group's contact-added
 * and contact-removed events into one MembershipChanged event that passes the wrapper itself. The
 * constructor subscribes to both group events, so changes are only reported for groups that have
 * been wrapped. A distribution group is also kept under its own type.
 */
using log4net;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Group;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using static GarreNex.ContactGroupWrapper;

namespace GarreNex
{
    /// <summary>
    /// wrapper object to enable lync group
    /// binding with name sorted in UI
    /// </summary>
    ///
    public class ContactGroupWrapper
    {
        /// <summary>
        /// Set only when the wrapped group's type is DistributionGroup. It stays null for every
        /// other group type.
        /// </summary>
        private DistributionGroup _DistributionGroup;
        private Group _Group;
        public delegate void membershipChangedDelegate(ContactGroupWrapper thisGroup);
        public event membershipChangedDelegate MembershipChanged;

        /// <summary>
        /// List controls that show or sort items by their string form use this, so they display and
        /// order wrappers by group name.
        /// </summary>
        public override string ToString()
        {
            return _Group.Name;
        }


        public Group LyncGroup
        {
            get { return _Group; }
        }
        public DistributionGroup DGroup
        {
            get { return _DistributionGroup; }
        }



        /// <summary>
        /// create a wrapper object for Lync group
        /// </summary>
        public ContactGroupWrapper(Group group)
        {
            this._Group = group;
            this._Group.ContactAdded += new EventHandler<GroupMemberChangedEventArgs>(_Group_ContactAdded);
            this._Group.ContactRemoved += new EventHandler<GroupMemberChangedEventArgs>(_Group_ContactRemoved);
            // The cast runs only after the type check passes, so DGroup either refers to the same
            // object as LyncGroup or stays null.
            if (group.Type == GroupType.DistributionGroup)
            {
                _DistributionGroup = (DistributionGroup)group;
            }
        }

        /// <summary>
        /// Both handlers raise MembershipChanged in the same way, so subscribers learn only that
        /// membership changed, not which contact changed or whether it was added or removed. The
        /// null check skips raising when nobody has subscribed.
        /// </summary>
        private void _Group_ContactRemoved(object sender, GroupMemberChangedEventArgs e)
        {
            if (this.MembershipChanged != null)
            {
                this.MembershipChanged(this);
            }
        }

        private void _Group_ContactAdded(object sender, GroupMemberChangedEventArgs e)
        {
            if (this.MembershipChanged != null)
            {
                this.MembershipChanged(this);
            }
        }

    }
}
