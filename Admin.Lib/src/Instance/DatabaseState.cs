/*
 * Holds a database name together with its state, turns state text into the enum, and lets a list
 * be filled from name and state strings; the collection's Add(string, string) runs the text
 * through CreateStateFromString before wrapping it in a DatabaseState.
 */
using System;
using System.Collections.Generic;

namespace RaldaRix.Admin.Instance 
{
    public class DatabaseState
    {
        public DatabaseState(String name, DatabaseStates state)
        {
            Name = name;
            State = state;
        }

        public enum DatabaseStates : int
        {
            Online = 0,
            Offline,
            Restoring,
            Recovering,
            RecoveryPending,
            Suspect,
            Emergency,
            /// <summary>
            /// An alias that shares Emergency's value 6, so the members after it continue from 7:
            /// Absend is 7 and ReadOnly is 11.
            /// </summary>
            EmergencyMode = Emergency,
            Absend,
            OfflineSecondaryFiles,
            Invalid,
            LogSuspect,
            ReadOnly
        }

        public String Name { get; set; }
        public DatabaseStates State { get; set; }

        /// <summary>
        /// Case-insensitive; any unknown text, and "online", map to Online. A null state throws a
        /// NullReferenceException.
        /// </summary>
        public static DatabaseStates CreateStateFromString(String state)
        {
            // Only seven members can come out of this switch; Absend, OfflineSecondaryFiles,
            // Invalid, LogSuspect and ReadOnly are never returned.
            switch (state.ToLower())
            {
                case "offline":
                    return DatabaseStates.Offline;
                case "restoring":
                    return DatabaseStates.Restoring;
                case "recovering":
                    return DatabaseStates.Recovering;
                case "recoverypending":
                    return DatabaseStates.RecoveryPending;
                case "suspect":
                    return DatabaseStates.Suspect;
                case "emergency":
                    return DatabaseStates.Emergency;
                default:
                    return DatabaseStates.Online;
            }
        }
    }

    public class DatabaseStateCollection : List<DatabaseState>
    {
        /// <summary>
        /// Converts the state text through CreateStateFromString, so unknown states are stored as
        /// Online.
        /// </summary>
        public void Add(String name, String state) 
        {
            // Goes to the base List Add with the built entry, which does not check names, so the
            // same name added twice gives two entries.
            Add(new DatabaseState(name, DatabaseState.CreateStateFromString(state)));
        }
    }
}
